/*
 * Stand-in for the Photon cloud (its master and game servers) that the game's PUN client talks to:
 * a relay on tcp://127.0.0.1:PORT/ for the client stand-in in stubs/Photon (PhotonWire.cs). It
 * keeps rooms and passes messages on; all game logic stays in the clients.
 *
 * One JSON object a line, each way. Client to relay ("op"), relay to client ("ev"):
 *   hello {nick, props, appId}       -> connected {userId}; every client gets stats {players, rooms}
 *                                       whenever the count of connected clients changes
 *   joinRandom {}                    -> joined | failed 32760 (no visible, open room with space)
 *   create {room|null, maxPlayers, isVisible, isOpen, props}
 *                                    -> joined {created:true} | failed 32766 (name taken)
 *   join {room}                      -> joined | failed 32758 (no such room), 32765 (full),
 *                                       32764 (closed)
 *   joinOrCreate {room, ...options}  -> joined {created:true|false} | failed 32765/32764
 *   leave {}                         -> left; the others get playerLeft {actor, master}
 *   props {props [, actor]}          -> the player's custom properties merged (null removes a key);
 *                                       the others in the room get props {actor, props}
 *   nick {nick}                      -> the others get nick {actor, nick}
 *   ev {kind, ...}                   -> the others in the room get event {from, kind, ...}; kind
 *                                       "inst" is kept until a "destroy" names its view ids or its
 *                                       owner leaves, "level" is kept as the room's scene, so a
 *                                       late joiner gets both (marked cached:true) after joined
 *   ping {t}                         -> pong {t}
 * joined = {created, room:{name, maxPlayers, isVisible, isOpen, props}, actor, master,
 * players:[{actor, nick, userId, props}]}; the others get entered {player}. Actor numbers count
 * from 1 in each room; the first player is master, and when the master leaves the next one in join
 * order is. maxPlayers 0 means no limit. A room is gone when its last player leaves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace GunGodz.Server {
    public class PhotonRelay {
        public const short GAME_ID_ALREADY_EXISTS = 32766;
        public const short GAME_FULL = 32765;
        public const short GAME_CLOSED = 32764;
        public const short NO_RANDOM_MATCH_FOUND = 32760;
        public const short GAME_DOES_NOT_EXIST = 32758;

        private readonly ServerSettings m_settings;
        private readonly object m_lock = new object();
        private readonly List<Client> m_clients = new List<Client>();
        private readonly List<Room> m_rooms = new List<Room>();
        private TcpListener m_listener;
        private Task m_acceptLoop;
        private int m_nextRoomNumber;

        public PhotonRelay(ServerSettings settings) {
            m_settings = settings;
        }

        public string Address {
            get { return "127.0.0.1:" + m_settings.PhotonPort; }
        }

        /// <summary>
        /// Starts listening; prints the ready line once it listens.
        /// </summary>
        public bool Start(out string error) {
            error = null;
            try {
                // Only connections from this machine are accepted, and over TCP, while the Photon
                // servers are reached over the network and use UDP by default.
                m_listener = new TcpListener(IPAddress.Loopback, m_settings.PhotonPort);
                m_listener.Start();
            } catch(Exception e) {
                error = e.Message;
                m_listener = null;
                return false;
            }
            m_acceptLoop = Task.Run(AcceptLoop);
            Console.WriteLine("Photon relay listening on " + Address);
            return true;
        }

        public void Stop() {
            if(m_listener == null) {
                return;
            }
            try {
                m_listener.Stop();
            } catch(Exception) {
            }
            m_listener = null;
            lock(m_lock) {
                foreach(var client in m_clients.ToList()) {
                    client.Close();
                }
            }
        }

        private async Task AcceptLoop() {
            var listener = m_listener;
            while(true) {
                TcpClient tcp;
                try {
                    tcp = await listener.AcceptTcpClientAsync();
                } catch(Exception) {
                    // Closed by Stop.
                    return;
                }
                tcp.NoDelay = true;
                var client = new Client(tcp);
                var reader = new Thread(() => Serve(client)) { IsBackground = true, Name = "Photon relay client" };
                reader.Start();
            }
        }

        private void Serve(Client client) {
            try {
                var reader = new StreamReader(client.Tcp.GetStream(), new UTF8Encoding(false));
                string line;
                // A client that stays connected but sends nothing is kept until its TCP link
                // breaks, while the Photon servers drop a peer that stops answering within their
                // timeout.
                while((line = reader.ReadLine()) != null) {
                    JsonObject message;
                    try {
                        message = JsonNode.Parse(line) as JsonObject;
                    } catch(JsonException) {
                        message = null;
                    }
                    if(message == null) {
                        Console.WriteLine("[Photon] dropped a line that is not a JSON object");
                        continue;
                    }
                    lock(m_lock) {
                        Handle(client, message);
                    }
                }
            } catch(Exception) {
                // The client went away.
            }
            lock(m_lock) {
                Disconnected(client);
            }
            client.Close();
        }

        // ********** [ Operations ]

        private void Handle(Client client, JsonObject message) {
            string op = Text(message, "op");
            if(!client.Greeted && op != "hello") {
                return;
            }
            switch(op) {
                case "hello": Hello(client, message); break;
                case "joinRandom": JoinRandom(client); break;
                case "create": Create(client, message, false); break;
                case "join": Join(client, Text(message, "room"), null); break;
                case "joinOrCreate": Join(client, Text(message, "room"), message); break;
                case "leave": Leave(client, true); break;
                case "props": SetProperties(client, message); break;
                case "nick": SetNickName(client, Text(message, "nick")); break;
                case "ev": RoomEvent(client, message); break;
                case "ping": client.Send(new JsonObject { ["ev"] = "pong", ["t"] = message["t"]?.DeepClone() }); break;
                default: Console.WriteLine("[Photon] unknown op " + op); break;
            }
        }

        private void Hello(Client client, JsonObject message) {
            if(client.Greeted) {
                return;
            }
            // The appId that hello carries is never read, so any value connects, unlike the Photon
            // cloud, which refuses a connection with an unknown AppId.
            client.Greeted = true;
            client.NickName = Text(message, "nick") ?? "";
            // Each connection gets a fresh GUID as its user id, because hello carries none. Photon
            // assigns one in the same way only when the client sends no user id of its own.
            client.UserId = Guid.NewGuid().ToString();
            MergeProperties(client.Properties, message["props"] as JsonObject);
            m_clients.Add(client);
            Console.WriteLine("[Photon] {0} connected ({1} online)", client, m_clients.Count);
            client.Send(new JsonObject { ["ev"] = "connected", ["userId"] = client.UserId });
            BroadcastStats();
        }

        private void JoinRandom(Client client) {
            if(client.Room != null) {
                Fail(client, "joinRandom", GAME_CLOSED, "Already in a room.");
                return;
            }
            var room = m_rooms.FirstOrDefault(r => r.IsVisible && r.IsOpen && !r.IsFull);
            if(room == null) {
                Fail(client, "joinRandom", NO_RANDOM_MATCH_FOUND, "No match found");
                return;
            }
            Enter(client, room, false);
        }

        private void Create(Client client, JsonObject message, bool fromJoinOrCreate) {
            string op = fromJoinOrCreate ? "joinOrCreate" : "create";
            if(client.Room != null) {
                Fail(client, op, GAME_CLOSED, "Already in a room.");
                return;
            }
            string name = Text(message, "room");
            if(string.IsNullOrEmpty(name)) {
                // A nameless room is called room-1, room-2 and so on, skipping names already in
                // use, while the Photon servers give such a room a GUID as its name.
                do {
                    name = "room-" + (++m_nextRoomNumber);
                } while(FindRoom(name) != null);
            } else if(FindRoom(name) != null) {
                Fail(client, op, GAME_ID_ALREADY_EXISTS, "A game with the specified id already exist.");
                return;
            }
            var room = new Room(name) {
                MaxPlayers = Int(message, "maxPlayers", 0),
                IsVisible = Bool(message, "isVisible", true),
                IsOpen = Bool(message, "isOpen", true),
            };
            MergeProperties(room.Properties, message["props"] as JsonObject);
            m_rooms.Add(room);
            Console.WriteLine("[Photon] room '{0}' created ({1}, max {2})", name, room.IsVisible ? "visible" : "hidden", room.MaxPlayers);
            Enter(client, room, true);
        }

        /// <summary>
        /// JoinRoom (options null) or JoinOrCreateRoom (options given: a missing room is created).
        /// </summary>
        private void Join(Client client, string name, JsonObject options) {
            string op = options == null ? "join" : "joinOrCreate";
            if(client.Room != null) {
                Fail(client, op, GAME_CLOSED, "Already in a room.");
                return;
            }
            var room = FindRoom(name);
            if(room == null) {
                if(options != null) {
                    Create(client, options, true);
                } else {
                    Fail(client, op, GAME_DOES_NOT_EXIST, "Game does not exist");
                }
                return;
            }
            if(!room.IsOpen) {
                Fail(client, op, GAME_CLOSED, "Game closed");
                return;
            }
            if(room.IsFull) {
                Fail(client, op, GAME_FULL, "Game full");
                return;
            }
            Enter(client, room, false);
        }

        private void Enter(Client client, Room room, bool created) {
            client.Room = room;
            client.ActorNumber = ++room.LastActorNumber;
            room.Players.Add(client);
            if(room.Players.Count == 1) {
                room.MasterActorNumber = client.ActorNumber;
            }
            Console.WriteLine("[Photon] {0} joined '{1}' as actor {2} ({3} in room)", client, room.Name, client.ActorNumber, room.Players.Count);

            var players = new JsonArray();
            foreach(var player in room.Players) {
                players.Add(PlayerJson(player));
            }
            client.Send(new JsonObject {
                ["ev"] = "joined",
                ["created"] = created,
                ["room"] = new JsonObject {
                    ["name"] = room.Name,
                    ["maxPlayers"] = room.MaxPlayers,
                    ["isVisible"] = room.IsVisible,
                    ["isOpen"] = room.IsOpen,
                    ["props"] = room.Properties.DeepClone(),
                },
                ["actor"] = client.ActorNumber,
                ["master"] = room.MasterActorNumber,
                ["players"] = players,
            });

            // What a late joiner needs: the room's scene, then the objects alive in it.
            if(room.Level != null) {
                var level = (JsonObject)room.Level.DeepClone();
                level["cached"] = true;
                client.Send(level);
            }
            foreach(var instantiation in room.Instantiations) {
                var copy = (JsonObject)instantiation.DeepClone();
                copy["cached"] = true;
                client.Send(copy);
            }

            SendToOthers(client, new JsonObject { ["ev"] = "entered", ["player"] = PlayerJson(client) });
        }

        private void Leave(Client client, bool answer) {
            var room = client.Room;
            if(room == null) {
                return;
            }
            room.Players.Remove(client);
            client.Room = null;
            int actor = client.ActorNumber;
            client.ActorNumber = 0;
            if(answer) {
                client.Send(new JsonObject { ["ev"] = "left" });
            }

            if(room.Players.Count == 0) {
                m_rooms.Remove(room);
                Console.WriteLine("[Photon] {0} left '{1}'; the room is gone", client, room.Name);
                return;
            }
            if(room.MasterActorNumber == actor) {
                room.MasterActorNumber = room.Players[0].ActorNumber;
            }
            // The leaver's objects go with it (Photon's CleanupCacheOnLeave).
            room.Instantiations.RemoveAll(e => Int(e, "from", 0) == actor);
            Console.WriteLine("[Photon] {0} left '{1}' ({2} in room, master is actor {3})", client, room.Name, room.Players.Count, room.MasterActorNumber);
            foreach(var other in room.Players) {
                other.Send(new JsonObject { ["ev"] = "playerLeft", ["actor"] = actor, ["master"] = room.MasterActorNumber });
            }
        }

        private void Disconnected(Client client) {
            Leave(client, false);
            if(m_clients.Remove(client)) {
                Console.WriteLine("[Photon] {0} disconnected ({1} online)", client, m_clients.Count);
                BroadcastStats();
            }
        }

        private void SetProperties(Client client, JsonObject message) {
            var properties = message["props"] as JsonObject;
            if(properties == null) {
                return;
            }
            Client target = client;
            int actor = Int(message, "actor", 0);
            if(actor != 0) {
                target = client.Room?.Players.FirstOrDefault(p => p.ActorNumber == actor);
                if(target == null) {
                    return;
                }
            }
            MergeProperties(target.Properties, properties);
            if(target.Room != null) {
                SendToOthers(client, new JsonObject { ["ev"] = "props", ["actor"] = target.ActorNumber, ["props"] = properties.DeepClone() });
            }
        }

        private void SetNickName(Client client, string nickName) {
            client.NickName = nickName ?? "";
            if(client.Room != null) {
                SendToOthers(client, new JsonObject { ["ev"] = "nick", ["actor"] = client.ActorNumber, ["nick"] = client.NickName });
            }
        }

        /// <summary>
        /// Passes a game message (rpc, ser, inst, destroy, level, ...) on to the others in the room.
        /// </summary>
        private void RoomEvent(Client client, JsonObject message) {
            var room = client.Room;
            if(room == null) {
                return;
            }
            var forward = new JsonObject { ["ev"] = "event", ["from"] = client.ActorNumber };
            foreach(var field in message) {
                if(field.Key != "op") {
                    forward[field.Key] = field.Value?.DeepClone();
                }
            }

            // Only inst and level events are cached here, chosen by their kind, while Photon
            // caches whatever event the sender flags for the room cache.
            switch(Text(message, "kind")) {
                case "inst":
                    room.Instantiations.Add((JsonObject)forward.DeepClone());
                    break;
                case "destroy":
                    var ids = new HashSet<int>(Ints(message["ids"]));
                    room.Instantiations.RemoveAll(e => Ints(e["ids"]).Any(ids.Contains));
                    break;
                case "level":
                    room.Level = (JsonObject)forward.DeepClone();
                    Console.WriteLine("[Photon] '{0}' loads level {1}", room.Name, Text(message, "name"));
                    break;
            }
            // Every game event goes to all the other players in the room, whatever fields it
            // carries. The Photon server can also send an event to everyone including the sender,
            // to the master client only, or to named actors.
            SendToOthers(client, forward);
        }

        // ********** [ Helpers ]

        private Room FindRoom(string name) {
            return name == null ? null : m_rooms.FirstOrDefault(r => r.Name == name);
        }

        private static void Fail(Client client, string op, short code, string message) {
            Console.WriteLine("[Photon] {0} {1} failed: {2} {3}", client, op, code, message);
            client.Send(new JsonObject { ["ev"] = "failed", ["op"] = op, ["code"] = code, ["message"] = message });
        }

        private static void SendToOthers(Client client, JsonObject message) {
            if(client.Room == null) {
                return;
            }
            foreach(var other in client.Room.Players) {
                if(other != client) {
                    other.Send(message);
                }
            }
        }

        private void BroadcastStats() {
            var stats = new JsonObject { ["ev"] = "stats", ["players"] = m_clients.Count, ["rooms"] = m_rooms.Count };
            foreach(var client in m_clients) {
                client.Send(stats);
            }
        }

        private static JsonObject PlayerJson(Client client) {
            return new JsonObject {
                ["actor"] = client.ActorNumber,
                ["nick"] = client.NickName,
                ["userId"] = client.UserId,
                ["props"] = client.Properties.DeepClone(),
            };
        }

        /// <summary>
        /// Custom properties: string keys and the clients' tagged values; a null value removes the key.
        /// </summary>
        private static void MergeProperties(JsonObject into, JsonObject properties) {
            if(properties == null) {
                return;
            }
            foreach(var property in properties) {
                if(property.Value == null) {
                    into.Remove(property.Key);
                } else {
                    into[property.Key] = property.Value.DeepClone();
                }
            }
        }

        private static string Text(JsonObject message, string name) {
            var node = message[name] as JsonValue;
            return node != null && node.TryGetValue(out string text) ? text : null;
        }

        private static int Int(JsonObject message, string name, int fallback) {
            var node = message[name] as JsonValue;
            return node != null && node.TryGetValue(out int value) ? value : fallback;
        }

        private static bool Bool(JsonObject message, string name, bool fallback) {
            var node = message[name] as JsonValue;
            return node != null && node.TryGetValue(out bool value) ? value : fallback;
        }

        private static IEnumerable<int> Ints(JsonNode node) {
            var array = node as JsonArray;
            if(array == null) {
                yield break;
            }
            foreach(var item in array) {
                if(item is JsonValue value && value.TryGetValue(out int id)) {
                    yield return id;
                }
            }
        }

        // ********** [ State ]

        private class Room {
            public readonly string Name;
            public int MaxPlayers;
            public bool IsVisible = true;
            public bool IsOpen = true;
            public readonly JsonObject Properties = new JsonObject();
            /// <summary>In join order; the actor numbers only grow.</summary>
            public readonly List<Client> Players = new List<Client>();
            public int LastActorNumber;
            public int MasterActorNumber;
            /// <summary>The last level event of the master, as the others got it.</summary>
            public JsonObject Level;
            /// <summary>The instantiation events of the objects alive in the room, in order.</summary>
            public readonly List<JsonObject> Instantiations = new List<JsonObject>();

            public Room(string name) {
                Name = name;
            }

            public bool IsFull {
                get { return MaxPlayers > 0 && Players.Count >= MaxPlayers; }
            }
        }

        private class Client {
            private static int s_nextId;

            public readonly TcpClient Tcp;
            public readonly int Id = Interlocked.Increment(ref s_nextId);
            public readonly JsonObject Properties = new JsonObject();
            public bool Greeted;
            public string NickName = "";
            public string UserId;
            public Room Room;
            public int ActorNumber;

            private readonly object m_sendLock = new object();
            private readonly StreamWriter m_writer;
            private bool m_closed;

            public Client(TcpClient tcp) {
                Tcp = tcp;
                m_writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { NewLine = "\n" };
            }

            public void Send(JsonObject message) {
                string line = message.ToJsonString();
                lock(m_sendLock) {
                    if(m_closed) {
                        return;
                    }
                    try {
                        m_writer.WriteLine(line);
                        m_writer.Flush();
                    } catch(Exception) {
                        // The reader sees the broken link and removes the client.
                        m_closed = true;
                        try {
                            Tcp.Close();
                        } catch(Exception) {
                        }
                    }
                }
            }

            public void Close() {
                lock(m_sendLock) {
                    m_closed = true;
                    try {
                        Tcp.Close();
                    } catch(Exception) {
                    }
                }
            }

            public override string ToString() {
                return string.Format("client {0} '{1}'", Id, NickName);
            }
        }
    }
}
