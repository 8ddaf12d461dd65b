using System;
using System.Data;
using System.Linq;
using System.Net;
using Connector.Properties;
using MySql.Data.MySqlClient;

namespace ConnectCsharpToMysql
{
    /// <summary>
    /// Connection to a MySQL server: the address comes from GetAddress, the database and account
    /// from the settings. The stored procedure helpers open the connection only when it is closed
    /// and close only what they opened, so a caller that opened it, or holds a transaction, keeps it.
    /// </summary>
    abstract class MySqlConnect
    {
        private readonly string _connectionString;
        protected MySqlConnection _connection;

        protected MySqlConnect()
        {
            var address = GetAddress();
            _connectionString = new MySqlConnectionStringBuilder
            {
                Server = address.Address.ToString(),
                Port = (uint)address.Port,
                Database = Settings.Default.KeyServerDatabase,
                UserID = Settings.Default.KeyServerUser,
                Password = Settings.Default.KeyServerPassword
            }.ConnectionString;
            _connection = new MySqlConnection(_connectionString);
        }

        protected abstract IPEndPoint GetAddress();

        /// <summary>
        /// The configured address of "sql" (the key server) or "ftp" (the FTP server), given as
        /// host:port.
        /// </summary>
        public static IPEndPoint GetServerAddress(string name)
        {
            string address = name == "ftp" ? Settings.Default.FtpServer : Settings.Default.SqlServer;
            int colon = address.LastIndexOf(':');
            return new IPEndPoint(Dns.GetHostAddresses(address.Substring(0, colon)).First(), int.Parse(address.Substring(colon + 1)));
        }

        protected bool OpenConnection()
        {
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }
            return true;
        }

        protected bool CloseConnection()
        {
            _connection.Close();
            return true;
        }

        protected int ExecuteSPNonQuery(string procedure, params MySqlParameter[] args)
        {
            return ExecuteSPNonQuery(procedure, null, args);
        }

        protected int ExecuteSPNonQuery(string procedure, MySqlTransaction transaction, params MySqlParameter[] args)
        {
            return ExecuteSP(procedure, transaction, false, args, command => command.ExecuteNonQuery());
        }

        protected object ExecuteSPScalar(string procedure, params MySqlParameter[] args)
        {
            return ExecuteSPScalar(procedure, null, false, args);
        }

        protected object ExecuteSPScalar(string procedure, MySqlTransaction transaction, params MySqlParameter[] args)
        {
            return ExecuteSPScalar(procedure, transaction, false, args);
        }

        /// <param name="ownConnection">runs on a connection of its own, for callers on other threads</param>
        protected object ExecuteSPScalar(string procedure, MySqlTransaction transaction, bool ownConnection, params MySqlParameter[] args)
        {
            return ExecuteSP(procedure, transaction, ownConnection, args, command => command.ExecuteScalar());
        }

        protected DataTable ExecuteSPDataTable(string procedure, params MySqlParameter[] args)
        {
            return ExecuteSP(procedure, null, false, args, command =>
            {
                var table = new DataTable();
                using (var adapter = new MySqlDataAdapter(command))
                {
                    adapter.Fill(table);
                }
                return table;
            });
        }

        /// <summary>
        /// The program calls from several threads, so one call at a time uses the connection.
        /// </summary>
        private T ExecuteSP<T>(string procedure, MySqlTransaction transaction, bool ownConnection, MySqlParameter[] args, Func<MySqlCommand, T> execute)
        {
            var connection = ownConnection ? new MySqlConnection(_connectionString) : _connection;
            lock (connection)
            {
                bool toOpen = connection.State != ConnectionState.Open;
                if (toOpen)
                {
                    connection.Open();
                }
                try
                {
                    using (var command = new MySqlCommand(procedure, connection, transaction))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddRange(args);
                        return execute(command);
                    }
                }
                finally
                {
                    if (toOpen)
                    {
                        connection.Close();
                    }
                }
            }
        }
    }
}
