/*
 * Tests of server messages and of the log. A message addressed to a user is shown after login and,
 * once marked read, is no longer returned as new. A log line written in one session appears in the
 * visual log at the next login. A log message whose write failed while the database password was
 * wrong still reaches the database after the password is restored.
 */
using System;
using System.Linq;
using System.Threading;
using MySql.Data.MySqlClient;
using Xunit;

namespace Connector.Tests
{
    public class MessageAndLogTests
    {
        [Fact]
        public void MessageIsShownAfterLoginAndMarkedRead()
        {
            var email = Session.Register();
            var text = "Maintenance " + Guid.NewGuid();
            // The message is inserted directly and then linked to the new user by login in
            // message_to_user, so the next login should fetch it.
            Session.Operator("INSERT INTO message (message) VALUES (@text)", new MySqlParameter("text", text));
            Session.Operator("INSERT INTO message_to_user (messageId, userId) SELECT m.id, c.Customer_ID FROM message m, customer c WHERE m.message = @text AND c.login = @login",
                new MySqlParameter("text", text), new MySqlParameter("login", email));
            using (var session = new Session())
            {
                Assert.True(session.Login(email, Session.Password));
                // The message appears after login without blocking it, so the test waits up to 30
                // seconds on the view's signal.
                Assert.True(session.View.MessageShown.WaitOne(TimeSpan.FromSeconds(30)));
                var message = Assert.Single(session.View.Messages);
                Assert.Equal(text, message.Message);

                session.Controller.MarkMessageRead(message);

                // After MarkMessageRead, the server has no new messages left for this user.
                Assert.Empty(session.DbConnect.GetNewMessages(session.User.CustomerId, session.User.Password));
            }
        }

        [Fact]
        public void LogOfOneLoginIsShownAtTheNext()
        {
            string email;
            var text = "Remember " + Guid.NewGuid();
            using (var session = Session.LoginNewUser())
            {
                email = session.User.UserName;
                session.View.AddLogMessage(text);
            }
            using (var session = new Session())
            {
                Assert.True(session.Login(email, Session.Password));
                // The earlier session's text must come back as a log line that also contains " -
                // ".
                Assert.Contains(session.View.VisualLog, line => line.Contains(" - ") && line.Contains(text));
            }
        }

        [Fact]
        public void LogIsWrittenAfterAFailedWrite()
        {
            using (var session = Session.LoginNewUser())
            {
                var sqlite = session.Controller.Sqlite;
                var password = sqlite.Password;
                var text = "Kept " + Guid.NewGuid();
                // A wrong password makes the log write fail. The password is restored after the
                // sleep, and the loop then polls up to 20 times, 500 ms apart, for the message to
                // reach the database.
                sqlite.Password = "wrong";
                session.View.AddLogMessage(text);
                Thread.Sleep(5000);
                sqlite.Password = password;
                for (var i = 0; i < 20 && !sqlite.ExtractLogMessages().Any(m => m.Text.Contains(text)); i++)
                    Thread.Sleep(500);
                Assert.Contains(sqlite.ExtractLogMessages(), m => m.Text.Contains(text));
            }
        }
    }
}
