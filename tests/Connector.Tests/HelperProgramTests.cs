using System.Linq;
using ConnectCsharpToMysql;
using Xunit;

namespace Connector.Tests
{
    public class HelperProgramTests
    {
        [Fact]
        public void RndGenerator_PrintsRandomLettersAndDigits()
        {
            using (new Session())
            {
                var first = SQLiteConnect.ExecuteApplication("RndGenerator.exe", "30");
                Assert.Equal(30, first.Length);
                Assert.True(first.All(char.IsLetterOrDigit));
                Assert.NotEqual(first, SQLiteConnect.ExecuteApplication("RndGenerator.exe", "30"));
            }
        }

        [Fact]
        public void MySqlConsole_SameInputSamePassword_OtherPasswordAnother()
        {
            using (var session = Session.LoginNewUser())
            {
                var sqlite = session.Controller.Sqlite;
                var user = session.User.UserName;
                var password = sqlite.GetPassword(user, Session.Password.Replace(" ", ""), session.Controller.CurrentTime);
                Assert.NotEmpty(password);
                Assert.Equal(password, sqlite.GetPassword(user, Session.Password.Replace(" ", ""), session.Controller.CurrentTime.AddMinutes(7)));
                Assert.NotEqual(password, sqlite.GetPassword(user, "other", session.Controller.CurrentTime));
            }
        }
    }
}
