using System;
using System.Diagnostics;
using System.IO;
using ConnectCsharpToMysql;
using MySql.Data.MySqlClient;
using Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Connector.Tests
{
    /// <summary>
    /// The program's parts joined as MainWindow joins them, for one user of the key server and FTP
    /// storage that .ci/run starts.
    /// </summary>
    class Session : IDisposable
    {
        public const string Password = "my four word password";

        public readonly TestView View = new TestView();
        public readonly ProtectionController Controller;
        public readonly DBConnect DbConnect;

        /// <summary>
        /// A fresh data folder in the tests' home, the helper programs on PATH, and blank.oned beside
        /// the program that runs the tests, where the controller looks for it.
        /// </summary>
        static Session()
        {
            Directory.Delete(SQLiteConnect.GetDestFolder(), true);
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Process.Start("chmod", "+x " + Path.Combine(bin, "RndGenerator.exe") + " " + Path.Combine(bin, "MySqlConsole.exe")).WaitForExit();
            File.Copy(Path.Combine(bin, "blank.oned"), Path.Combine(System.Windows.Forms.Application.StartupPath, "blank.oned"), true);
        }

        public Session()
        {
            Controller = new ProtectionController(View, View);
            DbConnect = new DBConnect(Controller);
            Controller.DbConnect = DbConnect;
            View.Controller = Controller;
            View.LogBuffer = new LogBuffer(Controller.Sqlite, Controller);
        }

        public UserData User => Controller.User;

        /// <summary>
        /// As MainWindow.LoginPasswordSet: logs in, makes the user's keys when there are none, and
        /// waits until the FTP storage is connected.
        /// </summary>
        public bool Login(string user, string password)
        {
            if (!Controller.Login(user, password))
                return false;
            if (string.IsNullOrEmpty(User.Phrase) || !User.HasPrivateKey)
                View.GenerateSecurityKeys();
            Assert.True(View.FtpReady.WaitOne(TimeSpan.FromSeconds(30)), "the FTP storage was not connected");
            return true;
        }

        public void Dispose()
        {
            if (Controller.IsLoggedIn)
                Controller.Logoff();
            View.LogBuffer.Dispose();
            Controller.Dispose();
        }

        /// <summary>
        /// Registers a new user as CreateUserControl does: the e-mail is the user name.
        /// </summary>
        public static string Register(string password = Password)
        {
            var email = "u" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";
            using (var session = new Session())
                session.DbConnect.CreateUser(email, password.Replace(" ", string.Empty), email, "Name of " + email);
            return email;
        }

        public static Session LoginNewUser()
        {
            var session = new Session();
            Assert.True(session.Login(Register(), Password), string.Join("\n", session.View.Errors));
            return session;
        }

        /// <summary>
        /// Runs SQL on the key server as its operator.
        /// </summary>
        public static void Operator(string sql, params MySqlParameter[] args)
        {
            using (var connection = new MySqlConnection("Server=127.0.0.1;Port=3306;Database=keydata_db;Uid=operator;Pwd=operator"))
            using (var command = new MySqlCommand(sql, connection))
            {
                command.Parameters.AddRange(args);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
