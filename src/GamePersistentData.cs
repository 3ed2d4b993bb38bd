/*
 * Keeps one persistent root that owns the shared loading screen, audio, analytics, language
 * selector and popups, and initializes each of them once. The first instance to wake claims the
 * static slot, survives scene loads and runs Init. Copies that arrive with later scenes destroy
 * their whole GameObject.
 */
using UnityEngine;

public class GamePersistentData : MonoBehaviour {
    protected static GamePersistentData m_instance = null;

    [SerializeField] protected LoadingScreen m_loadingScreen = null;
    [SerializeField] protected AudioManager m_audioManager = null;
    [SerializeField] protected AnalyticsService m_analyticsService = null;
    [SerializeField] protected LanguageSelector m_languageSelector = null;
    [Space]
    [SerializeField] protected PausePopup m_pausePopup = null;
    [SerializeField] protected SettingsPopup m_settingsPopup = null;
    [SerializeField] protected BinaryChoicePopup m_binaryChoicePopup = null;
    [SerializeField] protected ConnectingPopup m_connectingPopup = null;
    [SerializeField] protected MessagePopup m_messagePopup = null;

    private void Awake() {
        if(m_instance == null) {
            m_instance = this;
            DontDestroyOnLoad(gameObject);
            Init();
            // Returning here means only the instance that claimed the slot ever runs Init.
            return;
        }
        
        if(m_instance != this) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Init runs once per process, in this fixed order, from the claiming instance only; every
    /// reference must be assigned in the inspector.
    /// </summary>
    private void Init() {
        m_loadingScreen.Init();
        m_audioManager.Init();
        m_analyticsService.Init();
        m_languageSelector.Init();
        m_pausePopup.Init();
        m_settingsPopup.Init();
        m_binaryChoicePopup.Init();
        m_connectingPopup.Init();
        m_messagePopup.Init();
    }
}
