/*
 * The project's wrapper round Photon: a plain singleton that registers itself as a Photon callback
 * target when created. TryConnect publishes the local user to Photon (the nickname, and the custom
 * properties nickname, uniqueId, characterId, level and isGuest that RivalData reads on the other
 * client) and connects with GameSettings' Photon settings when not connected yet. JoinPublicRoom
 * joins a random visible room and, when none is open (32760), creates a new public room for two.
 * JoinPrivateRoom uses the room that the password names, hidden from random matching: a player
 * joins it or creates it, a spectator only joins it; the mode is published as the "roomMode"
 * property. A join asked for before the client reaches the master server (or while it leaves a
 * room) waits for OnConnectedToMaster. Photon's create, join and leave outcomes go to the listener
 * of the last join, which may be null.
 */
using ExitGames.Client.Photon;
using GunGodz.Users;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class RoomManager : Singleton<RoomManager>, IConnectionCallbacks, IMatchmakingCallbacks {

    public const int PUBLIC_ROOM_MAX_PLAYERS = 2;
    /// <summary>
    /// Two players and up to two spectators. GameManager makes a spectator of every player after
    /// the first two.
    /// </summary>
    public const int PRIVATE_ROOM_MAX_PLAYERS = 4;
    public const string ROOM_MODE_PROPERTY = "roomMode";
    /// <summary>
    /// The code the listener gets when the connection fails before a join is answered; not one of
    /// Photon's codes, so RoomReturnCodes shows its generic text with the code.
    /// </summary>
    public const short CONNECTION_FAILED = -1;

    private IRoomEventsListener m_listener = null;
    private System.Action m_pendingJoin = null;
    private bool m_joinInProgress = false;
    private bool m_joiningPublicRoom = false;
    private bool m_leaveWhenJoined = false;

    public bool InRoom => PhotonNetwork.InRoom;

    /// <summary>
    /// The listener of the last join; one destroyed with its scene (a popup of the lobby while the
    /// match runs) gets nothing more.
    /// </summary>
    private IRoomEventsListener Listener {
        get {
            if(m_listener is UnityEngine.Object unityObject && unityObject == null) {
                m_listener = null;
            }
            return m_listener;
        }
    }

    protected override void Init() {
        PhotonNetwork.AddCallbackTarget(this);
    }

    // ********** [ Requests ]

    public void TryConnect() {
        PublishPlayer(null);

        var state = PhotonNetwork.NetworkClientState;
        if(state == ClientState.PeerCreated || state == ClientState.Disconnected) {
            PhotonNetwork.ConnectUsingSettings(GameSettings.Instance.PhotonSettings);
        }
    }

    public void JoinPublicRoom(IRoomEventsListener listener) {
        m_listener = listener;
        PublishPlayer(RoomMessages.ROOM_MODE_PLAYER);
        m_joiningPublicRoom = true;
        RunWhenConnected(() => PhotonNetwork.JoinRandomRoom());
    }

    public void JoinPrivateRoom(string password, string mode, IRoomEventsListener listener) {
        m_listener = listener;
        PublishPlayer(mode);
        m_joiningPublicRoom = false;

        if(mode == RoomMessages.ROOM_MODE_SPECTATOR) {
            RunWhenConnected(() => PhotonNetwork.JoinRoom(password));
        } else {
            var options = new RoomOptions {
                MaxPlayers = PRIVATE_ROOM_MAX_PLAYERS,
                IsVisible = false,
                IsOpen = true
            };
            RunWhenConnected(() => PhotonNetwork.JoinOrCreateRoom(password, options));
        }
    }

    /// <summary>
    /// Leaves the room, or drops the join that has not been answered yet (a room joined meanwhile
    /// is left at once).
    /// </summary>
    public void LeaveRoom() {
        m_pendingJoin = null;
        m_joiningPublicRoom = false;

        if(PhotonNetwork.InRoom) {
            PhotonNetwork.LeaveRoom();
        } else if(PhotonNetwork.NetworkClientState == ClientState.Joining) {
            m_leaveWhenJoined = true;
        } else {
            m_joinInProgress = false;
        }
    }

    private void RunWhenConnected(System.Action join) {
        var state = PhotonNetwork.NetworkClientState;
        if(state == ClientState.Joined || state == ClientState.Joining) {
            Debug.LogWarning("RoomManager: already in a room or joining one (" + state + "); the join is ignored.");
            return;
        }

        m_leaveWhenJoined = false;
        m_joinInProgress = true;
        if(state == ClientState.ConnectedToMasterServer) {
            m_pendingJoin = null;
            join();
        } else {
            m_pendingJoin = join;
            TryConnect();
        }
    }

    /// <summary>
    /// The nickname and the properties RivalData reads; the room mode too when one is given.
    /// </summary>
    private void PublishPlayer(string mode) {
        if(UserSaveModel.Instance == null || UserSaveModel.Instance.public_data == null) {
            // Nothing loaded yet: the next call publishes.
            return;
        }

        var user = User.Instance;
        string nickname = user.Nickname ?? string.Empty;
        PhotonNetwork.NickName = nickname;

        var properties = new Hashtable {
            { "nickname", nickname },
            { "uniqueId", user.UniqueId ?? string.Empty },
            { "characterId", user.CharacterID ?? string.Empty },
            { "level", user.Level },
            { "isGuest", user.IsGuest }
        };
        if(mode != null) {
            properties[ROOM_MODE_PROPERTY] = mode;
        }
        PhotonNetwork.LocalPlayer.SetCustomProperties(properties);
    }

    // ********** [ Photon callbacks ]

    public void OnConnectedToMaster() {
        var join = m_pendingJoin;
        m_pendingJoin = null;
        join?.Invoke();
    }

    public void OnDisconnected(DisconnectCause cause) {
        m_pendingJoin = null;
        if(!m_joinInProgress) {
            return;
        }

        // The join asked for can no longer be answered.
        m_joinInProgress = false;
        bool wasPublic = m_joiningPublicRoom;
        m_joiningPublicRoom = false;
        if(wasPublic) {
            Listener?.OnJoinRandomFailed(CONNECTION_FAILED, cause.ToString());
        } else {
            Listener?.OnJoinRoomFailed(CONNECTION_FAILED, cause.ToString());
        }
    }

    public void OnCreatedRoom() {
        if(m_leaveWhenJoined) {
            return;
        }
        Listener?.OnCreatedRoom();
    }

    public void OnJoinedRoom() {
        m_joinInProgress = false;
        m_joiningPublicRoom = false;

        if(m_leaveWhenJoined) {
            m_leaveWhenJoined = false;
            PhotonNetwork.LeaveRoom();
            return;
        }
        Listener?.OnJoinedRoom();
    }

    public void OnJoinRandomFailed(short returnCode, string message) {
        Listener?.OnJoinRandomFailed(returnCode, message);

        // No open public room: open one and wait there for the rival.
        if(m_joiningPublicRoom && !m_leaveWhenJoined && returnCode == RoomReturnCodes.NO_RANDOM_MATCH_FOUND) {
            var options = new RoomOptions {
                MaxPlayers = PUBLIC_ROOM_MAX_PLAYERS,
                IsVisible = true,
                IsOpen = true
            };
            PhotonNetwork.CreateRoom(null, options);
            return;
        }

        EndJoin();
    }

    public void OnCreateRoomFailed(short returnCode, string message) {
        EndJoin();
        Listener?.OnCreateRoomFailed(returnCode, message);
    }

    public void OnJoinRoomFailed(short returnCode, string message) {
        EndJoin();
        Listener?.OnJoinRoomFailed(returnCode, message);
    }

    public void OnLeftRoom() {
        Listener?.OnLeftRoom();
    }

    /// <summary>
    /// The join asked for is over, answered or refused.
    /// </summary>
    private void EndJoin() {
        m_joinInProgress = false;
        m_joiningPublicRoom = false;
        m_leaveWhenJoined = false;
    }
}
