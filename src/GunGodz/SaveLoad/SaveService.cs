/*
 * Lazily created singleton that routes saves and loads. When PlayLab reports a logged-in user it
 * uses the server controller, otherwise the local PlayerPrefs controller. The Instance getter
 * already calls Init, whose flag makes repeated calls do nothing; Dispose only clears that flag,
 * so the next Init runs each controller's Init again.
 */
using System.Threading.Tasks;

namespace GunGodz.SaveLoad
{
    public class SaveService
    {
        private static SaveService m_instance;

        public static SaveService Instance
        {
            get
            {
                if (m_instance == null) {
                    m_instance = new SaveService();
                    m_instance.Init();
                }
                return m_instance;
            }
        }

        private readonly LocalSaveController m_localSaveController;
        private readonly ServerSaveController m_serverSaveController;

        private bool _isInitialized;

        public SaveService() {
            m_localSaveController = new LocalSaveController();
            m_serverSaveController = new ServerSaveController();
        }

        public void Init() {
            if (_isInitialized)
                return;

            m_localSaveController.Init();
            m_serverSaveController.Init();

            _isInitialized = true;
        }

        public void Dispose() {
            if (!_isInitialized)
                return;

            _isInitialized = false;
        }

        /// <summary>
        /// The login state is checked at each call, so one session can save locally and later to
        /// the server.
        /// </summary>
        public async void Save() {
            if (PlayLab.Instance.IsLoggedIn) {
                await m_serverSaveController.Save();
            } else {
                await m_localSaveController.Save();
            }
        }

        public async Task Load() {
            if (PlayLab.Instance.IsLoggedIn) {
                await m_serverSaveController.Load();
            } else {
                await m_localSaveController.Load();
            }
        }
    }
}
