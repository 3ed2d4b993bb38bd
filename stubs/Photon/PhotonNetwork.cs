// Stand-in for PUN 2's PhotonNetwork and ServerSettings (Photon.Pun): one client per game process,
// talking to the relay in stubs/Server over loopback TCP (PhotonWire.cs), at the address in
// PhotonServerSettings.AppSettings (PHOTON_SERVER, default localhost; PHOTON_PORT, default 5055).
// Connecting, matchmaking (JoinRandomRoom fails with 32760 when no room is open), rooms and
// players, custom properties, scene sync (AutomaticallySyncScene + LoadLevel), networked
// Instantiate/Destroy, RPCs and OnPhotonSerializeView at SerializationRate. Everything received is
// handled on the main thread each frame before Update (Engine.s_networkTick); while a scene
// loads, the rest waits for the next frame, when the scene's objects exist. Callbacks go to every
// target added with AddCallbackTarget (MonoBehaviourPunCallbacks add themselves while enabled).
// Not connected: IsConnected false, no room, empty player lists; RPC to All runs locally only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Pun
{
    /// <summary>The project's Photon settings; AppSettings.Server/Port come from the environment.</summary>
    public class ServerSettings
    {
        public AppSettings AppSettings = new AppSettings
        {
            Server = NonEmpty(Environment.GetEnvironmentVariable("PHOTON_SERVER")) ?? "localhost",
            Port = int.TryParse(Environment.GetEnvironmentVariable("PHOTON_PORT"), NumberStyles.None, CultureInfo.InvariantCulture, out int port) ? port : 5055,
        };

        private static string NonEmpty(string s) => string.IsNullOrWhiteSpace(s) ? null : s;
    }

    public static class PhotonNetwork
    {
        /// <summary>Photon's error code for "no open room to join at random".</summary>
        public const short NoRandomMatchFound = 32760;
        private const int MAX_VIEW_IDS = 1000;

        private static PhotonConnection s_connection;
        private static ClientState s_state = ClientState.PeerCreated;
        private static Room s_room;
        private static Player s_localPlayer = new Player(-1, true);
        private static int s_countOfPlayers;
        private static readonly List<object> s_targets = new List<object>();
        private static readonly Dictionary<int, PhotonView> s_views = new Dictionary<int, PhotonView>();
        private static readonly Queue<Action> s_localEvents = new Queue<Action>();
        private static int s_lastViewNumber;
        private static int s_loadFrame = -1;
        private static float s_nextSerialization;
        private static long s_nextPing;
        private static readonly Dictionary<(Type, string), List<MethodInfo>> s_rpcMethods = new Dictionary<(Type, string), List<MethodInfo>>();

        static PhotonNetwork()
        {
            Engine.s_networkTick = NetworkTick;
            Engine.s_onReset += OnEngineReset;
        }

        // ------------------------------------------------------------ settings and state

        public static ServerSettings PhotonServerSettings { get; } = new ServerSettings();
        public static LoadBalancingClient NetworkingClient { get; } = new LoadBalancingClient();

        public static bool AutomaticallySyncScene { get; set; }
        /// <summary>
        /// SendRate is only stored and reset here. Each message goes out as soon as the call that
        /// makes it runs, where in PUN this sets how many times a second outgoing data is sent.
        /// </summary>
        public static int SendRate { get; set; } = 30;
        public static int SerializationRate { get; set; } = 10;

        public static ClientState NetworkClientState => s_state;

        /// <summary>True from OnConnectedToMaster until disconnected (rooms included).</summary>
        public static bool IsConnected => s_connection != null && s_state != ClientState.ConnectingToMasterServer
            && s_state != ClientState.Disconnected && s_state != ClientState.PeerCreated;

        public static bool InRoom => s_state == ClientState.Joined && s_room != null;
        public static Room CurrentRoom => s_room;
        public static Player LocalPlayer => s_localPlayer;
        public static bool IsMasterClient => s_room != null && s_room.MasterClientId == s_localPlayer.ActorNumber;
        public static Player MasterClient => s_room?.GetPlayer(s_room.MasterClientId);

        public static string NickName
        {
            get { return s_localPlayer.NickName; }
            set { s_localPlayer.NickName = value; }
        }

        /// <summary>Players in the room by actor number (join order); empty outside rooms.</summary>
        public static Player[] PlayerList => s_room != null ? s_room.SortedPlayers() : new Player[0];

        public static Player[] PlayerListOthers => PlayerList.Where(p => p.ActorNumber != s_localPlayer.ActorNumber).ToArray();

        /// <summary>Clients connected to the relay, as it last told (0 when not connected).</summary>
        public static int CountOfPlayers => IsConnected ? s_countOfPlayers : 0;

        /// <summary>Round trip to the relay in milliseconds.</summary>
        public static int GetPing() => s_connection != null ? s_connection.Ping : 0;

        // ------------------------------------------------------------ callback targets

        public static void AddCallbackTarget(object target)
        {
            if (target == null || s_targets.Contains(target)) return;
            // Only the connection, matchmaking and in-room interfaces are accepted. A target that
            // implements only other PUN callback interfaces, such as ILobbyCallbacks or
            // IOnEventCallback, is refused with an error, where PUN would register it.
            if (!(target is IConnectionCallbacks || target is IMatchmakingCallbacks || target is IInRoomCallbacks))
            {
                Debug.LogError($"AddCallbackTarget: {target.GetType().Name} implements none of the Photon callback interfaces.");
                return;
            }
            s_targets.Add(target);
        }

        public static void RemoveCallbackTarget(object target) => s_targets.Remove(target);

        private static void Callback<T>(Action<T> call) where T : class
        {
            foreach (var target in s_targets.ToList())
            {
                if (!s_targets.Contains(target)) continue;
                if (target is UnityEngine.Object unityObject && !unityObject) continue;
                if (!(target is T typed)) continue;
                try { call(typed); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ------------------------------------------------------------ connection

        public static bool ConnectUsingSettings() => ConnectUsingSettings(PhotonServerSettings.AppSettings);

        public static bool ConnectUsingSettings(AppSettings appSettings)
        {
            if (s_state != ClientState.PeerCreated && s_state != ClientState.Disconnected)
            {
                Debug.LogWarning($"ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: {s_state}");
                return false;
            }
            appSettings = appSettings ?? PhotonServerSettings.AppSettings;
            s_state = ClientState.ConnectingToMasterServer;
            s_connection = new PhotonConnection();
            s_nextPing = 0;
            var hello = new JObject
            {
                ["op"] = "hello",
                ["appId"] = appSettings.AppIdRealtime ?? "",
                ["nick"] = s_localPlayer.NickName,
                ["props"] = PhotonCodec.EncodeProperties(s_localPlayer.CustomProperties),
            };
            s_connection.Open(appSettings.Server, appSettings.Port, hello);
            return true;
        }

        /// <summary>Closes the link; OnLeftRoom (when in a room) and OnDisconnected follow on the next frame.</summary>
        public static void Disconnect()
        {
            if (s_connection == null) return;
            CloseLink(DisconnectCause.DisconnectByClientLogic, true);
        }

        private static void CloseLink(DisconnectCause cause, bool later)
        {
            bool wasInRoom = s_room != null;
            s_connection?.Close();
            s_connection = null;
            if (wasInRoom) ClearRoom();
            s_state = ClientState.Disconnected;
            Action notify = () =>
            {
                if (wasInRoom) Callback<IMatchmakingCallbacks>(t => t.OnLeftRoom());
                Callback<IConnectionCallbacks>(t => t.OnDisconnected(cause));
            };
            if (later) s_localEvents.Enqueue(notify);
            else notify();
        }

        private static void Send(JObject message) => s_connection?.Send(message);

        // ------------------------------------------------------------ matchmaking

        private static bool CanMatchmake(string operation)
        {
            if (s_state == ClientState.ConnectedToMasterServer) return true;
            Debug.LogError($"{operation} failed. Client is {s_state}; operations on the master server need state ConnectedToMasterServer (wait for OnConnectedToMaster).");
            return false;
        }

        public static bool JoinRandomRoom()
        {
            if (!CanMatchmake("JoinRandomRoom")) return false;
            s_state = ClientState.Joining;
            Send(new JObject { ["op"] = "joinRandom" });
            return true;
        }

        /// <summary>Creates a room; a null name lets the relay choose one.</summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null)
        {
            if (!CanMatchmake("CreateRoom")) return false;
            s_state = ClientState.Joining;
            Send(RoomOperation("create", roomName, roomOptions));
            return true;
        }

        public static bool JoinRoom(string roomName)
        {
            if (string.IsNullOrEmpty(roomName))
            {
                Debug.LogError("JoinRoom failed. A roomname is required. If you don't know one, how will you join?");
                return false;
            }
            if (!CanMatchmake("JoinRoom")) return false;
            s_state = ClientState.Joining;
            Send(new JObject { ["op"] = "join", ["room"] = roomName });
            return true;
        }

        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions)
        {
            if (string.IsNullOrEmpty(roomName))
            {
                Debug.LogError("JoinOrCreateRoom failed. A roomname is required.");
                return false;
            }
            if (!CanMatchmake("JoinOrCreateRoom")) return false;
            s_state = ClientState.Joining;
            Send(RoomOperation("joinOrCreate", roomName, roomOptions));
            return true;
        }

        private static JObject RoomOperation(string op, string roomName, RoomOptions options)
        {
            options = options ?? new RoomOptions();
            // Only MaxPlayers, IsVisible, IsOpen and CustomRoomProperties reach the relay. PUN's
            // other room options, such as PlayerTtl or PublishUserId, have no effect in this stub.
            return new JObject
            {
                ["op"] = op,
                ["room"] = roomName,
                ["maxPlayers"] = options.MaxPlayers,
                ["isVisible"] = options.IsVisible,
                ["isOpen"] = options.IsOpen,
                ["props"] = PhotonCodec.EncodeProperties(options.CustomRoomProperties),
            };
        }

        /// <summary>Leaves the room; OnLeftRoom, then OnConnectedToMaster, follow when the relay confirms.</summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            // becomeInactive is ignored, so the player always leaves for good. In PUN, a room with
            // a PlayerTtl can keep the player inactive so that it can rejoin.
            if (!InRoom)
            {
                Debug.LogWarning($"PhotonNetwork.LeaveRoom() called while not in a room (state {s_state}).");
                return false;
            }
            s_state = ClientState.Leaving;
            Send(new JObject { ["op"] = "leave" });
            return true;
        }

        // ------------------------------------------------------------ players

        internal static Player FindPlayer(int actorNumber)
        {
            if (actorNumber == s_localPlayer.ActorNumber) return s_localPlayer;
            return s_room?.GetPlayer(actorNumber);
        }

        internal static void SendNickName(string nickName)
        {
            // Sent while connecting too: the link sends it right after hello.
            if (s_connection != null) Send(new JObject { ["op"] = "nick", ["nick"] = nickName });
        }

        internal static bool SendPlayerProperties(Player player, Hashtable properties)
        {
            JObject encoded;
            try { encoded = PhotonCodec.EncodeProperties(properties); }
            catch (InvalidOperationException e) { Debug.LogError(e.Message); return false; }
            if (player.IsLocal)
            {
                // Sent while connecting too: the link sends it right after hello.
                if (s_connection != null) Send(new JObject { ["op"] = "props", ["props"] = encoded });
                return true;
            }
            if (!InRoom) return false;
            Send(new JObject { ["op"] = "props", ["actor"] = player.ActorNumber, ["props"] = encoded });
            return true;
        }

        private static Player ReadPlayer(JToken json)
        {
            int actor = (int)json["actor"];
            Player player = actor == s_localPlayer.ActorNumber ? s_localPlayer : new Player(actor, false);
            if (!player.IsLocal)
            {
                player.SetNickNameQuietly((string)json["nick"]);
                player.UserId = (string)json["userId"];
                PhotonCodec.MergeProperties(player.CustomProperties, json["props"]);
            }
            return player;
        }

        // ------------------------------------------------------------ scenes

        /// <summary>Loads the scene; the master of a room with AutomaticallySyncScene makes the others follow.</summary>
        public static void LoadLevel(string levelName)
        {
            if (AutomaticallySyncScene && InRoom && IsMasterClient)
            {
                Send(new JObject { ["op"] = "ev", ["kind"] = "level", ["name"] = levelName });
            }
            LoadScene(levelName);
        }

        private static void LoadScene(string levelName)
        {
            try
            {
                // PUN loads with SceneManager.LoadSceneAsync and pauses its message queue until
                // the load is done. Here the synchronous LoadScene is used, and s_loadFrame holds
                // received messages only until the end of this frame.
                SceneManager.LoadScene(levelName);
                s_loadFrame = Time.frameCount;
            }
            catch (ArgumentException e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>A scene requested this frame loads at its end; received messages wait until then.</summary>
        private static bool SceneLoading => s_loadFrame >= 0 && Time.frameCount <= s_loadFrame;

        // ------------------------------------------------------------ networked objects

        internal static void RegisterView(PhotonView view)
        {
            if (view.ViewID == 0) return;
            if (s_views.TryGetValue(view.ViewID, out var other) && other && !ReferenceEquals(other, view))
            {
                Debug.LogError($"PhotonView ID duplicate found: {view.ViewID}. New: {view} old: {other}.");
            }
            s_views[view.ViewID] = view;
            view.m_registered = true;
        }

        internal static void UnregisterView(PhotonView view)
        {
            if (s_views.TryGetValue(view.ViewID, out var known) && ReferenceEquals(known, view)) s_views.Remove(view.ViewID);
            view.m_registered = false;
        }

        private static PhotonView FindView(int viewId)
        {
            if (s_views.TryGetValue(viewId, out var view))
            {
                if (view) return view;
                s_views.Remove(viewId);
            }
            // A scene view (ids below 1000) whose object has not woken yet; instantiated views are
            // registered when they are made.
            if (viewId <= 0 || viewId >= MAX_VIEW_IDS) return null;
            view = UnityEngine.Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.ViewID == viewId);
            if (view != null) RegisterView(view);
            return view;
        }

        private static int AllocateViewId()
        {
            int actor = Math.Max(0, s_localPlayer.ActorNumber);
            for (int i = 0; i < MAX_VIEW_IDS - 1; i++)
            {
                s_lastViewNumber = s_lastViewNumber % (MAX_VIEW_IDS - 1) + 1;
                int id = actor * MAX_VIEW_IDS + s_lastViewNumber;
                if (!s_views.TryGetValue(id, out var used) || !used) return id;
            }
            throw new InvalidOperationException("AllocateViewID() failed. The client has no more view ids left.");
        }

        /// <summary>Creates the prefab registered under prefabName (Resources) here and on every client in the room.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            // group travels with the instantiate event, but nothing in this stub filters by it.
            // PUN uses it as an interest group, so only clients subscribed to that group receive
            // the object's updates.
            if (!InRoom)
            {
                Debug.LogError($"Failed to Instantiate prefab: {prefabName}. Client should be in a room. Current connectionStateDetailed: {s_state}");
                return null;
            }
            var prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null)
            {
                Debug.LogError($"Failed to Instantiate prefab: {prefabName}. Verify the Prefab is in a Resources folder.");
                return null;
            }
            int count = prefab.GetComponentsInChildren<PhotonView>(true).Length;
            if (count == 0)
            {
                Debug.LogError($"PhotonNetwork.Instantiate() can only instantiate objects with a PhotonView component. This prefab does not have one: {prefabName}");
                return null;
            }
            var encodedData = PhotonCodec.EncodeArray(data);
            var ids = new int[count];
            for (int i = 0; i < count; i++) ids[i] = AllocateViewId();

            // As PUN does, the event goes out before the new object wakes, so what its Awake sends
            // (RPCs) reaches the others after it.
            Send(new JObject
            {
                ["op"] = "ev",
                ["kind"] = "inst",
                ["prefab"] = prefabName,
                ["pos"] = PhotonCodec.Encode(position),
                ["rot"] = PhotonCodec.Encode(rotation),
                ["group"] = group,
                ["ids"] = new JArray(ids),
                ["owner"] = s_localPlayer.ActorNumber,
                ["data"] = data == null ? JValue.CreateNull() : (JToken)encodedData,
            });
            return InstantiateHere(prefab, position, rotation, ids, s_localPlayer.ActorNumber, data);
        }

        /// <summary>Clones the prefab with messages held, gives its views their ids and owner, then wakes it.</summary>
        private static GameObject InstantiateHere(GameObject prefab, Vector3 position, Quaternion rotation, int[] ids, int owner, object[] data)
        {
            GameObject go;
            using (Engine.Suspend())
            {
                go = UnityEngine.Object.Instantiate(prefab, position, rotation);
                var views = go.GetComponentsInChildren<PhotonView>(true);
                for (int i = 0; i < views.Length && i < ids.Length; i++)
                {
                    views[i].m_ownerActorNr = owner;
                    views[i].m_instantiated = true;
                    views[i].InstantiationData = data;
                    views[i].ViewID = ids[i];
                    RegisterView(views[i]);
                }
            }
            Engine.Activate(go);
            return go;
        }

        /// <summary>Destroys a networked object here and on every client (owner or master only).</summary>
        public static void Destroy(PhotonView targetView)
        {
            if (targetView == null)
            {
                Debug.LogError("Destroy(targetPhotonView) failed, cause targetPhotonView is null.");
                return;
            }
            var go = targetView.gameObject;
            if (InRoom)
            {
                if (!targetView.IsMine && !IsMasterClient)
                {
                    Debug.LogError($"Failed to 'network-remove' GameObject. Client is neither owner nor MasterClient taking over for owner who left: {targetView}");
                    return;
                }
                var ids = go.GetComponentsInChildren<PhotonView>(true).Select(v => v.ViewID).Where(id => id != 0).ToArray();
                Send(new JObject { ["op"] = "ev", ["kind"] = "destroy", ["ids"] = new JArray(ids) });
            }
            UnityEngine.Object.Destroy(go);
        }

        /// <summary>Destroys what PhotonNetwork.Instantiate made (all of it, or one actor's), as PUN does on leave.</summary>
        private static void DestroyInstantiated(int? ownerActor)
        {
            foreach (var view in s_views.Values.ToList())
            {
                if (!view || !view.m_instantiated) continue;
                if (ownerActor.HasValue && view.m_ownerActorNr != ownerActor.Value) continue;
                UnityEngine.Object.Destroy(view.transform.root.gameObject);
            }
        }

        // ------------------------------------------------------------ RPC

        internal static void RpcCall(PhotonView view, string methodName, RpcTarget target, object[] parameters)
        {
            if (view == null)
            {
                Debug.LogError($"RPC \"{methodName}\" called on a destroyed PhotonView.");
                return;
            }
            if (InRoom)
            {
                if (view.ViewID == 0)
                {
                    Debug.LogError($"Illegal view ID:0 method: {methodName} GO:{view.gameObject.name}; the RPC is not sent.");
                }
                else
                {
                    Send(new JObject
                    {
                        ["op"] = "ev",
                        ["kind"] = "rpc",
                        ["view"] = view.ViewID,
                        ["method"] = methodName,
                        ["args"] = PhotonCodec.EncodeArray(parameters),
                    });
                }
            }
            // The sent message names no target, and only RpcTarget.All runs here at once. In PUN
            // the target travels with the RPC: MasterClient reaches only the master (this client
            // included if it is the master), Others skips the sender, and the buffered targets are
            // replayed to players who join later.
            if (target == RpcTarget.All) ExecuteRpc(view, methodName, parameters, s_localPlayer);
        }

        /// <summary>Calls every [PunRPC] method of that name whose parameters fit the arguments, on the view's object.</summary>
        private static void ExecuteRpc(PhotonView view, string methodName, object[] args, Player sender)
        {
            // The timestamp is this client's unscaled time when the RPC runs, not the server time
            // at which it was sent as in PUN, so it cannot be used to measure lag between clients.
            var info = new PhotonMessageInfo(sender, Time.unscaledTime, view);
            bool found = false;
            foreach (var mb in view.gameObject.m_components.OfType<MonoBehaviour>().ToList())
            {
                if (mb.m_destroyed) continue;
                foreach (var method in RpcMethods(mb.GetType(), methodName))
                {
                    if (!TryBind(method, args, info, out var bound)) continue;
                    found = true;
                    try
                    {
                        var result = method.Invoke(mb, bound);
                        if (result is IEnumerator routine) mb.StartCoroutine(routine);
                    }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                }
            }
            if (!found)
            {
                string types = string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name));
                Debug.LogError($"PhotonView with ID {view.ViewID} has no [PunRPC] method \"{methodName}\" that takes {args.Length} argument(s): {types}.");
            }
        }

        private static List<MethodInfo> RpcMethods(Type type, string name)
        {
            if (s_rpcMethods.TryGetValue((type, name), out var cached)) return cached;
            var methods = new List<MethodInfo>();
            var seen = new HashSet<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || !Attribute.IsDefined(m, typeof(PunRPC), true)) continue;
                    if (seen.Add(m.GetBaseDefinition())) methods.Add(m);
                }
            }
            return s_rpcMethods[(type, name)] = methods;
        }

        private static bool TryBind(MethodInfo method, object[] args, PhotonMessageInfo info, out object[] bound)
        {
            bound = null;
            var ps = method.GetParameters();
            bool withInfo = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
            if (ps.Length != args.Length && !withInfo) return false;
            bound = new object[ps.Length];
            for (int i = 0; i < args.Length; i++)
            {
                Type p = ps[i].ParameterType;
                object a = args[i];
                if (a == null)
                {
                    if (p.IsValueType && Nullable.GetUnderlyingType(p) == null) return false;
                }
                else if (!p.IsInstanceOfType(a))
                {
                    // An enum argument fits an int parameter: it is sent as its int value.
                    if (a is Enum && p == typeof(int)) a = Convert.ToInt32(a, CultureInfo.InvariantCulture);
                    else return false;
                }
                bound[i] = a;
            }
            if (withInfo) bound[ps.Length - 1] = info;
            return true;
        }

        // ------------------------------------------------------------ serialization

        private static List<IPunObservable> Observables(PhotonView view) =>
            view.gameObject.m_components.OfType<IPunObservable>().Where(c => !((Component)(object)c).m_destroyed).ToList();

        /// <summary>Writes every owned view's observed components and sends them, SerializationRate times a second.</summary>
        private static void SerializeViews()
        {
            if (!InRoom || s_room.PlayerCount < 2 || SerializationRate <= 0) return;
            float now = Time.unscaledTime;
            if (now < s_nextSerialization) return;
            float interval = 1f / SerializationRate;
            s_nextSerialization = Math.Max(s_nextSerialization + interval, now + interval * 0.5f);

            var views = new JArray();
            foreach (var view in s_views.Values.ToList())
            {
                if (!view || !view.isActiveAndEnabled || !view.IsMine) continue;
                // Every live IPunObservable on the view's own GameObject is written, whether or
                // not the view lists it as observed, and the view's synchronization setting is
                // never read. PUN serializes only the observed components and sends nothing for a
                // view whose synchronization is Off.
                var observables = Observables(view);
                if (observables.Count == 0) continue;
                var stream = new PhotonStream(true, null);
                var info = new PhotonMessageInfo(s_localPlayer, now, view);
                foreach (var observable in observables)
                {
                    try { observable.OnPhotonSerializeView(stream, info); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                if (stream.Count == 0) continue;
                try { views.Add(new JObject { ["id"] = view.ViewID, ["d"] = PhotonCodec.EncodeArray(stream.ToArray()) }); }
                catch (InvalidOperationException e) { Debug.LogError(e.Message); }
            }
            if (views.Count > 0) Send(new JObject { ["op"] = "ev", ["kind"] = "ser", ["views"] = views });
        }

        private static void ReadSerializedViews(JToken views, Player sender, double time)
        {
            foreach (var entry in views)
            {
                var view = FindView((int)entry["id"]);
                if (view == null || view.IsMine) continue;
                var stream = new PhotonStream(false, PhotonCodec.DecodeArray(entry["d"]));
                var info = new PhotonMessageInfo(sender, time, view);
                foreach (var observable in Observables(view))
                {
                    try { observable.OnPhotonSerializeView(stream, info); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }

        // ------------------------------------------------------------ the frame's network step

        private static void NetworkTick()
        {
            while (s_localEvents.Count > 0) s_localEvents.Dequeue()();

            var connection = s_connection;
            while (connection != null && connection == s_connection && !SceneLoading && connection.Inbox.TryDequeue(out var message))
            {
                try { Handle(message); }
                catch (Exception e) { Debug.LogException(e); }
            }

            if (s_connection != null && IsConnected && s_connection.ClockMilliseconds >= s_nextPing)
            {
                s_nextPing = s_connection.ClockMilliseconds + 1000;
                Send(new JObject { ["op"] = "ping", ["t"] = s_connection.ClockMilliseconds });
            }
            SerializeViews();
        }

        private static void Handle(JObject message)
        {
            switch ((string)message["ev"])
            {
                case "connected":
                    s_localPlayer.UserId = (string)message["userId"];
                    s_state = ClientState.ConnectedToMasterServer;
                    Callback<IConnectionCallbacks>(t => t.OnConnectedToMaster());
                    break;
                case "connectFailed":
                    Debug.LogWarning($"Photon: cannot reach the relay: {message["message"]}");
                    CloseLink(DisconnectCause.ExceptionOnConnect, false);
                    break;
                case "closed":
                    CloseLink((string)message["cause"] == "server" ? DisconnectCause.DisconnectByServerLogic : DisconnectCause.Exception, false);
                    break;
                case "stats":
                    s_countOfPlayers = (int)message["players"];
                    break;
                case "joined":
                    OnJoined(message);
                    break;
                case "failed":
                    OnOperationFailed(message);
                    break;
                case "left":
                    OnLeft();
                    break;
                case "entered":
                    if (s_room == null) break;
                    var entered = ReadPlayer(message["player"]);
                    s_room.m_players[entered.ActorNumber] = entered;
                    Callback<IInRoomCallbacks>(t => t.OnPlayerEnteredRoom(entered));
                    break;
                case "playerLeft":
                    if (s_room == null) break;
                    int actor = (int)message["actor"];
                    var gone = s_room.GetPlayer(actor) ?? new Player(actor, false);
                    s_room.m_players.Remove(actor);
                    // The new master is taken without a callback. PUN calls OnMasterClientSwitched
                    // on IInRoomCallbacks when the master changes, and that is never called here.
                    s_room.MasterClientId = (int)message["master"];
                    // A leaving player's instantiated objects are always destroyed here. PUN does
                    // so only when the room's CleanupCacheOnLeave is on, which is its default.
                    DestroyInstantiated(actor);
                    Callback<IInRoomCallbacks>(t => t.OnPlayerLeftRoom(gone));
                    break;
                case "props":
                    var changed = s_room?.GetPlayer((int)message["actor"]);
                    // The properties are merged without a callback; PUN calls
                    // OnPlayerPropertiesUpdate on IInRoomCallbacks. Room property changes from the
                    // relay are not handled at all.
                    if (changed != null) PhotonCodec.MergeProperties(changed.CustomProperties, message["props"]);
                    break;
                case "nick":
                    s_room?.GetPlayer((int)message["actor"])?.SetNickNameQuietly((string)message["nick"]);
                    break;
                case "event":
                    if (s_room != null) OnRoomEvent(message);
                    break;
            }
        }

        private static void OnJoined(JObject message)
        {
            if (s_state != ClientState.Joining) return;
            var json = message["room"];
            var room = new Room((string)json["name"])
            {
                MaxPlayers = (int)json["maxPlayers"],
                IsVisible = (bool)json["isVisible"],
                IsOpen = (bool)json["isOpen"],
                MasterClientId = (int)message["master"],
            };
            PhotonCodec.MergeProperties(room.CustomProperties, json["props"]);
            s_localPlayer.ActorNumber = (int)message["actor"];
            foreach (var p in message["players"])
            {
                var player = ReadPlayer(p);
                room.m_players[player.ActorNumber] = player;
            }
            s_room = room;
            s_state = ClientState.Joined;
            if ((bool)message["created"]) Callback<IMatchmakingCallbacks>(t => t.OnCreatedRoom());
            Callback<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
        }

        private static void OnOperationFailed(JObject message)
        {
            if (s_state == ClientState.Joining) s_state = ClientState.ConnectedToMasterServer;
            short code = (short)(int)message["code"];
            string text = (string)message["message"];
            switch ((string)message["op"])
            {
                case "joinRandom": Callback<IMatchmakingCallbacks>(t => t.OnJoinRandomFailed(code, text)); break;
                case "create": Callback<IMatchmakingCallbacks>(t => t.OnCreateRoomFailed(code, text)); break;
                default: Callback<IMatchmakingCallbacks>(t => t.OnJoinRoomFailed(code, text)); break;
            }
        }

        private static void OnLeft()
        {
            ClearRoom();
            s_state = ClientState.ConnectedToMasterServer;
            Callback<IMatchmakingCallbacks>(t => t.OnLeftRoom());
            if (s_state == ClientState.ConnectedToMasterServer) Callback<IConnectionCallbacks>(t => t.OnConnectedToMaster());
        }

        private static void ClearRoom()
        {
            DestroyInstantiated(null);
            s_room = null;
            s_localPlayer.ActorNumber = -1;
        }

        private static void OnRoomEvent(JObject message)
        {
            var sender = s_room.GetPlayer((int)message["from"]);
            switch ((string)message["kind"])
            {
                case "rpc":
                    int viewId = (int)message["view"];
                    string method = (string)message["method"];
                    var view = FindView(viewId);
                    if (view == null)
                    {
                        Debug.LogWarning($"Received RPC \"{method}\" for viewID {viewId} but this PhotonView does not exist!");
                        break;
                    }
                    ExecuteRpc(view, method, PhotonCodec.DecodeArray(message["args"]), sender);
                    break;
                case "ser":
                    ReadSerializedViews(message["views"], sender, Time.unscaledTime);
                    break;
                case "inst":
                    var prefab = Resources.Load<GameObject>((string)message["prefab"]);
                    if (prefab == null)
                    {
                        Debug.LogError($"Failed to Instantiate prefab: {message["prefab"]}. Verify the Prefab is in a Resources folder.");
                        break;
                    }
                    var ids = message["ids"].Select(t => (int)t).ToArray();
                    var data = message["data"] is JArray encoded ? PhotonCodec.DecodeArray(encoded) : null;
                    InstantiateHere(prefab, (Vector3)PhotonCodec.Decode(message["pos"]), (Quaternion)PhotonCodec.Decode(message["rot"]),
                        ids, (int)message["owner"], data);
                    break;
                case "destroy":
                    foreach (var id in message["ids"])
                    {
                        var target = FindView((int)id);
                        if (target != null) UnityEngine.Object.Destroy(target.gameObject);
                    }
                    break;
                case "level":
                    string levelName = (string)message["name"];
                    if (!AutomaticallySyncScene) break;
                    if ((bool?)message["cached"] == true && levelName == Engine.ActiveScene) break;
                    LoadScene(levelName);
                    break;
            }
        }

        // ------------------------------------------------------------ reset

        private static void OnEngineReset()
        {
            s_connection?.Close();
            s_connection = null;
            s_state = ClientState.PeerCreated;
            s_room = null;
            s_localPlayer = new Player(-1, true);
            s_countOfPlayers = 0;
            s_views.Clear();
            s_localEvents.Clear();
            s_lastViewNumber = 0;
            s_loadFrame = -1;
            s_nextSerialization = 0;
            s_nextPing = 0;
            AutomaticallySyncScene = false;
            SendRate = 30;
            SerializationRate = 10;
            s_targets.RemoveAll(t => t is UnityEngine.Object o && !o);
        }
    }
}
