/*
 * Runs one match from the local client's side as a scene singleton. Start builds the battle UI and
 * spawns a Character for either of the first two players, or a Spectator for anyone else. Each
 * character registers through AddPlayer, and the second registration calls StartMatch. StartMatch
 * shows the versus screen and, on the master client, respawns everyone, then runs the countdown
 * coroutine into StartRound, which unlocks input. PlayerDied scores the round and calls EndRound,
 * which either resets for the next round or calls FinishMatch once a side has three wins.
 * FinishMatch saves the result and leaves the room, and OnLeftRoom loads the lobby.
 */
using GunGodz.Users;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using Photon.Realtime;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class GameManager : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Set in Awake. A second manager destroys its own GameObject, so the first one keeps the
    /// reference.
    /// </summary>
    public static GameManager Instance { get; private set; }

    // ********** [ Variables ]

    [SerializeField] private float m_roundStartCountdown = 5f;
    [SerializeField] private SpawnPoint[] m_spawnPointsA;
    [SerializeField] private SpawnPoint[] m_spawnPointsB;

    /// <summary>
    /// Round wins as this client counts them. They grow only through AddLocalRound and
    /// AddOpponentRound, which skip spectators.
    /// </summary>
    private int m_localScore;
    private int m_opponentScore;

    public int LocalScore
    {
        get { return m_localScore; }
        set { m_localScore = value; }
    }

    public int OpponentScore
    {
        get { return m_opponentScore; }
        set { m_opponentScore = value; }
    }

    public SpawnPoint[] SpawnPointsA => m_spawnPointsA;
    public SpawnPoint[] SpawnPointsB => m_spawnPointsB;

    public List<Character> Players { get; private set; }
    public Character LocalPlayer { get; private set; }
    public List<Character> RivalPlayers { get; private set; }
    public RivalData RivalData { get; private set; }
    public static MatchPerformanceData Performance { get; private set; }
    public eMatchStatus MatchStatus { get; private set; }

    /// <summary>
    /// Guards SaveMatchResult so a match result is recorded at most once, even if FinishMatch runs
    /// again.
    /// </summary>
    private bool m_matchResultSaved;
    /// <summary>
    /// Gates scoring, and decides whether ResetGame goes on to start a countdown.
    /// </summary>
    private bool m_gameInProgress;
    /// <summary>
    /// Together with the Photon client state, makes LeaveRoom run its body only once.
    /// </summary>
    private bool m_leaving;

    // ********** [ Methods ]

    private void Awake()
    {
        if (Instance == null) { Instance = this; }
        else if (Instance != this) { Destroy(gameObject); }
    }

    private void Start()
    {
        Application.targetFrameRate = 60;
        m_leaving = false;

        var uiBattleController = FindObjectOfType<UIBattleController>();
        if (uiBattleController != null)
        {
            // DestroyImmediate removes the old controller at once, rather than at the end of the
            // frame, so only the freshly instantiated one below remains.
            DestroyImmediate(uiBattleController.gameObject);
        }

        var uiBattle = Instantiate(Resources.Load<UIBattleController>("UI/UIBattleController"),
            Vector3.zero, Quaternion.identity);
        uiBattle.Init();

        // Character players spawn before the UI is ready. We need to spawn the spectator after it's created.
        if (PhotonNetwork.PlayerList.Length <= 2)
        {
            if (LocalPlayer == null)
            {
                LocalPlayer = CharacterSelectionManager.SpawnPlayerController<Character>("Character", Vector3.zero);
            }
        }
        else
        {
            CharacterSelectionManager.SpawnPlayerController<Spectator>("Spectator", Vector3.up * 2f);
            uiBattle.gameObject.SetActive(false);
        }

        RivalData = new RivalData();
        Performance = new MatchPerformanceData();
    }

    /// <summary>
    /// Add characters to the match. If two characters are added, we start the match. If other characters are added,
    /// they will be spectators.
    /// </summary>
    /// <param name="player">The character that will be added to the match</param>
    /// <param name="isLocal">Is it the local player or a rival?</param>
    public void AddPlayer(Character player, bool isLocal)
    {
        // Both lists are created on first use, so registration works whether or not Start has
        // already run.
        if (Players == null)
        {
            Players = new List<Character>();
        }

        if (RivalPlayers == null)
        {
            RivalPlayers = new List<Character>();
        }

        if (isLocal)
        {
            LocalPlayer = player;
        }
        else if (!RivalPlayers.Contains(player))
        {
            RivalPlayers.Add(player);
        }

        // Add new player.
        if (!Players.Contains(player))
        {
            Players.Add(player);

            // Only the counts 1 and 2 trigger anything; a third registration is listed but starts
            // nothing. For example, the first character sets WaitingForPlayers and spawns through
            // ResetGame without a countdown, because m_gameInProgress is still false. The second
            // character starts the match.
            switch (Players.Count)
            {
                case 1:
                    // Only one player is available.
                    MatchStatus = eMatchStatus.WaitingForPlayers;
                    ResetGame();
                    break;
                case 2:
                    // Two players are ready.
                    StartMatch();
                    break;
            }
        }
    }

    /// <summary>
    /// Awaits Unity yield instructions, which keeps the continuation on the main thread. Only the
    /// master client locks, resets input and respawns characters; other clients see the result
    /// through the RPCs sent to all.
    /// </summary>
    public async void StartMatch()
    {
        MatchStatus = eMatchStatus.StartingMatch;

        m_matchResultSaved = false;
        Performance.Reset();
        if (PhotonNetwork.IsMasterClient)
        {
            foreach (var player in Players)
            {
                player.Input.Reset();
                player.Lock();
            }
        }

        AudioManager.Instance.FadeIn("SFX_Volume");
        AudioManager.Instance.PlayClip("FKF_end");

        // A null LocalPlayer marks this client as a spectator, so rivals are drawn with an
        // outline.
        SetCharacterVisuals(LocalPlayer == null);
        LoadingScreen.Instance.Hide();

        UIBattleController.Instance.Versus.Show();
        await new WaitForSeconds(3f);
        UIBattleController.Instance.Versus.Hide();

        await new WaitForSeconds(1f);

        // Respawn characters.
        if (PhotonNetwork.IsMasterClient)
        {
            foreach (var player in Players)
            {
                SpawnCharacter(player);
            }
        }

        m_gameInProgress = true;
        StartRoundCountdown();
    }

    private void SetCharacterVisuals(bool isSpectator = false)
    {
        // Each rival's data is read from custom properties by its position in RivalPlayers. The
        // rival at index 0 becomes RivalData and supplies the opponent id for the performance
        // record.
        for (int i = 0; i < RivalPlayers.Count; i++)
        {
            var rivalData = new RivalData();
            rivalData.ReadCustomProperties(i);

            RivalPlayers[i].Visuals.SetCharacterId(rivalData.CharacterId);

            if (isSpectator)
            {
                RivalPlayers[i].Visuals.ShowWithOutline(Color.black);
            }

            if (i == 0)
            {
                RivalData = rivalData;
                Performance.opponent_UUID = RivalData.UniqueId;
            }
        }

        if (!isSpectator)
        {
            LocalPlayer.Visuals.SetCharacterId(User.Instance.CharacterID);
        }
    }

    /// <summary>
    /// Deaths before the second player arrives only respawn the character after one second. In
    /// Playing, the death of the owned character gives the round to the opponent, and any other
    /// death gives it to this client. Deaths in any other status are ignored.
    /// </summary>
    public async void PlayerDied(Character player)
    {
        if (MatchStatus == eMatchStatus.WaitingForPlayers)
        {
            await new WaitForSeconds(1f);
            SpawnCharacter(player);
        }
        else if (MatchStatus == eMatchStatus.Playing)
        {
            if (player.IsOwner)
            {
                AddOpponentRound();
            }
            else
            {
                AddLocalRound();
            }

            EndRound();
        }
    }

    /// <summary>
    /// Status changes to RoundEnded first, so any further death in the same round is not scored. A
    /// spectator stops there.
    /// </summary>
    public async void EndRound()
    {
        MatchStatus = eMatchStatus.RoundEnded;

        if (LocalPlayer != null)
        {
            m_gameInProgress = false;

            await SlowMoController.Instance.ChangeTimeScale(0.25f, 0.25f * 0.6f);

            // A round win adds one point, so the first side to reach three ends the match. For
            // example, a 3–1 score gives victory true and 2–3 gives false.
            if ((m_localScore < 3) && (m_opponentScore < 3))
            {
                await new WaitForSeconds(1f);

                // Reset rounds if match hasn't ended.
                if (!m_gameInProgress)
                {
                    m_gameInProgress = true;
                    ResetGame();
                }
            }
            else
            {
                var victory = m_localScore > m_opponentScore;
                FinishMatch(victory);
            }
        }
    }

    public void AddLocalRound()
    {
        // Counts only while a round is live and only on a client that plays.
        if (!m_gameInProgress) return;
        if (LocalPlayer == null) return;

        m_localScore++;
        UIBattleController.Instance.Score.AddLocalRound(m_localScore);
    }

    public void AddOpponentRound()
    {
        if (!m_gameInProgress) return;
        if (LocalPlayer == null) return;

        m_opponentScore++;
        UIBattleController.Instance.Score.AddRivalRound(m_opponentScore);
    }

    public void ResetGame()
    {
        // Spectators neither reset time nor spawn anyone.
        if (LocalPlayer == null) return;

        SlowMoController.Instance.ResetTimeScale();

        // Spawn all characters 
        if (PhotonNetwork.IsMasterClient)
        {
            foreach (var character in Players)
            {
                SpawnCharacter(character);
            }
        }

        UIBattleController.Instance.Cards.Reset();

        if (m_gameInProgress)
        {
            StartRoundCountdown();
        }
    }

    /// <summary>
    /// The spawn point is picked on the calling client, normally the master. The character is reset
    /// on every client, and the teleport RPC is sent after the reset.
    /// </summary>
    protected void SpawnCharacter(Character character)
    {
        var spawnPoint = GetSpawnPoint(character.IsOwner);
        character.photonView.RPC("ResetCharacter", RpcTarget.All);
        character.photonView.RPC("TeleportToPoint", RpcTarget.All, spawnPoint.Position, spawnPoint.Euler);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!MenuBase<PausePopup>.Instance.IsVisible)
            {
                MenuBase<PausePopup>.Instance.Show();
            }
        }
    }

    /// <summary>
    /// Reached at the end of the countdown. It counts the round for the performance record,
    /// switches to Playing so deaths score, and unlocks every character that still exists.
    /// </summary>
    public void StartRound()
    {
        Performance.rounds++;
        MatchStatus = eMatchStatus.Playing;
        foreach (var player in Players)
        {
            if (player == null) continue;
            player.Unlock();
        }
    }

    // ********** [ Round Countdown ]
    public void StartRoundCountdown()
    {
        UIBattleController.Instance.Score.ShowRoundCountdown(true);
        MatchStatus = eMatchStatus.RoundCountdown;

        // Stops any countdown already running so that only one timer drives the UI.
        StopAllCoroutines();
        StartCoroutine(RoundCountdown(m_roundStartCountdown));
    }

    IEnumerator RoundCountdown(float countdown)
    {
        UIBattleController.Instance.ShowCardsMenu(true);
        UIBattleController.Instance.Cards.ShowUseKeycode(false);

        var timer = countdown;
        // With the default of 5 seconds at 60 frames per second, this loop runs about 300 frames.
        // The last value passed to the UI can dip slightly below zero.
        while (timer > 0f)
        {
            timer -= Time.deltaTime;
            UIBattleController.Instance.Score.UpdateRoundCountdown(timer);

            yield return null;
        }

        UIBattleController.Instance.Cards.ShowDeck(false);
        UIBattleController.Instance.Score.ShowRoundCountdown(false);
        UIBattleController.Instance.Cards.MoveHandToCorner();

        if (LocalPlayer != null)
        {
            LocalPlayer.Cards.ShowSelectedCard();
        }

        StartRound();
    }

    // ********** [ Leave the Room ]
    public void LeaveRoom()
    {
        // Spectators drop the performance record before leaving. Time scale is restored, so slow
        // motion from a round end does not carry over.
        if (IsAlreadyLeaving()) return;

        m_leaving = true;

        if (LocalPlayer == null)
        {
            Performance = null;
        }

        SlowMoController.Instance.ResetTimeScale();
        PhotonNetwork.LeaveRoom(true);
    }

    /// <summary>
    /// Photon callback after leaving: it frees the cursor and awaits the loading screen before
    /// destroying the character and loading the lobby scene.
    /// </summary>
    public override async void OnLeftRoom()
    {
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        AudioManager.Instance.FadeOut("SFX_Volume");

        await LoadingScreen.Instance.Show();

        if (LocalPlayer != null)
        {
            Destroy(LocalPlayer.gameObject);
        }

        if (MenuBase<PausePopup>.Instance.IsVisible)
        {
            MenuBase<PausePopup>.Instance.HideInstantly(false);
        }

        if (!AudioManager.Instance.IsPlayingMusic)
        {
            AudioManager.Instance.StartMenuMusicLoop();
        }

        SceneManager.LoadScene("lobby");
    }

    public override void OnPlayerEnteredRoom(Player other)
    {
        // Two players use 60 sends per second. Once a third client joins, both rates drop to 40.
        PhotonNetwork.SendRate = PhotonNetwork.PlayerList.Length < 3 ? 60 : 40;
        PhotonNetwork.SerializationRate = PhotonNetwork.PlayerList.Length < 3 ? 60 : 40;
    }

    public override void OnPlayerLeftRoom(Player other)
    {
        // Any other client leaving ends the match here. The guard stops the leave that this client
        // started from calling LeaveRoom again.
        if (IsAlreadyLeaving()) return;
        AudioManager.Instance.StartMenuMusicLoop();
        Performance = null;
        LeaveRoom();
    }

    public bool IsAlreadyLeaving()
    {
        return PhotonNetwork.NetworkingClient.State == ClientState.Leaving || m_leaving;
    }

    public async void FinishMatch(bool victory)
    {
        // Only the first call after a round end goes on, because MatchStatus then becomes
        // MatchEnded. The steps are: show the result, await TryProgress with Performance, save,
        // wait one second, and leave.
        if (MatchStatus == eMatchStatus.RoundEnded)
        {
            MatchStatus = eMatchStatus.MatchEnded;
            m_gameInProgress = false;
            AudioManager.Instance.StartMenuMusicLoop();

            var resultMessage = victory ? "UI_VICTORY" : "UI_DEFEAT";
            Performance.victory = victory;
            UIBattleController.Instance.ShowVictoryMessage(true, Language.Get(resultMessage, "UI"));
            await PlayLab.Instance.TryProgress(Performance);

            SaveMatchResult(victory);

            await new WaitForSeconds(1f);
            LeaveRoom();
        }
    }

    /// <summary>
    /// Spawn set A goes to the character leading in its own view, and ties go to the owned
    /// character. For example, at 2–1 the owned character gets A and the rival B; at 1–2 it is the
    /// reverse; at 1–1 the owned character gets A and the rival B.
    /// </summary>
    public SpawnPoint GetSpawnPoint(bool isOwner)
    {
        var localScore = isOwner ? LocalScore : OpponentScore;
        var opponentScore = isOwner ? OpponentScore : LocalScore;

        if (localScore > opponentScore || localScore == opponentScore && isOwner)
        {
            return m_spawnPointsA.GetRandom();
        }
        else
        {
            return m_spawnPointsB.GetRandom();
        }
    }

    private void SaveMatchResult(bool victory)
    {
        if (m_matchResultSaved)
        {
            return;
        }

        m_matchResultSaved = true;
        RivalData.AddMatchResult(victory);
        User.Instance.AddMatchResult(victory);
        // Both the rival record and the user record are updated in memory before this single save.
        GunGodz.SaveLoad.SaveService.Instance.Save();
    }
}
