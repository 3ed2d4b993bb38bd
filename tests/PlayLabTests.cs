/*
 * Runs PlayLab's account calls against StandInServer: registration, login, save loading, nickname
 * changes, match progress and the error text for each failure. Each test starts the server on a
 * fresh world, and Dispose clears the login fields and the UserSaveModel singleton by hand. Every
 * async call goes through Done, which pumps the server until the task completes or fails the test.
 */
using System;
using System.Threading.Tasks;
using GunGodz.SaveLoad;
using GunGodz.Users;
using Xunit;

namespace GunGodz.Tests
{
    /// <summary>PlayLab against the stand-in server. PlayLab is process-wide, so each test logs out after.</summary>
    public class PlayLabTests : IDisposable
    {
        private static PlayLab Lab => PlayLab.Instance;

        public PlayLabTests()
        {
            TestWorld.Fresh();
            StandInServer.Start();
        }

        public void Dispose()
        {
            Lab.Set("m_isLoggedIn", false).Set("m_token", null);
            UserSaveModel.Instance = null;
        }

        /// <summary>
        /// Result is read only after Done has asserted completion, so a timeout fails the assertion
        /// instead of blocking on Result.
        /// </summary>
        private static T Done<T>(Task<T> task) { Done((Task)task); return task.Result; }

        /// <summary>
        /// A false result from RunUntil fails the test with the given message.
        /// </summary>
        private static void Done(Task task) => Assert.True(StandInServer.RunUntil(() => task.IsCompleted), "no answer in time");

        /// <summary>Registers a new account and logs in with it.</summary>
        private static string NewAccount(string password = "pw1")
        {
            // New GUIDs keep the email and user name unique, so accounts left by other tests or
            // runs never trigger "Email already registered".
            string email = $"{Guid.NewGuid():N}@example.com";
            // Passing ErrorMessage as the assertion message shows the server's reason when the
            // call fails.
            Assert.True(Done(Lab.TryRegister("u" + Guid.NewGuid().ToString("N"), email, password)), Lab.ErrorMessage);
            Assert.True(Done(Lab.TryLogin(email, password)), Lab.ErrorMessage);
            return email;
        }

        [Fact]
        public void LoggedInUserLoadsRenamesAndGainsExperienceOnTheServer()
        {
            NewAccount();
            Assert.True(Lab.IsLoggedIn);

            // A new account loads with 0 exp, pack list [0] and a UUID that becomes
            // User.Instance.UniqueId.
            Done(SaveService.Instance.Load());
            var model = UserSaveModel.Instance;
            Assert.Equal(0, model.private_data.exp);
            Assert.Equal(new[] { 0 }, model.private_data.packs);
            Assert.NotEmpty(model.public_data.UUID);
            Assert.Equal(model.public_data.UUID, User.Instance.UniqueId);
            Assert.False(User.Instance.IsGuest);

            Done(Lab.TryChangeNick("Ace"));
            // Worked numbers: a win with 3 hits over 3 rounds gives 100 exp, and a loss over 2
            // rounds adds 50 more, for 150.
            Done(Lab.TryProgress(new MatchPerformanceData { victory = true, hits = 3, rounds = 3 }));
            Assert.Equal(100, model.private_data.exp);
            Done(Lab.TryProgress(new MatchPerformanceData { victory = false, rounds = 2 }));
            Assert.Equal(150, model.private_data.exp);

            // Dropping the local model and loading again shows that the nickname and exp were
            // stored on the server and the UUID stays the same.
            UserSaveModel.Instance = null;
            Done(SaveService.Instance.Load());
            Assert.Equal("Ace", User.Instance.Nickname);
            Assert.Equal(150, UserSaveModel.Instance.private_data.exp);
            Assert.Equal(model.public_data.UUID, UserSaveModel.Instance.public_data.UUID);
        }

        [Fact]
        public void TakenEmailAndWrongPasswordFailWithTheServersMessage()
        {
            string email = NewAccount("right");
            // Clearing the session fields logs out without a server call, so the next requests run
            // with no token.
            Lab.Set("m_isLoggedIn", false).Set("m_token", null);

            // The upper-cased email still counts as taken, so the server compares emails without
            // regard to case.
            Assert.False(Done(Lab.TryRegister("someone" + Guid.NewGuid().ToString("N"), email.ToUpperInvariant(), "x")));
            Assert.Equal("Email already registered", Lab.ErrorMessage);

            Assert.False(Done(Lab.TryLogin(email, "wrong")));
            Assert.Equal("Wrong email or password", Lab.ErrorMessage);
            Assert.False(Lab.IsLoggedIn);

            Done(Lab.TryGetUserData());
            Assert.Equal("Not logged in", Lab.ErrorMessage);

            Assert.True(Done(Lab.TryLogin(email, "right")));
            // A successful login resets ErrorMessage to an empty string.
            Assert.Equal("", Lab.ErrorMessage);
        }

        [Fact]
        public void WithoutTheServerCallsFailAndKeepTheSessionAndData()
        {
            string email = NewAccount();
            Done(Lab.TryChangeNick("Kept"));
            Done(Lab.TryGetUserData());
            var model = UserSaveModel.Instance;

            // With the server down, calls fail with a "Could not reach the server" prefix, while
            // the loaded model, the nickname and the login flag stay as they were. The finally
            // block restarts the server even when an assertion fails.
            StandInServer.Stop();
            try
            {
                Done(Lab.TryGetUserData());
                Assert.StartsWith("Could not reach the server", Lab.ErrorMessage);
                Assert.Same(model, UserSaveModel.Instance);
                Assert.Equal("Kept", User.Instance.Nickname);

                Assert.False(Done(Lab.TryLogin(email, "pw1")));
                Assert.StartsWith("Could not reach the server", Lab.ErrorMessage);
                Assert.True(Lab.IsLoggedIn);
                Assert.False(Done(Lab.TryRegister("late", "late@example.com", "pw")));
            }
            finally
            {
                StandInServer.Start();
            }

            // The session from before the outage still works once the server is back.
            Done(Lab.TryGetUserData());
            Assert.Equal("", Lab.ErrorMessage);
        }
    }
}
