/*
 * Drives the menu flow from launch through login or registration to matchmaking. Start picks the
 * splash or main menu; Login and Register wrap the PlayLab call in a connecting popup, then either
 * advance the menus or show PlayLab's error text. A successful login stores only the email
 * preference, loads the saved profile and asks for a nickname when none is set. Photon callbacks
 * join a public room after reaching the master server while m_isConnecting is set, and start
 * loading the match scene once the room holds more than one player.
 */
using UnityEngine;
using Photon.Pun;
using GunGodz.Users;
using GunGodz.SaveLoad;
using Galtevex.FKF.Maps;
using Photon.Realtime;

/**
 * @brief This class act as a global launcher for the game.
 */
public class LoginManager : MonoBehaviourPunCallbacks
{
    #region Fields
    /// <summary>
    /// Gates OnConnectedToMaster: reaching the master server joins a public room only while this is
    /// true.
    /// </summary>
    private bool m_isConnecting = false;
    /// <summary>
    /// Stops TryLoadMatchScene from running its load sequence twice, since both OnJoinedRoom and
    /// OnPlayerEnteredRoom call it.
    /// </summary>
    private bool m_loadingMatchScene = false;
    #endregion

    #region Properties
    public static LoginManager Instance { get; private set; } = null;
    #endregion

    #region Unity Methods
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        PlayLab.Instance.game_id = GameSettings.Instance.PlayLabId;
        
        // With scene sync on, a LoadLevel by the master client is followed by the other clients in
        // the room, which is why only the master calls it below.
        PhotonNetwork.AutomaticallySyncScene = true;
        m_loadingMatchScene = false;

        LoadingScreen.Instance.Hide();

        // The splash and menu music are shown on the first launch; once AlreadyPlayed is set, a
        // return here goes straight to the main menu with the background hidden.
        if (!SplashMenu.AlreadyPlayed)
        {
            BackgroundController.Instance.Show();
            MenuBase<SplashMenu>.Instance.Show();
            AudioManager.Instance.StartMenuMusicLoop();
        }
        else
        {
            BackgroundController.Instance.HideInstantly();
            MenuBase<MainMenu>.Instance.Show();
        }
    }
    #endregion

    #region Class Methods
    public async void Login(string email, string password, bool rememberMe)
    {
        // The popup is shown before the request and hidden before branching, so neither the error
        // nor the next menu appears under it.
        await MenuBase<ConnectingPopup>.Instance.Show();
        var success = await PlayLab.Instance.TryLogin(email, password);
        await MenuBase<ConnectingPopup>.Instance.Hide();

        if (success)
        {
            // Whether or not to remember the email on the disk; the password is never stored
            if (rememberMe)
            {
                // Only the email is kept; the password key is deleted so no older stored value
                // survives.
                PlayerPrefs.SetString("email", email);
                PlayerPrefs.DeleteKey("password");
                PlayerPrefs.SetInt("rememberMe", 1);
                // Save writes the preferences to disk immediately instead of waiting for
                // application exit.
                PlayerPrefs.Save();
            }
            else
            {
                PlayerPrefs.DeleteKey("email");
                PlayerPrefs.DeleteKey("password");
                PlayerPrefs.DeleteKey("rememberMe");
                PlayerPrefs.Save();
            }

            // Load profile
            await SaveService.Instance.Load();
            // Checked only after Load, so the nickname comes from the loaded profile; the main
            // menu waits until the popup closes.
            if (string.IsNullOrEmpty(User.Instance.Nickname))
                await MenuBase<NicknamePopup>.Instance.ShowAndWait();

            BackgroundController.Instance.Hide();
            await MenuBase<LoginMenu>.Instance.Hide();
            await MenuBase<MainMenu>.Instance.Show();
        }
        else
        {
            var error = PlayLab.Instance.ErrorMessage;
            MenuBase<LoginMenu>.Instance.ShowLoginError(error);
        }
    }

    public async void Register(string username, string email, string password)
    {
        await MenuBase<ConnectingPopup>.Instance.Show();
        var success = await PlayLab.Instance.TryRegister(username, email, password);
        await MenuBase<ConnectingPopup>.Instance.Hide();

        if (success)
        {
            // The confirmation must be dismissed before the register menu gives way to the login
            // menu.
            await MenuBase<MessagePopup>.Instance.ShowAndWait("UI_USER_REGISTERED", "UI");
            await MenuBase<RegisterMenu>.Instance.Hide();
            await MenuBase<LoginMenu>.Instance.Show();
        }
        else
        {
            var error = PlayLab.Instance.ErrorMessage;
            MenuBase<RegisterMenu>.Instance.ShowRegisterError(error);
        }
    }

    #region Photon
    public override void OnConnectedToMaster()
    {
        if (m_isConnecting)
        {
            RoomManager.Instance.JoinPublicRoom(null);
        }
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        // Disconnection is only logged; no menu or state is changed here.
        Debug.LogWarningFormat("OnDisconnected() was called by PUN with reason {0}", cause);
    }

    public override void OnJoinedRoom()
    {
        TryLoadMatchScene();
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        TryLoadMatchScene();
    }

    private async void TryLoadMatchScene()
    {
        // The count check makes the first player in a room wait alone; when the second joins, both
        // clients reach this and each sets the flag once.
        if (PhotonNetwork.CurrentRoom.PlayerCount > 1 && !m_loadingMatchScene)
        {
            m_loadingMatchScene = true;
            // Every client fades music and shows the loading screen, while the scene load itself
            // is left to the master client.
            AudioManager.Instance.FadeOut("Music_Volume");
            await MenuBase<ConnectingPopup>.Instance.Hide();
            await LoadingScreen.Instance.Show();

            if (PhotonNetwork.IsMasterClient)
            {
                // Only load if has all players
                PhotonNetwork.LoadLevel(MapsSettings.Instance.Find(eMap.Rooftop).sceneName);
            }
        }
    }
    #endregion
    #endregion
}
