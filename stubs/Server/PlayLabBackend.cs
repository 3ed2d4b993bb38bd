/*
 * Stand-in for the PlayLab backend that the game's PlayLab class (src/PlayLab.cs) talks to:
 * an HTTP server on http://127.0.0.1:PORT/ (also answering as http://localhost:PORT/) keeping
 * accounts and each user's public/private data in the JSON data file (PlayLabData.cs), saved after
 * every change.
 *
 * Every call is a POST of a JSON object to one path. Every body may carry "game_id" (accepted,
 * not checked); the calls marked [session] need "token", the session that /login answered.
 * Every answer is HTTP 200 with a JSON object {"success":true|false,"error":"text"} plus the
 * call's own fields; a path that does not exist answers 404, a method other than POST 405 and a
 * body that is not a JSON object 400, with the same {"success":false,"error":...} body.
 *
 *   /register   {username, email, password}      -> {}            taken email or name refused
 *   /login      {email, password}                -> {token, UUID} banned users refused
 *   /user_data  [session] {}                     -> {public_data:{nickname, character, UUID},
 *                                                    private_data:{exp, cards:[{id, amount}],
 *                                                    decks:[{id, cards:[]}], packs:[]}}
 *   /nickname   [session] {nickname}             -> {}
 *   /character  [session] {character}            -> {}
 *   /deck       [session] {slot, cards:[ids]}    -> {}            deck "slot" set to the cards
 *   /progress   [session] {opponent_UUID, victory, hits, misses, headshots, cardsUsed,
 *                          roundsWithUsedCards, rounds} -> {exp, exp_gained}
 *                          the match is added to the user's record, plus EXP_VICTORY or
 *                          EXP_DEFEAT experience
 *   /open_pack  [session] {pack}                 -> {packs:[]}    the pack id must be owned
 *   /reset      [session] {}                     -> {}            private data back to its start
 *   /ban        {user_id}                        -> {}            that account banned, its
 *                                                                 sessions ended
 *   /version    {}                               -> {version}
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GunGodz.Server {
    public class PlayLabBackend {
        /// <summary>Experience added by /progress for a won match.</summary>
        public const long EXP_VICTORY = 100;
        /// <summary>Experience added by /progress for a lost match.</summary>
        public const long EXP_DEFEAT = 50;
        /// <summary>The packs a new (or reset) user owns.</summary>
        public static readonly int[] START_PACKS = { 0 };
        /// <summary>Deck slots 0 to MAX_DECK_SLOTS - 1 can be set.</summary>
        public const int MAX_DECK_SLOTS = 10;
        /// <summary>Sessions kept per account; older tokens stop working.</summary>
        public const int MAX_SESSIONS = 5;
        private const int MAX_BODY_BYTES = 1 << 20;

        private readonly ServerSettings m_settings;
        private readonly object m_lock = new object();
        private readonly Dictionary<string, PlayLabAccount> m_sessions = new Dictionary<string, PlayLabAccount>();
        private PlayLabData m_data;
        private HttpListener m_listener;
        private Task m_acceptLoop;

        public PlayLabBackend(ServerSettings settings) {
            m_settings = settings;
        }

        public string Address {
            get { return string.Format("http://127.0.0.1:{0}/", m_settings.PlayLabPort); }
        }

        /// <summary>
        /// Loads the data file and starts listening; prints the ready line once it listens.
        /// </summary>
        public bool Start(out string error) {
            error = null;
            try {
                m_data = PlayLabData.Load(m_settings.DataFile);
            } catch(Exception e) {
                error = "cannot read " + m_settings.DataFile + ": " + e.Message;
                return false;
            }
            foreach(var account in m_data.accounts) {
                foreach(var token in account.sessions) {
                    m_sessions[token] = account;
                }
            }

            m_listener = new HttpListener();
            m_listener.Prefixes.Add(Address);
            // The game's default address names the loopback host "localhost"; answer that name too.
            m_listener.Prefixes.Add(string.Format("http://localhost:{0}/", m_settings.PlayLabPort));
            try {
                m_listener.Start();
            } catch(Exception e) {
                error = e.Message;
                return false;
            }

            m_acceptLoop = Task.Run(AcceptLoop);
            Console.WriteLine("PlayLab backend listening on " + Address);
            return true;
        }

        public void Stop() {
            if(m_listener == null) {
                return;
            }
            try {
                m_listener.Close();
            } catch(Exception) {
            }
            m_listener = null;
        }

        private async Task AcceptLoop() {
            var listener = m_listener;
            while(listener.IsListening) {
                HttpListenerContext context;
                try {
                    context = await listener.GetContextAsync();
                } catch(Exception) {
                    // Closed by Stop.
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private async Task Serve(HttpListenerContext context) {
            int status = 200;
            JsonObject answer;
            string path = context.Request.Url.AbsolutePath.Trim('/').ToLowerInvariant();

            try {
                if(context.Request.HttpMethod != "POST") {
                    status = 405;
                    answer = Fail("Only POST is answered");
                } else {
                    string text = await ReadBody(context.Request);
                    JsonElement body;
                    if(text == null || !TryParseObject(text, out body)) {
                        status = 400;
                        answer = Fail("The request body is not a JSON object");
                    } else {
                        lock(m_lock) {
                            answer = Handle(path, new Body(body), ref status);
                        }
                    }
                }
            } catch(Exception e) {
                status = 500;
                answer = Fail("Server error: " + e.Message);
            }

            bool success = answer["success"].GetValue<bool>();
            Console.WriteLine("[PlayLab] /{0} {1}", path, success ? "ok" : "failed: " + answer["error"]);

            try {
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                context.Response.Close();
            } catch(Exception) {
                // The client went away.
            }
        }

        private static async Task<string> ReadBody(HttpListenerRequest request) {
            using(var memory = new MemoryStream()) {
                var buffer = new byte[8192];
                int read;
                while((read = await request.InputStream.ReadAsync(buffer, 0, buffer.Length)) > 0) {
                    memory.Write(buffer, 0, read);
                    if(memory.Length > MAX_BODY_BYTES) {
                        return null;
                    }
                }
                return Encoding.UTF8.GetString(memory.ToArray());
            }
        }

        private static bool TryParseObject(string text, out JsonElement body) {
            body = default(JsonElement);
            try {
                using(var document = JsonDocument.Parse(text)) {
                    if(document.RootElement.ValueKind != JsonValueKind.Object) {
                        return false;
                    }
                    body = document.RootElement.Clone();
                    return true;
                }
            } catch(JsonException) {
                return false;
            }
        }

        // ********** [ Calls ]

        private JsonObject Handle(string path, Body body, ref int status) {
            switch(path) {
                case "register": return Register(body);
                case "login": return Login(body);
                case "ban": return Ban(body);
                case "version": return Version();
                case "user_data":
                case "nickname":
                case "character":
                case "deck":
                case "progress":
                case "open_pack":
                case "reset":
                    break;
                default:
                    status = 404;
                    return Fail("Unknown request /" + path);
            }

            string token = body.GetString("token");
            if(string.IsNullOrEmpty(token)) {
                return Fail("Not logged in");
            }
            PlayLabAccount account;
            if(!m_sessions.TryGetValue(token, out account)) {
                return Fail("Session not valid, log in again");
            }
            if(account.banned) {
                return Fail("User is banned");
            }

            switch(path) {
                case "user_data": return UserData(account);
                case "nickname": return Nickname(account, body);
                case "character": return Character(account, body);
                case "deck": return SetDeck(account, body);
                case "progress": return Progress(account, body);
                case "open_pack": return OpenPack(account, body);
                default: return Reset(account);
            }
        }

        private JsonObject Register(Body body) {
            string username = body.GetString("username").Trim();
            string email = body.GetString("email").Trim();
            string password = body.GetString("password");

            if(username.Length == 0 || email.Length == 0 || password.Length == 0) {
                return Fail("Username, email and password are required");
            }
            foreach(var other in m_data.accounts) {
                if(string.Equals(other.email, email, StringComparison.OrdinalIgnoreCase)) {
                    return Fail("Email already registered");
                }
                if(string.Equals(other.username, username, StringComparison.OrdinalIgnoreCase)) {
                    return Fail("Username already taken");
                }
            }

            var account = new PlayLabAccount() {
                id = m_data.next_id++,
                username = username,
                email = email,
                password_salt = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16)),
                created = DateTime.UtcNow.ToString("o")
            };
            account.password_hash = HashPassword(account.password_salt, password);
            account.public_data.UUID = Guid.NewGuid().ToString();
            account.private_data = StartPrivateData();
            account.Complete();
            m_data.accounts.Add(account);
            Save();

            var answer = Ok();
            answer["id"] = account.id;
            return answer;
        }

        private JsonObject Login(Body body) {
            string email = body.GetString("email").Trim();
            string password = body.GetString("password");

            PlayLabAccount account = null;
            foreach(var other in m_data.accounts) {
                if(string.Equals(other.email, email, StringComparison.OrdinalIgnoreCase)) {
                    account = other;
                    break;
                }
            }
            if(account == null || !PasswordMatches(account, password)) {
                return Fail("Wrong email or password");
            }
            if(account.banned) {
                return Fail("User is banned");
            }

            string token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
            account.sessions.Add(token);
            m_sessions[token] = account;
            while(account.sessions.Count > MAX_SESSIONS) {
                m_sessions.Remove(account.sessions[0]);
                account.sessions.RemoveAt(0);
            }
            Save();

            var answer = Ok();
            answer["token"] = token;
            answer["UUID"] = account.public_data.UUID;
            return answer;
        }

        private JsonObject UserData(PlayLabAccount account) {
            var answer = Ok();
            answer["public_data"] = JsonSerializer.SerializeToNode(account.public_data, PlayLabData.JSON_OPTIONS);
            answer["private_data"] = JsonSerializer.SerializeToNode(account.private_data, PlayLabData.JSON_OPTIONS);
            return answer;
        }

        private JsonObject Nickname(PlayLabAccount account, Body body) {
            string nickname = body.GetString("nickname").Trim();
            if(nickname.Length == 0) {
                return Fail("Nickname is empty");
            }
            account.public_data.nickname = nickname;
            Save();
            return Ok();
        }

        private JsonObject Character(PlayLabAccount account, Body body) {
            string character = body.GetString("character").Trim();
            if(character.Length == 0) {
                return Fail("Character is empty");
            }
            account.public_data.character = character;
            Save();
            return Ok();
        }

        private JsonObject SetDeck(PlayLabAccount account, Body body) {
            int slot;
            int[] cards;
            if(!body.TryGetInt("slot", out slot) || slot < 0 || slot >= MAX_DECK_SLOTS) {
                return Fail(string.Format("Deck slot must be a number from 0 to {0}", MAX_DECK_SLOTS - 1));
            }
            if(!body.TryGetIntArray("cards", out cards)) {
                return Fail("Deck cards must be a list of card ids");
            }

            var decks = account.private_data.decks;
            var deck = decks.Find(d => d.id == slot);
            if(deck == null) {
                deck = new Deck() { id = slot };
                decks.Add(deck);
                decks.Sort((a, b) => a.id.CompareTo(b.id));
            }
            deck.cards = cards;
            Save();
            return Ok();
        }

        private JsonObject Progress(PlayLabAccount account, Body body) {
            var match = new MatchEntry() {
                time = DateTime.UtcNow.ToString("o"),
                opponent_UUID = body.GetString("opponent_UUID"),
                victory = body.GetBool("victory"),
                hits = body.GetIntOrZero("hits"),
                misses = body.GetIntOrZero("misses"),
                headshots = body.GetIntOrZero("headshots"),
                cardsUsed = body.GetIntOrZero("cardsUsed"),
                roundsWithUsedCards = body.GetIntOrZero("roundsWithUsedCards"),
                rounds = body.GetIntOrZero("rounds")
            };
            match.exp_gained = match.victory ? EXP_VICTORY : EXP_DEFEAT;

            var record = account.record;
            record.matches.Add(match);
            if(match.victory) {
                record.victories++;
            } else {
                record.defeats++;
            }
            record.hits += match.hits;
            record.misses += match.misses;
            record.headshots += match.headshots;
            record.cardsUsed += match.cardsUsed;
            record.rounds += match.rounds;
            account.private_data.exp += match.exp_gained;
            Save();

            var answer = Ok();
            answer["exp"] = account.private_data.exp;
            answer["exp_gained"] = match.exp_gained;
            return answer;
        }

        private JsonObject OpenPack(PlayLabAccount account, Body body) {
            int pack;
            if(!body.TryGetInt("pack", out pack)) {
                return Fail("Pack id must be a number");
            }
            if(!account.private_data.packs.Remove(pack)) {
                return Fail(string.Format("Pack {0} is not owned", pack));
            }
            Save();

            var answer = Ok();
            answer["packs"] = JsonSerializer.SerializeToNode(account.private_data.packs, PlayLabData.JSON_OPTIONS);
            return answer;
        }

        private JsonObject Reset(PlayLabAccount account) {
            account.private_data = StartPrivateData();
            Save();
            return Ok();
        }

        private JsonObject Ban(Body body) {
            int id;
            if(!body.TryGetInt("user_id", out id)) {
                return Fail("User id must be a number");
            }
            var account = m_data.accounts.Find(a => a.id == id);
            if(account == null) {
                return Fail(string.Format("No user with id {0}", id));
            }
            account.banned = true;
            foreach(var token in account.sessions) {
                m_sessions.Remove(token);
            }
            account.sessions.Clear();
            Save();
            return Ok();
        }

        private JsonObject Version() {
            var answer = Ok();
            answer["version"] = m_settings.PlayLabVersion;
            return answer;
        }

        // ********** [ Helpers ]

        private static PrivateData StartPrivateData() {
            var data = new PrivateData();
            data.packs.AddRange(START_PACKS);
            return data;
        }

        private void Save() {
            m_data.Save(m_settings.DataFile);
        }

        private static string HashPassword(string salt, string password) {
            byte[] bytes = Encoding.UTF8.GetBytes(salt + ":" + password);
            return Convert.ToHexStringLower(SHA256.HashData(bytes));
        }

        private static bool PasswordMatches(PlayLabAccount account, string password) {
            byte[] expected = Encoding.ASCII.GetBytes(account.password_hash ?? "");
            byte[] actual = Encoding.ASCII.GetBytes(HashPassword(account.password_salt ?? "", password));
            return CryptographicOperations.FixedTimeEquals(expected, actual);
        }

        private static JsonObject Ok() {
            return new JsonObject() { ["success"] = true, ["error"] = "" };
        }

        private static JsonObject Fail(string error) {
            return new JsonObject() { ["success"] = false, ["error"] = error };
        }

        /// <summary>
        /// Reads fields of a request body; a missing field reads as empty, false or zero.
        /// </summary>
        private class Body {
            private readonly JsonElement m_element;

            public Body(JsonElement element) {
                m_element = element;
            }

            public string GetString(string name) {
                JsonElement value;
                if(m_element.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.String) {
                    return value.GetString();
                }
                return "";
            }

            public bool GetBool(string name) {
                JsonElement value;
                return m_element.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.True;
            }

            public bool TryGetInt(string name, out int number) {
                number = 0;
                JsonElement value;
                return m_element.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.Number
                    && value.TryGetInt32(out number);
            }

            public int GetIntOrZero(string name) {
                int number;
                return TryGetInt(name, out number) ? number : 0;
            }

            public bool TryGetIntArray(string name, out int[] numbers) {
                numbers = null;
                JsonElement value;
                if(!m_element.TryGetProperty(name, out value) || value.ValueKind != JsonValueKind.Array) {
                    return false;
                }
                var list = new List<int>();
                foreach(var item in value.EnumerateArray()) {
                    int number;
                    if(item.ValueKind != JsonValueKind.Number || !item.TryGetInt32(out number)) {
                        return false;
                    }
                    list.Add(number);
                }
                numbers = list.ToArray();
                return true;
            }
        }
    }
}
