/*
 * Stand-in for the PlayLab backend's storage: the accounts, each user's public data (nickname,
 * character, UUID), private data (exp, cards, decks, packs) and match record, kept in one JSON
 * file that is rewritten (through a temporary file) after every change. The public and private
 * data use the field names of the game's UserSaveModel.PublicData/PrivateData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace GunGodz.Server {
    public class PlayLabData {
        public int next_id = 1;
        public List<PlayLabAccount> accounts = new List<PlayLabAccount>();

        public static readonly JsonSerializerOptions JSON_OPTIONS = new JsonSerializerOptions() {
            IncludeFields = true,
            WriteIndented = true
        };

        /// <summary>
        /// The data in the file, or a new empty set when there is no file yet. A file that cannot
        /// be read is an error (it is never overwritten with empty data).
        /// </summary>
        public static PlayLabData Load(string path) {
            if(!File.Exists(path)) {
                return new PlayLabData();
            }
            var data = JsonSerializer.Deserialize<PlayLabData>(File.ReadAllText(path), JSON_OPTIONS);
            if(data == null) {
                throw new InvalidDataException("no data in " + path);
            }
            if(data.accounts == null) {
                data.accounts = new List<PlayLabAccount>();
            }
            foreach(var account in data.accounts) {
                account.Complete();
                if(account.id >= data.next_id) {
                    data.next_id = account.id + 1;
                }
            }
            return data;
        }

        public void Save(string path) {
            string folder = Path.GetDirectoryName(path);
            if(!string.IsNullOrEmpty(folder)) {
                Directory.CreateDirectory(folder);
            }
            string temporary = path + ".tmp";
            File.WriteAllText(temporary, JsonSerializer.Serialize(this, JSON_OPTIONS));
            File.Move(temporary, path, true);
        }
    }

    public class PlayLabAccount {
        public int id;
        public string username;
        public string email;
        public string password_salt;
        public string password_hash;
        public bool banned;
        public string created;
        /// <summary>
        /// The session tokens login handed out, newest last.
        /// </summary>
        public List<string> sessions = new List<string>();
        public PublicData public_data = new PublicData();
        public PrivateData private_data = new PrivateData();
        public MatchRecord record = new MatchRecord();

        /// <summary>
        /// Fills what an older or hand-edited file left out.
        /// </summary>
        public void Complete() {
            if(sessions == null) {
                sessions = new List<string>();
            }
            if(public_data == null) {
                public_data = new PublicData();
            }
            if(private_data == null) {
                private_data = new PrivateData();
            }
            if(record == null) {
                record = new MatchRecord();
            }
            public_data.nickname = public_data.nickname ?? "";
            public_data.character = public_data.character ?? "";
            public_data.UUID = public_data.UUID ?? "";
            if(private_data.cards == null) {
                private_data.cards = new List<CardStack>();
            }
            if(private_data.decks == null) {
                private_data.decks = new List<Deck>();
            }
            if(private_data.packs == null) {
                private_data.packs = new List<int>();
            }
            foreach(var deck in private_data.decks) {
                if(deck.cards == null) {
                    deck.cards = new int[0];
                }
            }
            if(record.matches == null) {
                record.matches = new List<MatchEntry>();
            }
        }
    }

    public class PublicData {
        public string nickname = "";
        public string character = "";
        public string UUID = "";
    }

    public class PrivateData {
        public long exp;
        public List<CardStack> cards = new List<CardStack>();
        public List<Deck> decks = new List<Deck>();
        public List<int> packs = new List<int>();
    }

    public class CardStack {
        public int id;
        public int amount;
    }

    public class Deck {
        public int id;
        public int[] cards = new int[0];
    }

    /// <summary>
    /// Every reported match, and the counters summed over them.
    /// </summary>
    public class MatchRecord {
        public int victories;
        public int defeats;
        public int hits;
        public int misses;
        public int headshots;
        public int cardsUsed;
        public int rounds;
        public List<MatchEntry> matches = new List<MatchEntry>();
    }

    public class MatchEntry {
        public string time;
        public string opponent_UUID;
        public bool victory;
        public int hits;
        public int misses;
        public int headshots;
        public int cardsUsed;
        public int roundsWithUsedCards;
        public int rounds;
        public long exp_gained;
    }
}
