using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Galtevex.FKF.Maps;
using GunGodz.Users;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace GunGodz.Tests
{
    /// <summary>
    /// The match jobs (12, 13, 15–23). The matches run as a player plays them: game processes (the
    /// host) on the stand-in server, each fed a script, their output read afterwards; the parts a
    /// single game runs alone (offline) run here on the simulated clock, in the scenes the host
    /// registers.
    /// </summary>
    public class MatchTests : IDisposable
    {
        private const string RIVAL_HIT = "Damage player!!";

        public void Dispose()
        {
            PlayLab.Instance.Set("m_isLoggedIn", false).Set("m_token", null);
            UserSaveModel.Instance = null;
        }

        // ********** [ Two and three players ]

        /// <summary>
        /// Jobs 12, 15, 17 (over the network), 18, 19 (death), 20: two logged-in players choose Play
        /// (the first one tries the lobby's return button first) and meet in the map. The rival
        /// walks up to the shooter, steps out of the line of fire and back, and crouches; the shooter
        /// fires while it is out, while turned away and while it crouches (three misses), reloads
        /// and kills it with two headshots, each applied on the rival's own client. Two more rounds
        /// end the match 3–0; PlayLab records it and both games leave the map. Both scripts time
        /// their moves from the versus screen (`until` the rival's name), a second or more apart.
        /// </summary>
        [Fact]
        public void PublicMatchIsPlayedToThreeRoundsAndRecorded()
        {
            string rex = Account(), max = Account();
            var (a, b) = Pair(Play(LoggedIn(rex, "Rex") + """
                click m_publicPlayButton
                wait 1.5
                show
                click LobbyPopup/m_parent/m_returnButton
                wait 1
                show
                click m_publicPlayButton
                until Max 30
                show
                wait 6
                show
                wait 9.5
                key Mouse0
                wait 0.5
                show
                wait 2.5
                axis "Mouse X" 1 1.125
                key Mouse0
                wait 0.3
                axis "Mouse X" -1 1.125
                wait 0.5
                key Mouse0
                wait 0.3
                show
                key R
                wait 2.3
                show
                key Mouse0
                wait 2
                key Mouse0
                wait 0.5
                show
                wait 11
                key Mouse0
                wait 0.5
                key Mouse0
                wait 11
                key Mouse0
                wait 0.5
                key Mouse0
                until Victory 15
                show
                wait 4
                show
                quit
                """, "wait 6\n" + LoggedIn(max, "Max") + """
                click m_publicPlayButton
                until Rex 30
                show
                wait 9.5
                axis Vertical 1 3.4
                wait 0.6
                axis Horizontal 1 1
                wait 2
                axis Horizontal -1 1
                wait 2.5
                hold LeftControl 3
                show
                wait 2
                show
                until Defeat 60
                show
                wait 4
                show
                quit
                """));
            string[] shotsOf = Shows(a.Output), seenBy = Shows(b.Output);

            // 12: the lobby popup waits in a room until its return button leaves it; Play again joins the rival.
            Assert.Contains("menus: MainMenu > LobbyPopup", shotsOf[1]);
            Assert.StartsWith("menus: MainMenu\n", shotsOf[2]);
            // 15: the versus screen with both nicknames and the nemesis label, then the round countdown.
            Assert.Contains("m_ownNicknameLabel: Rex", shotsOf[3]);
            Assert.Contains("m_rivalNicknameLabel: Max", shotsOf[3]);
            Assert.Contains("m_nemesisLabel: First fight", shotsOf[3]);
            Assert.Contains("m_ownNicknameLabel: Max", seenBy[1]);
            Assert.Contains("m_roundCountdown:", shotsOf[4]);
            // 17: the rival's steps, the shooter's turn and the rival's crouch each made a shot miss.
            Assert.DoesNotContain(RIVAL_HIT, shotsOf[4] + shotsOf[5]);
            Assert.Contains("m_healthLabel: 100", seenBy[2]);
            // 18: three shots left three rounds; R reloads; the hit lands on the rival's own client.
            Assert.Contains("m_ammoOutput: 3", shotsOf[6]);
            Assert.Contains("m_ammoOutput: 6", shotsOf[7]);
            Assert.Contains("m_healthLabel: 20", seenBy[3]);
            Assert.Equal(2, Count(shotsOf[7], RIVAL_HIT));
            Assert.Contains("HitWidget(Clone)/m_label: 80", shotsOf[8]);
            // 19, 20: the deaths count on both clients, 3–0; the result, then the lobby scene again.
            Assert.Contains("m_victoryOutput: Victory!", shotsOf[9]);
            Assert.Contains("m_victoryOutput: Defeat", seenBy[4]);
            Assert.StartsWith("menus: SplashMenu", shotsOf[10]);
            Assert.StartsWith("menus: SplashMenu", seenBy[5]);

            // 20: PlayLab took the progress of both (experience for a victory and a defeat), with the shots counted.
            Assert.Equal(100L, Experience(rex));
            Assert.Equal(50L, Experience(max));
            var match = Record(rex)["matches"][0];
            Assert.True((bool)match["victory"]);
            Assert.Equal(3, (int)match["rounds"]);
            Assert.Equal(3, (int)match["misses"]);
            Assert.True((int)match["headshots"] >= 2, match.ToJsonString());
        }

        /// <summary>
        /// Jobs 13, 16, 21, 22: a short private password is refused; two guests with the same one
        /// meet, and a third guest with it joins them as a spectator, with no battle UI, and sees
        /// the shot that hits a player. The shooter pauses, continues, opens the settings; then the
        /// players play a card each (the second one scrolls its hand first) and see both on their
        /// screens and in the Tab panel. The first one leaves the match through the pause menu, and
        /// the other two leave with it.
        /// </summary>
        [Fact]
        public void PrivateMatchWithSpectatorCardsAndPause()
        {
            string password = "duel-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string enter = $"type m_passwordInput {password}\nclick m_validatePasswordButton\n";
            string join = "click m_privatePlayButton\nwait 1.5\n" + enter;
            var games = Play(Guest("Rex") + """
                click m_privatePlayButton
                wait 1.5
                type m_passwordInput abc
                click m_validatePasswordButton
                until "at least 6" 3
                show
                wait 1
                click MessagePopup/m_parent/m_continueButton
                wait 1

                """ + enter + """
                until Max 30
                show
                wait 10
                key Mouse0
                wait 0.5
                key Escape
                wait 1
                show
                click PausePopup/m_parent/m_continueButton
                wait 1
                show
                key Escape
                wait 1
                click PausePopup/m_parent/m_settingsButton
                wait 1
                show
                click SettingsPopup/m_parent/m_returnButton
                wait 1
                click PausePopup/m_parent/m_continueButton
                wait 1
                key E
                until "You used" 3
                until "Max used" 5
                press Tab
                wait 0.1
                show
                release Tab
                wait 8
                key Escape
                wait 1
                click PausePopup/m_parent/m_quitButton
                wait 1
                show
                click m_yesButton
                until "Players online" 10
                quit
                """, "wait 2\n" + Guest("Max") + join + """
                until Rex 30
                wait 16
                until "Rex used" 5
                axis "Mouse ScrollWheel" -1 0.1
                key E
                until "You used" 3
                press Tab
                wait 0.1
                show
                release Tab
                until "Players online" 40
                quit
                """, "wait 9\n" + Guest("Zed") + join + """
                wait 2
                show
                until 80 25
                show
                until "Players online" 40
                quit
                """);
            string[] rex = Shows(games[0].Output), max = Shows(games[1].Output), zed = Shows(games[2].Output);

            // 13: a password under six characters is refused; then the same password brings them together.
            Assert.Contains("m_label: The password needs at least 6 characters.", rex[1]);
            Assert.Contains("m_rivalNicknameLabel: Max", rex[2]);
            // 22: the third player got no battle UI and still saw the shot that hit a player.
            Assert.DoesNotContain("UIBattleController", zed[1]);
            Assert.Contains(RIVAL_HIT, rex[2]);
            Assert.Contains("HitWidget(Clone)/m_label: 80", zed[2]);
            // 21: pause, continue, settings over the pause (then both closed); later the leave question.
            Assert.StartsWith("menus: PausePopup\n", rex[3]);
            Assert.StartsWith("menus: \n", rex[4]);
            Assert.StartsWith("menus: PausePopup > SettingsPopup\n", rex[5]);
            Assert.Contains("Do you really want to leave the match?", rex[7]);
            // 16: each card played showed on both screens (the `until`s), and the Tab panels list the same two cards.
            var rexCards = Cards(rex[6], "local").Concat(Cards(rex[6], "rival")).OrderBy(n => n).ToList();
            Assert.Equal(2, rexCards.Count);
            Assert.Equal(rexCards, Cards(max[1], "rival").Concat(Cards(max[1], "local")).OrderBy(n => n));
            // Every script ended (exit code 0): each `until` was met, the last ones in the lobby.
        }

        // ********** [ One game alone ]

        /// <summary>Job 12: a public search that finds no rival gives up after five minutes and says so.</summary>
        [Fact]
        public void PublicPlayTimesOutAfterFiveMinutes()
        {
            StandInServer.Start();
            Lobby();
            Click("m_playAsGuestButton");
            Engine.Run(2f);
            Click("m_publicPlayButton");
            Assert.True(StandInServer.RunUntil(() => RoomManager.Instance.InRoom));
            Engine.Run(LobbyPopup.TIMEOUT + 2f, 10f);
            Assert.True(StandInServer.RunUntil(() => !PhotonNetwork.InRoom));
            Assert.Contains("No rival was found in time. Please try again.", UIInput.VisibleLabels().Select(l => l.text));
        }

        /// <summary>Job 17: walking, turning, jumping (jump and land sounds), steps and crouching.</summary>
        [Fact]
        public void MoveLookJumpAndCrouchWithTheirSounds()
        {
            var player = OfflinePlayer();
            var sounds = (AudioSource)player.Footsteps.Get("m_footstepSource");
            var controller = player.GetComponent<CharacterController>();
            Vector3 start = player.transform.position;

            Input.Tap(KeyCode.Space);
            Engine.Run(0.2f);
            Assert.True(player.transform.position.y > start.y + 0.5f);
            Engine.Run(1f);
            Assert.Equal(start.y, player.transform.position.y, 3);
            Hold("Vertical", 1f, 1f);
            Assert.Equal(start.z + 5f, player.transform.position.z, 1);
            Hold("Mouse X", 1f, 1f);
            Assert.Equal(80f, player.transform.eulerAngles.y, 0);
            Input.Press(KeyCode.LeftControl);
            Engine.Run(1f);
            Assert.True(player.Movement.Crouching && controller.height < 1.3f);
            Input.Release(KeyCode.LeftControl);
            Engine.Run(1f);
            Assert.True(!player.Movement.Crouching && controller.height > 1.9f);
            var names = sounds.OneShots.Select(c => c.name).ToList();
            Assert.Contains("jump", names);
            Assert.Contains("land", names);
            Assert.Contains(names, n => n.StartsWith("footstep"));
        }

        /// <summary>Job 18: the sniper's scope zooms the camera and shows the scope; a shot at the floor leaves an impact and a decal.</summary>
        [Fact]
        public void ScopeZoomsAndAShotAtTheFloorLeavesAnImpact()
        {
            var player = OfflinePlayer();
            var camera = (Camera)player.Weapon.Get("m_mainCamera");
            var scope = (CanvasGroup)UIBattleController.Instance.Crosshair.Get("m_scopeCanvasGroup");
            player.EquipWeapon("SNIPER");
            Engine.Run(0.5f);
            Input.Press(KeyCode.Mouse1);
            Engine.Run(0.5f);
            Assert.True(player.Weapon.ScopeOn);
            Assert.Equal(20f, camera.fieldOfView, 1);
            Assert.Equal(1f, scope.alpha, 2);
            Input.Release(KeyCode.Mouse1);
            Engine.Run(0.5f);
            Assert.Equal(60f, camera.fieldOfView, 1);
            Assert.Equal(0f, scope.alpha, 2);

            // Looking down: the trail reaches the floor and there leaves its impact and decal.
            Hold("Mouse Y", -1f, 1f);
            Input.Tap(KeyCode.Mouse0);
            Engine.Run(0.2f);
            Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<Impact>().Where(i => i.name == "Impact(Clone)"));
            Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<Decal>().Where(d => d.name == "Decal(Clone)"));
            Assert.Equal("4", ((TMPro.TextMeshProUGUI)((AmmoLabel)UIBattleController.Instance.Ammo.Get("m_primaryAmmoLabel")).Get("m_ammoOutput")).text);
        }

        /// <summary>Job 19: poison takes health each second, healing and regeneration give it back, zero health kills.</summary>
        [Fact]
        public void PoisonHealingAndRegenerationThenDeath()
        {
            var player = OfflinePlayer();
            var health = (TMPro.TextMeshProUGUI)UIBattleController.Instance.Health.Get("m_healthLabel");

            player.ApplyTemporalBuff(BuffConstants.HEALTH_REGEN, -2f, (int)Buff.eType.Additive, 8f);
            Engine.Run(3.05f);
            Assert.Equal("94", health.text);
            player.SendRestoreHealthRPC(30f, eDamageType.RESTORE_DEFAULT);
            Assert.Equal("100", health.text);
            Engine.Run(6f);
            Assert.Equal("90", health.text);

            player.ApplyBuff(BuffConstants.HEALTH_REGEN, 5f, (int)Buff.eType.Additive);
            player.SendTakeDamageRPC(50f, eDamageType.DEFAULT, "Rex");
            Assert.Equal("40", health.text);
            Engine.Run(2.05f);
            Assert.Equal("50", health.text);
            player.SendTakeDamageRPC(500f, eDamageType.DEFAULT, "Rex");
            Assert.True(player.Health.IsDead);
            Assert.Equal("0", health.text);
        }

        /// <summary>Job 22: the spectator's own camera flies with the movement keys and turns with the mouse.</summary>
        [Fact]
        public void SpectatorFliesItsCamera()
        {
            OfflinePlayer();
            var spectator = UnityEngine.Object.Instantiate(Resources.Load<Spectator>("Spectator"), Vector3.up * 2f, Quaternion.identity);
            Engine.Run(0.1f);
            Assert.True(((GameObject)spectator.Get("m_camera")).activeInHierarchy);
            Hold("Vertical", 1f, 1f);
            Assert.Equal(8f, spectator.transform.position.z, 0);
            Input.Press(KeyCode.E);
            Engine.Run(1f);
            Input.Release(KeyCode.E);
            Assert.True(spectator.transform.position.y > 6f);
            Hold("Mouse X", 1f, 0.5f);
            Assert.Equal(60f, spectator.transform.eulerAngles.y, 0);
        }

        /// <summary>Job 23: an active AI spawner brings an AICharacter every interval; an inactive one none, also once turned off.</summary>
        [Fact]
        public void AISpawnerSpawnsAnAICharacterEachInterval()
        {
            OfflinePlayer();
            var spawner = UnityEngine.Object.FindObjectOfType<AISpawner>();
            Engine.Run(12f);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<AICharacter>());
            spawner.Activate(true);
            Engine.Run(9.5f);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<AICharacter>());
            Engine.Run(1f);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<AICharacter>());
            Engine.Run(10f);
            var bots = UnityEngine.Object.FindObjectsOfType<AICharacter>();
            Assert.Equal(2, bots.Length);
            Assert.All(bots, bot => Assert.Equal(spawner.transform.position.x, bot.transform.position.x));
            spawner.Activate(false);
            Engine.Run(12f);
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<AICharacter>().Length);
            Assert.Empty(Engine.Errors);
        }

        // ********** [ Helpers: game processes ]

        private sealed class Game
        {
            public string Output;
            public int ExitCode;
        }

        /// <summary>
        /// Starts a game process (the host, with its own PlayerPrefs) for each script, all at once on
        /// the stand-in server (a script starting with a wait comes later), and gives their output
        /// once all have ended; each must end through its script (exit code 0).
        /// </summary>
        private static Game[] Play(params string[] scripts)
        {
            StandInServer.Start();
            string folder = Path.GetDirectoryName(typeof(MatchTests).Assembly.Location);
            var files = new List<string>();
            var runs = new List<(Process process, Task<string> output)>();
            try
            {
                foreach (string script in scripts)
                {
                    string file = Path.Combine(Path.GetTempPath(), $"gungodz-{Guid.NewGuid():N}");
                    files.Add(file + ".txt");
                    files.Add(file + ".json");
                    File.WriteAllText(file + ".txt", script.Replace("\r", ""));
                    var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
                    {
                        WorkingDirectory = folder,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false,
                    };
                    start.ArgumentList.Add(Path.Combine(folder, "GunGodz.Host.dll"));
                    start.ArgumentList.Add(file + ".txt");
                    start.Environment["PLAYERPREFS_PATH"] = file + ".json";
                    var process = Process.Start(start);
                    process.StandardError.ReadToEndAsync();
                    runs.Add((process, process.StandardOutput.ReadToEndAsync()));
                }
                var games = runs.Select(run =>
                {
                    bool ended = run.process.WaitForExit(180000);
                    if (!ended) run.process.Kill();
                    return new Game { Output = run.output.Result.Replace("\r", ""), ExitCode = ended ? run.process.ExitCode : -1 };
                }).ToArray();
                foreach (var game in games) Assert.True(game.ExitCode == 0, game.Output);
                return games;
            }
            finally
            {
                foreach (var run in runs) if (!run.process.HasExited) run.process.Kill();
                foreach (string file in files) File.Delete(file);
            }
        }

        private static (Game, Game) Pair(Game[] games) => (games[0], games[1]);

        /// <summary>What the game printed after each `show` (index 1 for the first), up to the next one.</summary>
        private static string[] Shows(string output) => output.Split("> show\n");

        private static int Count(string text, string part) => text.Split(part).Length - 1;

        /// <summary>The card names the Tab panel printed on one side ("local" or "rival").</summary>
        private static List<string> Cards(string shown, string side) => shown.Split('\n')
            .Where(l => l.Contains($"m_{side}CardsContainer/CardBattleInfoWidget(Clone)/m_descLabel: "))
            .Select(l => l.Substring(l.IndexOf(": ") + 2)).ToList();

        private static string Guest(string nickname) => $"""
            wait 1
            click m_playAsGuestButton
            wait 1.5
            type m_nicknameInput {nickname}
            click m_continueButton
            until "Players online" 10
            wait 1.5
            click TutorialPopup/m_parent/m_backButton
            wait 1

            """;

        private static string LoggedIn(string email, string nickname) => $"""
            wait 1
            click LoginButton
            type m_emailInput {email}
            type m_passwordInput secret1
            click m_loginButton
            wait 2.5
            type m_nicknameInput {nickname}
            click m_continueButton
            until "Players online" 10
            wait 1.5

            """;

        // ********** [ Helpers: PlayLab ]

        /// <summary>A new PlayLab account (password secret1); its email.</summary>
        private static string Account()
        {
            StandInServer.Start();
            string email = $"{Guid.NewGuid():N}@example.com";
            var register = PlayLab.Instance.TryRegister("u" + Guid.NewGuid().ToString("N"), email, "secret1");
            Assert.True(StandInServer.RunUntil(() => register.IsCompleted) && register.Result, PlayLab.Instance.ErrorMessage);
            return email;
        }

        private static long Experience(string email)
        {
            var login = PlayLab.Instance.TryLogin(email, "secret1");
            Assert.True(StandInServer.RunUntil(() => login.IsCompleted) && login.Result, PlayLab.Instance.ErrorMessage);
            var data = PlayLab.Instance.TryGetUserData();
            Assert.True(StandInServer.RunUntil(() => data.IsCompleted));
            return UserSaveModel.Instance.private_data.exp;
        }

        /// <summary>The match record the server keeps for the account.</summary>
        private static JsonNode Record(string email) => JsonNode.Parse(File.ReadAllText(StandInServer.DataFile))["accounts"].AsArray()
            .First(account => (string)account["email"] == email)["record"];

        // ********** [ Helpers: one game ]

        /// <summary>The lobby as a returning guest (Rex) starts it.</summary>
        private static void Lobby()
        {
            TestWorld.Fresh();
            PlayerPrefs.SetString("PublicData", "{\"nickname\":\"Rex\"}");
            PlayerPrefs.SetInt("FirstTimePlaying_0.1.0", 1);
            SplashMenu.AlreadyPlayed = false;
            UserSaveModel.Instance = null;
            Scenes.Register();
            SceneManager.LoadScene(Scenes.LOBBY);
            Engine.Run(1f);
        }

        /// <summary>
        /// The map scene with no network: the one character the game spawns, respawned and unlocked
        /// as the master's respawn and the round start leave it.
        /// </summary>
        private static Character OfflinePlayer()
        {
            Lobby();
            SceneManager.LoadScene(MapsSettings.Instance.Find(eMap.Rooftop).sceneName);
            Engine.Run(1f);
            var player = GameManager.Instance.LocalPlayer;
            player.ResetCharacter();
            player.Unlock();
            Engine.Run(0.5f);
            return player;
        }

        private static void Click(string name) => Assert.True(UIInput.Click(Program.Find(name), out string why), why);

        private static void Hold(string axis, float value, float seconds)
        {
            Input.SetAxis(axis, value);
            Engine.Run(seconds);
            Input.SetAxis(axis, 0f);
        }
    }
}
