/*
 * Tests of the two helper programs, run through SQLiteConnect. RndGenerator prints the requested
 * number of letters and digits, and two runs give different strings. MySqlConsole, reached through
 * GetPassword, gives a password that depends on the user and the password but not on the time. The
 * password must also not appear on MySqlConsole's command line while it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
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
                // Two random 30-character strings drawn from 62 characters are practically never
                // equal, so equal strings would mean the output is not random.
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
                // A time seven minutes later gives the same password, because the time passed in
                // does not enter the result.
                Assert.Equal(password, sqlite.GetPassword(user, Session.Password.Replace(" ", ""), session.Controller.CurrentTime.AddMinutes(7)));
                Assert.NotEqual(password, sqlite.GetPassword(user, "other", session.Controller.CurrentTime));
            }
        }

        [Fact]
        public async Task MySqlConsole_PasswordIsNotOnItsCommandLine()
        {
            using (var session = Session.LoginNewUser())
            {
                var password = Session.Password.Replace(" ", "");
                var commandLines = new List<string>();
                var run = Task.Run(() => session.Controller.Sqlite.GetPassword(session.User.UserName, password, session.Controller.CurrentTime));
                // Polls /proc while GetPassword runs and keeps the cmdline of every process that
                // mentions MySqlConsole.exe. This needs a Linux procfs. The catch skips processes
                // that end, or cannot be read, between listing and reading.
                while (!run.IsCompleted)
                {
                    foreach (var process in Directory.GetDirectories("/proc"))
                    {
                        try
                        {
                            var commandLine = File.ReadAllText(Path.Combine(process, "cmdline"));
                            if (commandLine.Contains("MySqlConsole.exe"))
                                commandLines.Add(commandLine);
                        }
                        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                        {
                        }
                    }
                }
                Assert.NotEmpty(await run);
                // At least one sample must have been caught, otherwise the check below would pass
                // without seeing the process.
                Assert.NotEmpty(commandLines);
                Assert.DoesNotContain(commandLines, commandLine => commandLine.Contains(password));
            }
        }
    }
}
