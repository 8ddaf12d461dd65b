using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using ConnectCsharpToMysql;
using MySql.Data.MySqlClient;

namespace MySqlConsole
{
    /// <summary>
    /// MySqlConsole.exe "user" HH:mm:00, with the password and the salt on standard input, a line
    /// each, prints the user's local-database password, and nothing else: the SHA-256 of the user's
    /// autoHash on the key server, the salt and the password. The time does not change it, so the
    /// database opens again at the next login. Prints nothing and fails when the key server does
    /// not know the user and password.
    /// </summary>
    class Program : MySqlConnect
    {
        protected override IPEndPoint GetAddress()
        {
            return GetServerAddress("sql");
        }

        static int Main(string[] args)
        {
            string userName = args[0], password = Console.ReadLine(), salt = Console.ReadLine();
            var autoHash = new Program().ExecuteSPScalar("keydata_db.getAutoHash",
                new MySqlParameter("$userName", userName), new MySqlParameter("$userPass", Hash(MD5.Create(), password)));
            if (autoHash == null || autoHash == DBNull.Value)
            {
                return 1;
            }
            Console.Write(Hash(SHA256.Create(), autoHash + salt + password));
            return 0;
        }

        /// <summary>
        /// Lower-case hex, of the text's bytes in the system's encoding, as DBConnect.MD5Encode.
        /// </summary>
        private static string Hash(HashAlgorithm algorithm, string text)
        {
            return BitConverter.ToString(algorithm.ComputeHash(Encoding.Default.GetBytes(text))).ToLower().Replace("-", "");
        }
    }
}
