/*
 * Runs SubscriptionDB and UserDB against a test database and checks what they report through
 * return values and the static Global fields they set. OnTestServer points every new instance at
 * that server, and the tests depend on its seeded accounts. The password tests change stored data,
 * so each one changes it back at the end so that a rerun starts from the same state.
 */
using System;
using Renmenia.Models;
using Xunit;

namespace Renmenia.Tests
{
    // Against the MariaDB that .ci/run starts and fills with the schema of src/Sql and testdata.sql
    public class DatabaseTests
    {
        /// <summary>
        /// Generic, so the caller gets back the concrete SubscriptionDB or UserDB and can call
        /// Login or ChangePassword on it directly; each environment variable that is not set falls
        /// back to the local default.
        /// </summary>
        private static T OnTestServer<T>(T db) where T : DBConnection
        {
            db.Server = Environment.GetEnvironmentVariable("RENMENIA_DB_SERVER") ?? "127.0.0.1";
            db.UserName = Environment.GetEnvironmentVariable("RENMENIA_DB_USER") ?? "renmenia";
            db.Password = Environment.GetEnvironmentVariable("RENMENIA_DB_PASSWORD") ?? "renmenia";
            return db;
        }

        [Fact]
        public void Login_of_an_active_account_succeeds_and_sets_the_logged_in_user()
        {
            // Clearing the field first means the later assertion can only pass if Login set it.
            Global.LoggedInUser = "";

            Assert.True(OnTestServer(new SubscriptionDB()).Login("active@example.com", "active-pass"));
            Assert.Equal("active@example.com", Global.LoggedInUser);
            // The first IsConnect fails on the wrong database password; the second call must try
            // to open the connection again and fail too, rather than treat the first attempt as
            // open.
            Assert.False(Global.AccountInactive);
        }

        [Fact]
        public void A_connection_that_failed_to_open_is_not_taken_as_open_on_the_next_call()
        {
            DBConnection db = OnTestServer(new SubscriptionDB());
            db.Password = "wrong-db-pass";

            Assert.ThrowsAny<Exception>(() => db.IsConnect());
            Assert.ThrowsAny<Exception>(() => db.IsConnect());
        }

        [Fact]
        public void Login_with_a_wrong_password_fails()
        {
            Assert.False(OnTestServer(new SubscriptionDB()).Login("active@example.com", "wrong-pass"));
            // Another test may already have left AccountInactive true, so this assertion expects
            // Login to clear the flag when the password is wrong.
            Assert.False(Global.AccountInactive);
        }

        [Fact]
        public void Login_of_an_inactive_or_expired_account_fails_as_inactive()
        {
            Assert.False(OnTestServer(new SubscriptionDB()).Login("inactive@example.com", "inactive-pass"));
            Assert.True(Global.AccountInactive);

            Assert.False(OnTestServer(new SubscriptionDB()).Login("expired@example.com", "expired-pass"));
            Assert.True(Global.AccountInactive);
        }

        [Fact]
        public void LoadSubscription_reads_the_plan_its_date_and_whether_it_is_cancelled()
        {
            OnTestServer(new SubscriptionDB()).LoadSubscription("active@example.com");
            Assert.Equal("1 Year Subscription", Global.SubscriptionType);
            Assert.Equal("Thursday, 01 01 2099", Global.SubscriptionStatement);
            Assert.False(Global.IsSubScriptionCancelled);

            // Each call uses a new instance, so no state carries over from the first account.
            OnTestServer(new SubscriptionDB()).LoadSubscription("cancelled@example.com");
            Assert.Equal("2 Year Subscription", Global.SubscriptionType);
            Assert.True(Global.IsSubScriptionCancelled);
        }

        [Fact]
        public void SubscriptionDB_ChangePassword_stores_the_new_password_of_the_logged_in_user()
        {
            // SubscriptionDB.ChangePassword takes no current password and changes the account
            // named by Global.LoggedInUser.
            Global.LoggedInUser = "change@example.com";

            Assert.True(OnTestServer(new SubscriptionDB()).ChangePassword("new-pass"));

            Assert.False(OnTestServer(new SubscriptionDB()).Login("change@example.com", "old-pass"));
            Assert.True(OnTestServer(new SubscriptionDB()).Login("change@example.com", "new-pass"));
            // Sets the seeded password back so the test can run again; its result is not checked.
            OnTestServer(new SubscriptionDB()).ChangePassword("old-pass");
        }

        [Fact]
        public void UserDB_ChangePassword_needs_the_current_password_and_stores_the_new_one()
        {
            Global.LoggedInUser = "change@example.com";
            // UserDB.ChangePassword presents Global.Password as the current password, so it has to
            // match what is stored.
            Global.Password = "old-pass";
            Assert.True(OnTestServer(new UserDB()).ChangePassword("new-radius-pass"));

            // The old password is no longer stored, so a change that presents it fails
            Assert.False(OnTestServer(new UserDB()).ChangePassword("other-pass"));

            // Presenting the new password lets the change back to old-pass succeed, which also
            // restores the seeded data.
            Global.Password = "new-radius-pass";
            Assert.True(OnTestServer(new UserDB()).ChangePassword("old-pass"));
        }
    }
}
