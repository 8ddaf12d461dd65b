/*
 * Integration tests of registration and login, run through Session. A registered user can log in,
 * and a second account with the same email is refused. A login creates the local database and sets
 * the FTP limits. A wrong password is refused and shows the stored hint. A later login opens the
 * same local database again.
 */
using System.IO;
using MySql.Data.MySqlClient;
using Xunit;

namespace Connector.Tests
{
    public class AccountTests
    {
        [Fact]
        public void RegisteredUserLogsIn_SameEmailIsRefused()
        {
            var email = Session.Register();
            using (var session = new Session())
            {
                Assert.True(session.Login(email, Session.Password));
                Assert.True(session.DbConnect.IsEmailExist(email));
                // The duplicate email is expected to make CreateUser throw a MySqlException, not
                // return a failure value.
                Assert.ThrowsAny<MySqlException>(() => session.DbConnect.CreateUser("other" + email, "x", email, "Other"));
            }
        }

        [Fact]
        public void Login_OpensLocalDatabaseAndFtpWithLimits()
        {
            using (var session = Session.LoginNewUser())
            {
                Assert.True(File.Exists(session.Controller.FullLocalDbName));
                Assert.Empty(session.Controller.Sqlite.Select(session.User.CustomerId));
                // The limits expected after login are 20 transfers in total and 10 each for upload
                // and download.
                Assert.Equal(20, session.Controller.FtpConnection.MaxTotal);
                Assert.Equal(10, session.Controller.FtpConnection.MaxUpload);
                Assert.Equal(10, session.Controller.FtpConnection.MaxDownload);
                Assert.Empty(session.View.Errors);
            }
        }

        [Fact]
        public void WrongPassword_IsRefusedWithHint()
        {
            var email = Session.Register();
            // The hint is written straight into the customer table, so the test checks that the
            // controller reads it back after the failed login.
            Session.Operator("UPDATE customer SET hint = @hint WHERE login = @login",
                new MySqlParameter("hint", "the usual one"), new MySqlParameter("login", email));
            using (var session = new Session())
            {
                Assert.False(session.Login(email, "not my password at all"));
                Assert.False(session.Controller.IsLoggedIn);
                Assert.Equal("the usual one", session.Controller.PasswordHint);
                Assert.Contains("User name and/or password is invalid.", session.View.Errors);
            }
        }

        [Fact]
        public void NextLogin_OpensTheSameLocalDatabase()
        {
            string email;
            using (var session = Session.LoginNewUser())
            {
                email = session.User.UserName;
                // This row is written in the first session only so that the second session can
                // look for it.
                session.Controller.Sqlite.Insert(session.User.CustomerId.ToString(), "part", 5, "/x.onef", "crc", session.Controller.CurrentTime, session.Controller.CurrentTime);
            }
            using (var session = new Session())
            {
                Assert.True(session.Login(email, Session.Password));
                // The one row from the first session is read back, which shows that the next login
                // opened the same local database.
                Assert.Equal("/x.onef", Assert.Single(session.Controller.Sqlite.Select(session.User.CustomerId)).Path);
                Assert.Empty(session.View.Errors);
            }
        }
    }
}
