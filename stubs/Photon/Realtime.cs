// Stand-in for Photon Realtime (Photon.Realtime) as PUN 2 exposes it: the app settings (the relay's
// address), the client states, disconnect causes, players and rooms as the local client sees them,
// room options, and the callback interfaces that PhotonNetwork.AddCallbackTarget takes. Custom
// property keys are strings here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Photon.Pun;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Realtime
{
    /// <summary>Where to connect: Server and Port name the relay (stubs/Server).</summary>
    public class AppSettings
    {
        public string AppIdRealtime = "";
        public string Server = "localhost";
        public int Port = 5055;

        public AppSettings CopyTo(AppSettings target)
        {
            target.AppIdRealtime = AppIdRealtime;
            target.Server = Server;
            target.Port = Port;
            return target;
        }

        public override string ToString() => $"AppSettings {Server}:{Port}";
    }

    public enum ClientState
    {
        PeerCreated,
        ConnectingToMasterServer,
        ConnectedToMasterServer,
        Joining,
        Joined,
        Leaving,
        Disconnecting,
        Disconnected,
    }

    public enum DisconnectCause
    {
        None,
        ExceptionOnConnect,
        Exception,
        ServerTimeout,
        DisconnectByServerLogic,
        DisconnectByClientLogic,
    }

    /// <summary>PhotonNetwork.NetworkingClient: the client's state.</summary>
    public class LoadBalancingClient
    {
        internal LoadBalancingClient() { }

        public ClientState State => PhotonNetwork.NetworkClientState;
        public bool IsConnected => PhotonNetwork.IsConnected;
        public Player LocalPlayer => PhotonNetwork.LocalPlayer;
        public Room CurrentRoom => PhotonNetwork.CurrentRoom;
    }

    /// <summary>A player in the current room (or the local player outside rooms, ActorNumber -1).</summary>
    public class Player
    {
        public int ActorNumber { get; internal set; }
        public bool IsLocal { get; }
        public string UserId { get; internal set; }
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();

        private string m_nickName = "";

        internal Player(int actorNumber, bool isLocal)
        {
            ActorNumber = actorNumber;
            IsLocal = isLocal;
        }

        public string NickName
        {
            get { return m_nickName; }
            set
            {
                value = value ?? "";
                if (m_nickName == value) return;
                m_nickName = value;
                if (IsLocal) PhotonNetwork.SendNickName(value);
            }
        }

        internal void SetNickNameQuietly(string value) => m_nickName = value ?? "";

        public bool IsMasterClient => PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.MasterClientId == ActorNumber;

        /// <summary>Merges the properties here at once (a null value removes a key) and sends them to the room.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            foreach (var kv in propertiesToSet)
            {
                string key = Convert.ToString(kv.Key, CultureInfo.InvariantCulture);
                if (kv.Value == null) CustomProperties.Remove(key);
                else CustomProperties[key] = kv.Value;
            }
            return PhotonNetwork.SendPlayerProperties(this, propertiesToSet);
        }

        public override string ToString() => $"#{ActorNumber:00} '{NickName}'";
    }

    /// <summary>The room the client is in, as the relay last described it.</summary>
    public class Room
    {
        internal readonly Dictionary<int, Player> m_players = new Dictionary<int, Player>();

        internal Room(string name) { Name = name; }

        public string Name { get; }
        public int MaxPlayers { get; internal set; }
        public bool IsVisible { get; internal set; } = true;
        public bool IsOpen { get; internal set; } = true;
        public int MasterClientId { get; internal set; }
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();
        public int PlayerCount => m_players.Count;
        public Dictionary<int, Player> Players => new Dictionary<int, Player>(m_players);

        public Player GetPlayer(int actorNumber) => m_players.TryGetValue(actorNumber, out var p) ? p : null;

        internal Player[] SortedPlayers() => m_players.Values.OrderBy(p => p.ActorNumber).ToArray();

        public override string ToString() => $"Room: '{Name}' {(IsVisible ? "visible" : "hidden")},{(IsOpen ? "open" : "closed")} {PlayerCount}/{MaxPlayers} players.";
    }

    /// <summary>Options for CreateRoom and JoinOrCreateRoom. MaxPlayers 0 means no limit.</summary>
    public class RoomOptions
    {
        public int MaxPlayers;
        public bool IsVisible = true;
        public bool IsOpen = true;
        public Hashtable CustomRoomProperties;
    }

    public interface IConnectionCallbacks
    {
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
    }

    public interface IMatchmakingCallbacks
    {
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
    }
}
