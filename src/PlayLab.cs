/*
 * The game's client for its PlayLab backend: accounts, the player's public/private save data and
 * match progress. Every call is an HTTP POST of a JSON body to one path under the base address
 * that the environment variable PLAYLAB_URL gives (http://localhost:7350/ when it is unset). Each
 * body carries game_id and, once logged in, the session token that /login answered.
 *
 * Every answer is a JSON object {"success":true|false,"error":"..."} plus the call's own fields.
 * A failed call (an answer with success false, a server that cannot be reached, an HTTP error
 * or an answer that is not JSON) keeps its message in ErrorMessage; no exception leaves a Try
 * method. Calls that need a session fail at once with "Not logged in" when there is none.
 *
 * JSON goes through JsonUtility, so the request and answer classes below follow Unity's
 * serializer rules (public fields of [Serializable] classes). Awaits keep the caller's
 * SynchronizationContext, so results are applied on the main thread.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GunGodz.Users;
using UnityEngine;

public class PlayLab : Singleton<PlayLab> {

    public const string URL_VARIABLE = "PLAYLAB_URL";
    public const string DEFAULT_URL = "http://localhost:7350/";
    private const string NOT_LOGGED_IN = "Not logged in";
    private const double TIMEOUT_SECONDS = 15;

    // ********** [ Requests and answers ]

    [Serializable] public class Request {
        public string game_id;
        public string token;
    }

    [Serializable] public class RegisterRequest : Request {
        public string username;
        public string email;
        public string password;
    }

    [Serializable] public class LoginRequest : Request {
        public string email;
        public string password;
    }

    [Serializable] public class NicknameRequest : Request {
        public string nickname;
    }

    [Serializable] public class CharacterRequest : Request {
        public string character;
    }

    [Serializable] public class DeckRequest : Request {
        public int slot;
        public int[] cards;
    }

    [Serializable] public class ProgressRequest : Request {
        public string opponent_UUID;
        public bool victory;
        public int hits;
        public int misses;
        public int headshots;
        public int cardsUsed;
        public int roundsWithUsedCards;
        public int rounds;
    }

    [Serializable] public class OpenPackRequest : Request {
        public int pack;
    }

    [Serializable] public class BanRequest : Request {
        public int user_id;
    }

    [Serializable] public class Answer {
        public bool success;
        public string error;
    }

    [Serializable] public class LoginAnswer : Answer {
        public string token;
        public string UUID;
    }

    [Serializable] public class UserDataAnswer : Answer {
        public UserSaveModel.PublicData public_data;
        public UserSaveModel.PrivateData private_data;
    }

    [Serializable] public class ProgressAnswer : Answer {
        public long exp;
        public long exp_gained;
    }

    [Serializable] public class VersionAnswer : Answer {
        public string version;
    }

    // ********** [ Fields ]

    /// <summary>
    /// Sent with every request; LoginManager sets it from GameSettings.PlayLabId.
    /// </summary>
    public string game_id = "";

    private HttpClient m_client;
    private string m_token;
    private bool m_isLoggedIn;
    private string m_errorMessage = "";

    // ********** [ Properties ]

    public bool IsLoggedIn {
        get { return m_isLoggedIn; }
    }

    /// <summary>
    /// The message of the last call that failed (the server's own text when it answered).
    /// </summary>
    public string ErrorMessage {
        get { return m_errorMessage; }
    }

    // ********** [ Methods ]

    protected override void Init() {
        string url = Environment.GetEnvironmentVariable(URL_VARIABLE);
        if(string.IsNullOrWhiteSpace(url)) {
            url = DEFAULT_URL;
        }
        if(!url.EndsWith("/")) {
            url += "/";
        }

        m_client = new HttpClient();
        m_client.BaseAddress = new Uri(url);
        m_client.Timeout = TimeSpan.FromSeconds(TIMEOUT_SECONDS);
    }

    public async Task<bool> TryRegister(string username, string email, string password) {
        var request = new RegisterRequest() { username = username, email = email, password = password };
        var answer = await Post<Answer>("register", request);
        return answer != null;
    }

    /// <summary>
    /// On success the session replaces any earlier one; a failed login leaves the earlier state.
    /// </summary>
    public async Task<bool> TryLogin(string email, string password) {
        var request = new LoginRequest() { email = email, password = password };
        var answer = await Post<LoginAnswer>("login", request);
        if(answer == null) {
            return false;
        }
        m_token = answer.token;
        m_isLoggedIn = true;
        return true;
    }

    /// <summary>
    /// Replaces UserSaveModel.Instance with the server's data of the logged-in user. When the call
    /// fails, it returns false and the model is left as it is (an empty one is made if there was none).
    /// </summary>
    public async Task<bool> TryGetUserData() {
        UserDataAnswer answer = null;
        if(RequireSession()) {
            answer = await Post<UserDataAnswer>("user_data", new Request());
        }

        if(answer != null) {
            var model = new UserSaveModel();
            model.public_data = answer.public_data;
            model.private_data = answer.private_data;
            UserSaveModel.Instance = Complete(model);
        } else if(UserSaveModel.Instance == null) {
            UserSaveModel.Instance = Complete(new UserSaveModel());
        }
        return answer != null;
    }

    public async Task TryChangeNick(string nickname) {
        if(RequireSession()) {
            await Post<Answer>("nickname", new NicknameRequest() { nickname = nickname });
        }
    }

    public async Task TryChangeCharacter(string character) {
        if(RequireSession()) {
            await Post<Answer>("character", new CharacterRequest() { character = character });
        }
    }

    public async Task TrySaveDeck(int slot, int[] cardIds) {
        if(RequireSession()) {
            var request = new DeckRequest() { slot = slot, cards = cardIds ?? new int[0] };
            await Post<Answer>("deck", request);
        }
    }

    /// <summary>
    /// Reports a finished match. The server adds experience; the new total is copied into the
    /// local model so that the level shown follows without a new TryGetUserData.
    /// </summary>
    public async Task TryProgress(MatchPerformanceData data) {
        if(!RequireSession()) {
            return;
        }

        var request = new ProgressRequest() {
            opponent_UUID = data.opponent_UUID,
            victory = data.victory,
            hits = data.hits,
            misses = data.misses,
            headshots = data.headshots,
            cardsUsed = data.cardsUsed,
            roundsWithUsedCards = data.roundsWithUsedCards,
            rounds = data.rounds
        };
        var answer = await Post<ProgressAnswer>("progress", request);

        if(answer != null && UserSaveModel.Instance != null && UserSaveModel.Instance.private_data != null) {
            UserSaveModel.Instance.private_data.exp = answer.exp;
        }
    }

    public async Task TryOpenPack(int packId) {
        if(RequireSession()) {
            await Post<Answer>("open_pack", new OpenPackRequest() { pack = packId });
        }
    }

    public async Task TryResetUser() {
        if(RequireSession()) {
            await Post<Answer>("reset", new Request());
        }
    }

    /// <summary>
    /// Marks the account with that numeric id banned. True when the server did so.
    /// </summary>
    public async Task<bool> TryBan(int userId) {
        var answer = await Post<Answer>("ban", new BanRequest() { user_id = userId });
        return answer != null;
    }

    /// <summary>
    /// The server's version string, or null when the call failed (see ErrorMessage).
    /// </summary>
    public async Task<string> TryGetVersion() {
        var answer = await Post<VersionAnswer>("version", new Request());
        return answer != null ? answer.version : null;
    }

    private bool RequireSession() {
        if(!m_isLoggedIn) {
            m_errorMessage = NOT_LOGGED_IN;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Sends the request and reads the answer. Returns the answer when it says success, or null
    /// after setting ErrorMessage.
    /// </summary>
    private async Task<T> Post<T>(string path, Request request) where T : Answer {
        request.game_id = game_id ?? "";
        request.token = m_token ?? "";

        string text;
        try {
            var content = new StringContent(JsonUtility.ToJson(request), Encoding.UTF8, "application/json");
            using(var response = await m_client.PostAsync(path, content)) {
                text = await response.Content.ReadAsStringAsync();
            }
        } catch(TaskCanceledException) {
            m_errorMessage = "The server did not answer in time";
            return null;
        } catch(Exception e) {
            m_errorMessage = "Could not reach the server: " + e.Message;
            return null;
        }

        T answer;
        try {
            answer = JsonUtility.FromJson<T>(text);
        } catch(Exception) {
            answer = null;
        }
        if(answer == null) {
            m_errorMessage = "The server's answer could not be read";
            return null;
        }
        if(!answer.success) {
            m_errorMessage = string.IsNullOrEmpty(answer.error) ? "Request failed" : answer.error;
            return null;
        }

        m_errorMessage = "";
        return answer;
    }

    private static UserSaveModel Complete(UserSaveModel model) {
        if(model.public_data == null) {
            model.public_data = new UserSaveModel.PublicData();
        }
        if(model.private_data == null) {
            model.private_data = new UserSaveModel.PrivateData();
        }
        var privateData = model.private_data;
        if(privateData.cards == null) {
            privateData.cards = new UserSaveModel.PrivateData.Card[0];
        }
        if(privateData.decks == null) {
            privateData.decks = new UserSaveModel.PrivateData.Deck[0];
        }
        if(privateData.packs == null) {
            privateData.packs = new int[0];
        }
        return model;
    }
}
