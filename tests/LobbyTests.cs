/*
 * Drives the lobby scene as a player would. It clicks, types and chooses on objects found by name,
 * then advances simulated time with Engine.Run before reading the menu on top and the visible
 * labels. Start rebuilds the game from fresh or saved PlayerPrefs, and it clears the static flags
 * that would otherwise carry over between starts. Tests that log in, register or need Photon call
 * StandInServer.Start first, and they use Wait or Done to pump it until an asynchronous answer
 * arrives. xUnit builds a new instance for each test and calls Dispose after it, which logs
 * PlayLab out and drops the cached save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Galtevex.FKF.Audio;
using Galtevex.FKF.Input;
using Galtevex.FKF.Quality;
using Galtevex.FKF.Video;
using GunGodz.Users;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace GunGodz.Tests
{
    /// <summary>The lobby jobs, on the scene the host builds (Scenes), driven as a player would.</summary>
    public class LobbyTests : IDisposable
    {
        /// <summary>
        /// Without this, PlayLab's login flag and token and the UserSaveModel singleton would
        /// outlive the test, and the next test would start logged in with another test's save.
        /// </summary>
        public void Dispose()
        {
            PlayLab.Instance.Set("m_isLoggedIn", false).Set("m_token", null);
            UserSaveModel.Instance = null;
        }

        /// <summary>Starts the game as a new process would, with new PlayerPrefs or the saved ones; a nickname skips the first-run popups.</summary>
        private static void Start(bool newPrefs = true, string nickname = null)
        {
            // A restart with the saved prefs writes the in-memory prefs to file before reading
            // them back, so values set during the test survive as they would across real
            // processes.
            if (newPrefs) TestWorld.Fresh(); else { PlayerPrefs.Save(); PlayerPrefs.Reload(); Engine.Reset(); }
            if (nickname != null)
            {
                // Seeds the public save with a nickname and sets the first-run flag, so neither
                // the nickname popup nor the first-run tutorial appears on a guest start.
                PlayerPrefs.SetString("PublicData", "{\"nickname\":\"" + nickname + "\"}");
                PlayerPrefs.SetInt("FirstTimePlaying_0.1.0", 1);
            }
            // AlreadyPlayed is static, so it must be cleared or a second Start in the same test
            // would skip the splash.
            SplashMenu.AlreadyPlayed = false;
            UserSaveModel.Instance = null;
            // Each settings class keeps a private static m_loaded flag. Clearing it makes the
            // class load again from the current prefs. If a class has no such field, GetField
            // gives null and the test fails with a NullReferenceException.
            foreach (var settings in new[] { typeof(FKFAudioSettings), typeof(FKFInputSettings), typeof(FKFVideoSettings), typeof(FKFQualitySettings) })
                settings.GetField("m_loaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Scenes.Register();
            SceneManager.LoadScene(Scenes.LOBBY);
            // One simulated second lets the lobby finish its opening transitions before the first
            // assertion.
            Engine.Run(1f);
        }

        /// <summary>
        /// UIInput reports through why when it cannot act on the object, and that reason becomes
        /// the assertion message. Choose does the same for sliders, toggles and dropdowns.
        /// </summary>
        private static void Click(string name) => Assert.True(UIInput.Click(Program.Find(name), out string why), why);
        private static void Type(string name, string text) => Assert.True(UIInput.Type(Program.Find(name), text, out string why), why);
        private static void Choose(string name, string value) => Assert.True(UIInput.Set(Program.Find(name), value, out string why), why);
        private static List<string> Labels() => UIInput.VisibleLabels().Select(l => l.text).ToList();
        /// <summary>
        /// Typed as object so that Assert.Same can compare it with any menu singleton.
        /// </summary>
        private static object Top => UISystem.Instance.MenuOnTop;
        /// <summary>
        /// Wait returns whether the condition became true while StandInServer.RunUntil pumped the
        /// server. Done waits only for completion and does not look at the task's result.
        /// </summary>
        private static bool Wait(Func<bool> condition) => StandInServer.RunUntil(condition);
        private static void Done(Task task) => Assert.True(Wait(() => task.IsCompleted), "no answer in time");
        private static float Mixer(string parameter) { ((AudioMixer)AudioManager.Instance.Get("m_mixer")).GetFloat(parameter, out float v); return v; }

        /// <summary>
        /// Expects a nickname to be saved already; without one, the nickname popup would come up
        /// first, as the guest test shows.
        /// </summary>
        private static void GuestToMainMenu()
        {
            Click("m_playAsGuestButton");
            Engine.Run(2f);
            Assert.Same(MainMenu.Instance, Top);
        }

        /// <summary>A new PlayLab account, logged in; its email.</summary>
        private static string Account(string password)
        {
            StandInServer.Start();
            string email = $"{Guid.NewGuid():N}@example.com";
            Done(PlayLab.Instance.TryRegister("u" + Guid.NewGuid().ToString("N"), email, password));
            Done(PlayLab.Instance.TryLogin(email, password));
            Assert.True(PlayLab.Instance.IsLoggedIn, PlayLab.Instance.ErrorMessage);
            return email;
        }

        [Fact]
        public void StartShowsTheSplashOnTheBackgroundWithMenuMusic()
        {
            Start();

            Assert.Same(SplashMenu.Instance, Top);
            Assert.True(SplashMenu.Instance.IsVisible);
            // The background's character layer is fully shown behind the splash; the guest test
            // expects it hidden once the menus take over.
            Assert.Equal(1f, ((CanvasGroup)BackgroundController.Instance.Get("m_charactersCanvasGroup")).alpha);
            Assert.True(AudioManager.Instance.IsPlayingMusic);
            Assert.False(LoadingScreen.Instance.gameObject.activeSelf);
        }

        [Fact]
        public void GuestPlayAsksANicknameOnceAndShowsTheTutorialOnTheFirstRunOnly()
        {
            // Fresh prefs without a nickname: the guest path must ask for one, then open the
            // tutorial because this is the first run.
            Start();
            Click("m_playAsGuestButton");
            Engine.Run(1f);
            Assert.Same(NicknamePopup.Instance, Top);
            Type("m_nicknameInput", "Rex");
            Click("m_continueButton");
            Engine.Run(3f);

            Assert.Same(TutorialPopup.Instance, Top);
            Assert.Contains("Rex", Labels());
            Assert.Equal(0f, ((CanvasGroup)BackgroundController.Instance.Get("m_charactersCanvasGroup")).alpha);

            // The second start keeps the saved prefs, so the guest goes straight to the main menu
            // with the nickname remembered.
            Start(newPrefs: false);
            GuestToMainMenu();
            Assert.Contains("Rex", Labels());
        }

        [Fact]
        public void QuitAsksFirstAndNoStaysWhileMainMenuQuitGoesBackToTheSplash()
        {
            Start(nickname: "Rex");
            // Escape on the splash opens the quit confirmation. While it is open, the music
            // lowpass is set to 500 and then returns to 22000 after No.
            Input.Tap(KeyCode.Escape);
            Engine.Run(1f);
            Assert.Contains("Do you really want to quit?", Labels());
            Assert.Equal(500f, Mixer("Music_Master_Lowpass"));
            Click("m_noButton");
            Engine.Run(1.5f);
            Assert.Same(SplashMenu.Instance, Top);
            Assert.Equal(22000f, Mixer("Music_Master_Lowpass"));

            GuestToMainMenu();
            // The main menu's quit button only returns to the splash. The quit request comes from
            // the splash's own quit, after Yes, and the prefs file must be written by then.
            Click("m_quitButton");
            Engine.Run(1.5f);
            Assert.Same(SplashMenu.Instance, Top);

            Click("m_quitButton");
            Engine.Run(1f);
            Click("m_yesButton");
            Engine.Run(1f);
            Assert.True(Engine.QuitRequested);
            Assert.True(System.IO.File.Exists(PlayerPrefs.FilePath));
        }

        [Fact]
        public void RegisterChecksTheFormThenRegistersAndOpensTheLogin()
        {
            StandInServer.Start();
            Start();
            Click("LoginButton");
            Click("m_goToRegisterButton");
            Engine.Run(1f);
            // Each failed submit shows an error. Escape closes that error so the form can be
            // edited and submitted again.
            List<string> Submit()
            {
                Click("m_registerButton");
                Engine.Run(1f);
                var seen = Labels();
                Input.Tap(KeyCode.Escape);
                Engine.Run(1f);
                return seen;
            }

            // The checks come in this order: an empty username first, then mismatched passwords,
            // then length. abc matches but has 3 characters, under the 6 needed.
            Assert.Contains("Please enter a username.", Submit());
            Type("m_usernameInput", "u" + Guid.NewGuid().ToString("N"));
            Type("m_emailInput", $"{Guid.NewGuid():N}@example.com");
            Type("m_passwordInputs[0]", "abc");
            Type("m_passwordInputs[1]", "abd");
            Assert.Contains("The passwords do not match.", Submit());
            Type("m_passwordInputs[1]", "abc");
            Assert.Contains("The password needs at least 6 characters.", Submit());

            // secret1 has 7 characters, so the form passes and the request goes to the server; the
            // success text is awaited from it.
            Type("m_passwordInputs[0]", "secret1");
            Type("m_passwordInputs[1]", "secret1");
            Click("m_registerButton");
            Assert.True(Wait(() => Labels().Contains("Your account was created. You can log in now.")));
            Engine.Run(1f);
            Click("m_continueButton");
            Engine.Run(1.5f);
            Assert.Same(LoginMenu.Instance, Top);
        }

        [Fact]
        public void LoginShowsPlayLabsErrorThenLoadsTheServerSaveAndRemembersTheUser()
        {
            string email = Account("secret1");
            // The account exists and was logged in by Account, so the flag is cleared for the game
            // to start logged out.
            PlayLab.Instance.Set("m_isLoggedIn", false);
            Start();
            Click("LoginButton");
            Type("m_emailInput", email);
            Type("m_passwordInput", "wrong1");
            Click("m_loginButton");
            Assert.True(Wait(() => Labels().Contains("Server error: Wrong email or password")));
            Engine.Run(1f);
            Click("m_continueButton");
            Engine.Run(1f);

            Type("m_passwordInput", "secret1");
            Click("m_loginButton");
            // The new account has no nickname yet, so a correct login opens the nickname popup
            // before the main menu.
            Assert.True(Wait(() => Top == (object)NicknamePopup.Instance));
            Engine.Run(1f);
            Type("m_nicknameInput", "Ace");
            Click("m_continueButton");
            Assert.True(Wait(() => Top == (object)MainMenu.Instance && !MainMenu.Instance.IsTransitioning));

            Assert.True(((GameObject)MainMenu.Instance.Get("m_levelTab")).activeSelf);
            Assert.Contains("Ace", Labels());
            // Only the email is remembered; the password key must stay unset, giving the empty
            // default.
            Assert.Equal(email, PlayerPrefs.GetString("email"));
            Assert.Equal("", PlayerPrefs.GetString("password", ""));
            // Fetching the user data again shows that the nickname reached the server and not only
            // the screen.
            Done(PlayLab.Instance.TryGetUserData());
            Assert.Equal("Ace", User.Instance.Nickname);
        }

        [Fact]
        public void NicknameChangedFromTheMainMenuIsShownAndSaved()
        {
            Start(nickname: "Rex");
            GuestToMainMenu();
            Click("m_changeNicknameButton");
            Engine.Run(1f);
            Assert.Contains("Rex", Labels());
            Type("m_nicknameInput", "Max");
            Click("m_continueButton");
            Engine.Run(1.5f);

            Assert.Same(MainMenu.Instance, Top);
            Assert.Contains("Max", Labels());
            Assert.DoesNotContain("Rex", Labels());
            // The change is written into the saved public data as JSON, not only into the label.
            Assert.Contains("\"nickname\":\"Max\"", PlayerPrefs.GetString("PublicData"));
        }

        [Fact]
        public void MainMenuShowsTheProfileOfALoggedInUserAndConnectsToPhoton()
        {
            string email = Account("secret1");
            Done(PlayLab.Instance.TryChangeNick("Ace"));
            // One win and one loss add up to 150 exp. Traced through the level table, that is
            // level 2 with 50 of 150, which is what the labels below expect.
            Done(PlayLab.Instance.TryProgress(new MatchPerformanceData { victory = true }));
            Done(PlayLab.Instance.TryProgress(new MatchPerformanceData { victory = false }));
            PlayLab.Instance.Set("m_isLoggedIn", false);
            TestWorld.Fresh();
            PlayerPrefs.SetString("email", email);
            PlayerPrefs.SetString("password", "secret1");
            Start(newPrefs: false);
            Click("LoginButton");
            // The email is remembered; a password stored by an older version is not read back.
            Assert.Equal("", ((TMPro.TMP_InputField)LoginMenu.Instance.Get("m_passwordInput")).text);
            Type("m_passwordInput", "secret1");
            Click("m_loginButton");
            // The wait covers both the menu and the Photon connection, since the login goes on to
            // connect after the menu opens.
            Assert.True(Wait(() => Top == (object)MainMenu.Instance && PhotonNetwork.NetworkClientState == Photon.Realtime.ClientState.ConnectedToMasterServer));

            var labels = Labels();
            Assert.Contains("Ace", labels);
            Assert.Contains("2", labels);
            Assert.Contains("50/150", labels);
            Assert.Contains("v0.1.0", labels);
            Assert.Contains("Players online: <10", labels);
            Assert.Contains("Dobberman", labels);
            // Only the chosen character's visual is active under the main menu's renderer.
            Assert.True(UIInput.Find("MainMenu/m_parent/m_renderer/m_characterVisuals/DOBBERMAN").activeSelf);
            Assert.False(UIInput.Find("MainMenu/m_parent/m_renderer/m_characterVisuals/HUSKY").activeSelf);
        }

        [Fact]
        public void PrivatePlayClosedOnThePasswordPanelEndsThePromptWithoutJoining()
        {
            Start(nickname: "Rex");
            GuestToMainMenu();
            // The prompt is awaited as a task. Escape on the open panel must complete it and leave
            // no room joined.
            var prompt = PrivateLobbyPopup.Instance.PromptForPassword();
            Engine.Run(1f);
            Input.Tap(KeyCode.Escape);
            Engine.Run(1.5f);
            Assert.False(PrivateLobbyPopup.Instance.IsVisible);
            Assert.True(prompt.IsCompleted);
            Assert.False(RoomManager.Instance.InRoom);
        }

        [Fact]
        public void ChosenCharacterIsStoredSavedAndShownOnTheMainMenu()
        {
            Start(nickname: "Rex");
            GuestToMainMenu();
            Click("m_characterButton");
            Engine.Run(1.5f);
            Assert.Same(CharacterSelectionMenu.Instance, Top);
            // One active selection widget for each character the loader knows.
            Assert.Equal(CharacterDataLoader.Instance.GetAllCharacters().Count, UIInput.FindAll("CharacterSelectionWidget(Clone)").Count(w => w.activeSelf));
            Assert.Contains("Dobberman", Labels());

            // The #3 suffix picks the third object with that name, as #5 picks cards[4] in the
            // cards test. The choice is stored in User at once, before any simulated time passes.
            Click("CharacterSelectionWidget(Clone)#3");
            Assert.Equal("HUSKY", User.Instance.CharacterID);
            Assert.Contains("Husky", Labels());
            Click("m_playButton");
            Engine.Run(1.5f);

            Assert.Same(MainMenu.Instance, Top);
            Assert.Contains("Husky", Labels());
            Assert.Contains("\"character\":\"HUSKY\"", PlayerPrefs.GetString("PublicData"));
        }

        [Fact]
        public void CardsMenuListsTheCardsAndACardOpensItsInfo()
        {
            Start(nickname: "Rex");
            GuestToMainMenu();
            Click("m_inventoryButton");
            Engine.Run(1f);
            var cards = CardsLoader.Instance.GetAllCards();
            Assert.Same(CardsMenu.Instance, Top);
            Assert.All(cards, card => Assert.Contains(card.Name, Labels()));

            // The fifth card button opens the info of the fifth card in loader order.
            Click("m_cardButton#5");
            Engine.Run(1f);
            Assert.Same(CardInfoPopup.Instance, Top);
            Assert.Contains(cards[4].Description, Labels());

            // Both menus have an m_backButton, so the full paths choose which one is clicked.
            Click("CardInfoPopup/m_parent/m_backButton");
            Engine.Run(1f);
            Click("CardsMenu/m_parent/m_backButton");
            Engine.Run(1f);
            Assert.Same(MainMenu.Instance, Top);
        }

        [Fact]
        public void TutorialTabsSwitchItsPagesAndBackClosesIt()
        {
            Start(nickname: "Rex");
            GuestToMainMenu();
            Click("m_howToPlayButton");
            Engine.Run(1f);
            var rules = (GameObject)TutorialPopup.Instance.Get("m_rulesContent");
            var controls = (GameObject)TutorialPopup.Instance.Get("m_controlsContent");
            Assert.Same(TutorialPopup.Instance, Top);
            Assert.True(rules.activeSelf && !controls.activeSelf);

            // The tabs switch their pages at once, with no simulated time between click and check.
            Click("m_controlsButton");
            Assert.True(!rules.activeSelf && controls.activeSelf);
            Click("m_rulesButton");
            Assert.True(rules.activeSelf && !controls.activeSelf);
            Click("TutorialPopup/m_parent/m_backButton");
            Engine.Run(1f);
            Assert.Same(MainMenu.Instance, Top);
        }

        [Fact]
        public void SettingsAreSavedOnHideAndLoadedOnTheNextStart()
        {
            Start(nickname: "Rex");
            GuestToMainMenu();
            Click("m_settingsButton");
            Engine.Run(1f);
            Choose("m_musicVolumeSlider", "0.5");
            Choose("m_mouseSensitivitySlider", "1");
            Choose("m_invertMouseYToggle", "true");
            Choose("m_resolutionsDropdown", "1280x720");
            Choose("m_fullscreenToggle", "off");
            Choose("m_qualityDropdown", "Low");
            Choose("m_postProcessingToggle", "off");
            // The settings are saved when the menu hides. The sensitivity slider's value of 1 is
            // stored as 260.
            Click("m_returnButton");
            Engine.Run(1f);
            Assert.Same(MainMenu.Instance, Top);
            Assert.Equal(260f, PlayerPrefs.GetFloat("InputSettings_MouseSensitivity"));

            // On restart the saved values are applied before any menu opens. A music volume of 0.5
            // gives -27.5 on the mixer, and Low gives quality level 1.
            Start(newPrefs: false);
            Assert.Equal(-27.5f, Mixer("Music_Master_Volume"));
            Assert.Equal(1, QualitySettings.GetQualityLevel());
            Assert.Equal(1280, Screen.width);
            Assert.False(Screen.fullScreen);
            GuestToMainMenu();
            Click("m_settingsButton");
            Engine.Run(1f);
            var labels = Labels();
            Assert.Contains("1280x720", labels);
            Assert.Contains("Low", labels);
            Assert.Equal(0.5f, Program.Find("m_musicVolumeSlider").GetComponent<Slider>().value);
            Assert.True(Program.Find("m_invertMouseYToggle").GetComponent<Toggle>().isOn);
            Assert.False(Program.Find("m_postProcessingToggle").GetComponent<Toggle>().isOn);
        }

        [Fact]
        public void TabShowsPhotonStateFrameRateAndPing()
        {
            StandInServer.Start();
            Start(nickname: "Rex");
            GuestToMainMenu();
            Assert.DoesNotContain(Labels(), l => l.StartsWith("FPS"));
            Input.Tap(KeyCode.Tab);
            Engine.Run(0.1f);

            Assert.True(Wait(() => Labels().Contains("Photon State: ConnectedToMasterServer")));
            Engine.Run(0.1f);
            // Expects exactly 60.0, so this depends on the frame rate that Engine.Run steps at.
            Assert.Contains("FPS: 60.0", Labels());
            Assert.Contains(Labels(), l => l.StartsWith("Ping: "));
            Input.Tap(KeyCode.Tab);
            Engine.Run(0.1f);
            Assert.DoesNotContain(Labels(), l => l.StartsWith("FPS"));
        }

        [Fact]
        public void MainMenuPublicCallsGoThroughPlayLab()
        {
            Account("secret1");
            Start(nickname: "Rex");
            var log = new List<string>();
            // The log lines are the only sign of what some of these calls did. The listener is
            // removed in finally so later tests do not write into this list.
            Action<string, LogType> listen = (line, type) => log.Add(line);
            Debug.OnLog += listen;
            try
            {
                MainMenu.Instance.CheckVersion();
                Assert.True(Wait(() => log.Contains("Version 1.0")));
                // These three calls are fired without waiting. Saved fetches the server data again
                // on each try until all three show: two decks, 100 exp and no unopened packs.
                MainMenu.Instance.Progress();
                MainMenu.Instance.SaveDeck();
                MainMenu.Instance.OpenPack();
                bool Saved()
                {
                    Done(PlayLab.Instance.TryGetUserData());
                    var data = UserSaveModel.Instance.private_data;
                    return data.decks.Length == 2 && data.exp == 100 && data.packs.Length == 0;
                }
                // On failure, the message carries PlayLab's last error and the save as JSON.
                Assert.True(Wait(Saved), PlayLab.Instance.ErrorMessage + " " + JsonUtility.ToJson(UserSaveModel.Instance.private_data));

                MainMenu.Instance.ResetUser();
                // After the reset, exp returns to 0 and one pack is back in the save.
                Assert.True(Wait(() => UserSaveModel.Instance.private_data.exp == 0 && UserSaveModel.Instance.private_data.packs.Length == 1));
                MainMenu.Instance.Login();
                // This call is expected to log a failed login.
                Assert.True(Wait(() => log.Contains("TryLogin False")));
            }
            finally { Debug.OnLog -= listen; }
        }
    }
}
