/*
 * Checks password changes against the key server. Each test logs in a freshly registered user
 * through Session and calls ProtectionController.ChangePassword. It then checks the result by
 * logging in again, by reading the local SQLite database, or by reading the errors TestView
 * recorded. Session.Dispose logs off, so a second Session built after the first using block sees
 * only what the server and the local files kept.
 */
using System.IO;
using MySql.Data.MySqlClient;
using Utilities;
using Xunit;

namespace Connector.Tests
{
    public class PasswordTests
    {
        /// <summary>
        /// Differs from Session.Password, so a later login that succeeds with it shows the change
        /// reached the server.
        /// </summary>
        private const string NewPassword = "quite another five word phrase";

        [Fact]
        public void NewPasswordLogsInAndOpensLocalDatabase()
        {
            string email;
            using (var session = Session.LoginNewUser())
            {
                email = session.User.UserName;
                // Putting a row in the local database before the change lets the second session
                // show that the same data still opens under the new password.
                session.Controller.Sqlite.Insert(session.User.CustomerId.ToString(), "part", 3, "/x.onef", "crc", session.Controller.CurrentTime, session.Controller.CurrentTime);
                Assert.True(session.Controller.ChangePassword(Session.Password, NewPassword, NewPassword, false));
            }
            using (var session = new Session())
            {
                Assert.True(session.Login(email, NewPassword));
                // Exactly one row must come back, carrying the path inserted before the change.
                Assert.Equal("/x.onef", Assert.Single(session.Controller.Sqlite.Select(session.User.CustomerId)).Path);
                Assert.Empty(session.View.Errors);
            }
        }

        [Fact]
        public void PasswordChangeAskedByOperator_IsAskedAfterLoginUntilChanged()
        {
            var email = Session.Register();
            // Sets the flag on the server directly as operator, so the next login should call
            // TestView.ChangePassword, which counts in PasswordChangesAsked.
            Session.Operator("UPDATE customer SET changePassword = 1 WHERE login = @login", new MySqlParameter("login", email));
            using (var session = new Session())
            {
                Assert.True(session.Login(email, Session.Password));
                Assert.Empty(session.Controller.Sqlite.Select(session.User.CustomerId));
                Assert.Equal(1, session.View.PasswordChangesAsked);
                Assert.True(session.Controller.ChangePassword(Session.Password, NewPassword, NewPassword, false));
            }
            using (var session = new Session())
            {
                Assert.True(session.Login(email, NewPassword));
                // Each Session has a new TestView starting at zero, so zero here means this login
                // asked for no change once the password was changed.
                Assert.Equal(0, session.View.PasswordChangesAsked);
            }
        }

        [Fact]
        public void WrongOldPasswordOrDifferentNewPasswords_AreRefused()
        {
            using (var session = Session.LoginNewUser())
            {
                Assert.False(session.Controller.ChangePassword("not the old one", NewPassword, NewPassword, false));
                Assert.False(session.Controller.ChangePassword(Session.Password, NewPassword, NewPassword + " too", false));
                // Both refusals are recorded in call order, one message each, and the texts must
                // match the controller's exactly.
                Assert.Equal(new[] { "Old password is wrong", "Passwords doesn't match" }, session.View.Errors);
            }
        }

        [Fact]
        public void FailedChange_LeavesTheOldPasswordOnTheServer()
        {
            using (var session = Session.LoginNewUser())
            {
                // Overwriting the local database file with plain text makes the change fail while
                // the old password is still valid.
                File.WriteAllText(session.Controller.FullLocalDbName, "no longer a database");

                Assert.False(session.Controller.ChangePassword(Session.Password, NewPassword, NewPassword, false));

                Assert.Contains("Error during password change. Password wasn't changed", session.View.Errors);
                var user = new UserData();
                // A direct DBConnect login with the old password, preprocessed as the controller
                // does, fills user only if the server still holds that password. A positive
                // CustomerId shows it did.
                session.DbConnect.Login(session.User.UserName, session.Controller.PreprocessPassword(Session.Password), user, out _);
                Assert.True(user.CustomerId > 0);
            }
        }
    }
}
