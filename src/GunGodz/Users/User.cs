/*
 * A process-wide user profile, created lazily on first access to Instance. Nickname and character
 * read and write the public part of the saved user model; when the player is logged in through
 * PlayLab, changes are also sent as requests to that service. Level and experience figures are
 * snapshots that change only when RefreshProgress is called.
 */
using CodeStage.AntiCheat.ObscuredTypes;

namespace GunGodz.Users {
    public class User {

        protected const string SAVE_ID = "User";

        protected static User m_instance = null;

        public UserSaveModel saveModel = null;

        public static User Instance {
            get {
                if(m_instance == null) {
                    m_instance = new User();
                    m_instance.Init();
                }
                return m_instance;
            }
        }

        public string Nickname {
            get {
                return UserSaveModel.Instance.public_data.nickname;
            }
            set {
                // The PlayLab request is made first, and the local save is then updated whatever
                // that request does.
                if(IsLoggedIn) {
                    PlayLab.Instance.TryChangeNick(value);
                }
                UserSaveModel.Instance.public_data.nickname = value;
            }
        }

        public string UniqueId {
            get {
                // All guests share the same fixed id instead of a saved UUID.
                if (IsGuest) {
                    return "guest";
                }
                return UserSaveModel.Instance.public_data.UUID;
            }
        }

        /// <summary>
        /// These stay zero until RefreshProgress runs; their setters are private, so only that
        /// method updates them.
        /// </summary>
        public int Level { get; private set; }
        public float NextLevelProgress { get; private set; }
        public long Exp { get; private set; }
        public long NextLevelExp { get; private set; }

        public string CharacterID {
            get {
                var character = UserSaveModel.Instance.public_data.character;

                // Reading the character when none is saved fills in a default and stores it. This
                // getter therefore has side effects, including a PlayLab request when logged in.
                if(string.IsNullOrEmpty(character)) {
                    character = "DOBBERMAN";

                    if(IsLoggedIn) {
                        PlayLab.Instance.TryChangeCharacter(character);
                    }
                    UserSaveModel.Instance.public_data.character = character;
                }

                return character;
            }
            set {
                if(IsLoggedIn) {
                    PlayLab.Instance.TryChangeCharacter(value);
                }
                UserSaveModel.Instance.public_data.character = value;
            }
        }

        /// <summary>
        /// Created in the constructor and never reassigned.
        /// </summary>
        public readonly CardInventory cards;

        /// <summary>
        /// Match totals and the record against each logged-in rival, for this run of the game.
        /// </summary>
        public readonly UserStatsService stats;

        public bool IsLoggedIn => PlayLab.Instance.IsLoggedIn;
        public bool IsGuest => !PlayLab.Instance.IsLoggedIn;
        
        public User() {
            this.cards = new CardInventory();
            this.stats = new UserStatsService();
        }

        public void Init() {}

        public void AddMatchResult(bool victory) {
            stats.totalMatchs++;
            if(victory) {
                stats.lifetimeVictories++;
            } else {
                stats.lifetimeLoses++;
            }
        }

        public void RefreshProgress() {
            // Experience is read from the private save data, so it is not affected by the public
            // nickname and character fields.
            long exp = UserSaveModel.Instance.private_data.exp;
            // One CalculateLevel call returns level, progress, current exp and next-level exp
            // together, which are then copied out.
            CurrentLevel currentLevel = LevelSettings.Instance.CalculateLevel(exp);

            this.Level = currentLevel.level;
            this.NextLevelProgress = currentLevel.nextLevelProgress;
            this.Exp = currentLevel.currentExp;
            this.NextLevelExp = currentLevel.nextLevelExp;
        }
    }
}
