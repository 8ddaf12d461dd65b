/*
 * Stores file records, restrictions, log messages and download flags in a password-protected
 * SQLite database file. The database password and file name go into every connection string built
 * from Password and UserName, so both must be set before any database call;
 * PrepareLocalDBConnectionString sets Password from an external tool's output. Each operation
 * opens its own connection, runs its statements and closes it, so no connection or transaction is
 * shared between calls. Several methods do nothing and return an empty or default result unless
 * IsLoggedIn is true. Static helpers hash file contents with SHA-1, create the destination folder
 * and run an external process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Connector;
using Connector.Properties;
using MySql.Data.MySqlClient;
using System.Diagnostics;

namespace ConnectCsharpToMysql
{
    class SQLiteConnect
    {
        bool _loggedIn;
        /// <summary>
        /// Select, Delete, ExecuteNonQuery, ExecuteScalar, InsertLogMessage and the download-item
        /// methods check this flag; when it is false they return an empty, null or -1 result
        /// instead of touching the database.
        /// </summary>
        internal bool IsLoggedIn
        {
            get { return _loggedIn; }
            set { _loggedIn = value; }
        }

        /// <summary>
        /// Replaces the password placeholder in the configured connection string. The constructor's
        /// default is the placeholder text itself, so until a real password is assigned the
        /// password part of the string is left unchanged.
        /// </summary>
        internal string Password { get; set; }

        /// <summary>
        /// Replaces the default database file name in the connection string, so it chooses which
        /// database file is opened; it must be set before any call that connects.
        /// </summary>
        internal string UserName { get; set; }

        public SQLiteConnect()
        {
            Password = "DEFAULT_DB_PASSWORD";
        }

        /// <summary>
        /// Hashes the file's contents to fill the crc column, then delegates to the full overload
        /// and discards the returned row id. If hashing fails, GetSHA1Hash shows an error box and
        /// returns its initial empty value, and the row is still inserted with it.
        /// </summary>
        public void Insert(string id, string pass, int key, string path, DateTime currentTime, DateTime decryptDate)
        {
            var crc = SQLiteConnect.GetSHA1Hash(path);
            Insert(id, pass, key, path, crc, currentTime, decryptDate);
        }

        /// <summary>
        /// Returns the new row's ROWID, or -1 when anything throws, because every exception is
        /// caught, rolled back and not rethrown. A negative key is first replaced by a fresh
        /// negative key from GetFreeKey; a zero or positive key is stored unchanged.
        /// </summary>
        public int Insert(string id, string pass, int key, string path, string hash, DateTime currentTime, DateTime decryptionDate)
        {
            var connString = GetConnectionString();
            var resultId = -1;
            using (var connection = new SQLiteConnection(connString))
            {
                connection.Open();

                var cmd = new SQLiteCommand();
                // The key is resolved on the same connection before the transaction starts, so the
                // lookup sees only committed rows.
                key = GetFreeKey(connection, key);

                var transaction = connection.BeginTransaction();
                cmd.Connection = connection;
                cmd.Transaction = transaction;
                try
                {

                    //Insert into customer
                    cmd.CommandText = @"INSERT INTO customer ([id], [pass],[key],[path],[crc], [CreationDate], [DecryptionDate])
Values(@val1,@val2,@val3,@val4,@val5,@val6,@val7)";

                    // These values are strings, so a null id, pass, path or hash throws here; the
                    // catch below turns that into a rollback and a -1 result.
                    cmd.Parameters.AddWithValue("@val1", id.ToString());
                    cmd.Parameters.AddWithValue("@val2", pass.ToString());
                    cmd.Parameters.AddWithValue("@val3", key);
                    cmd.Parameters.AddWithValue("@val4", path.ToString());
                    cmd.Parameters.AddWithValue("@val5", hash.ToString());
                    cmd.Parameters.AddWithValue("@val6", currentTime);
                    cmd.Parameters.AddWithValue("@val7", decryptionDate);
                    cmd.Transaction = transaction;
                    cmd.ExecuteNonQuery();


                    //Get Id of the last inserted row
                    cmd.CommandText = @"select last_insert_rowid()";
                    cmd.Transaction = transaction;
                    cmd.Parameters.Clear();
                    // last_insert_rowid is per connection, so it must run on this connection,
                    // after the INSERT and before the commit. This ROWID is the value
                    // FileRestrictions.FileID refers to in GetRestrictions and Delete.
                    resultId = Convert.ToInt32(cmd.ExecuteScalar());

                    // Committing only after both commands succeed keeps a row from being stored
                    // without its id having been read.
                    transaction.Commit();
                }
                catch (Exception)
                {
                    // A failing rollback is ignored, so the caller sees only the returned id and
                    // never an exception.
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (SQLiteException)
                    {
                    }
                }
                finally
                {
                    connection.Close();
                }
                return resultId;
            }
        }

        /// <summary>
        /// Allocates a new key below the lowest negative key already stored. Example: with keys -1,
        /// -2 and -5 present, ascending order puts -5 first, so the result is -6. With no negative
        /// keys, the passed key is returned unchanged, for example -1 stays -1.
        /// </summary>
        private int GetFreeKey(SQLiteConnection con, int key)
        {
            if (key < 0)
            {
                SQLiteCommand cmd = new SQLiteCommand("SELECT Key FROM Customer WHERE Key < 0 ORDER BY Key ASC Limit 1");
                cmd.Connection = con;

                SQLiteDataReader reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // LIMIT 1 already yields at most one row; the break keeps the loop to that
                        // first row.
                        key = Convert.ToInt32(reader[0]) - 1;
                        break;
                    }
                }
                reader.Close();
            }
            return key;
        }

        internal string GetConnectionString()
        {
            string connectionString=Connector.Properties.Settings.Default.SQLiteConnection;

            // Replace is ordinal and case-sensitive, so the configured string must contain these
            // exact substrings or the password and file name stay as configured.
            return connectionString.Replace("password=DEFAULT_DB_PASSWORD", "password=" + Password)
                                   .Replace("localdb.oned",UserName + ".oned");
        }

        /// <summary>
        /// Reads every row whose id equals customerId into entries that include CreationDate; the
        /// DecryptionDate column is not read. Returns an empty list when not logged in or when no
        /// rows match.
        /// </summary>
        public List<LocalDBFileEntry> Select(int customerId)
        {

            var list = new List<LocalDBFileEntry>();
            if (IsLoggedIn)
            {
                var connString = GetConnectionString();
                using (var connection = new SQLiteConnection(connString))
                {
                    connection.Open();
                    // The id is written straight into the SQL text as a number, unlike the
                    // parameterised queries elsewhere in this class.
                    using (var cmd = new SQLiteCommand("SELECT * FROM customer WHERE id=" + customerId, connection))
                    {
                        var reader = cmd.ExecuteReader();
                        
                        while (reader.Read())
                        {
                            list.Add(new LocalDBFileEntry
                            {
                                Crc = reader["crc"].ToString(),
                                Id = reader["id"].ToString(),
                                Key = reader["key"].ToString(),
                                Pass = reader["pass"].ToString(),
                                Path = reader["path"].ToString(),
                                CreationDate = Convert.ToDateTime(reader["CreationDate"])
                        
                            });
                        }
                    }
                    connection.Close();
                }
            }
            return list;
        }



        /// <summary>
        /// Only login, userPassword and utcTime are used; the tool's output becomes Password, so
        /// later connection strings carry it.
        /// </summary>
        public void PrepareLocalDBConnectionString(string login, DBConnect dbConnection, string userPassword, DateTime utcTime)
        {
            Password = GetPassword(login, userPassword, utcTime);
        }

        public List<LocalDBFileEntry> SelectExactFile(string name, string crc)
        {
            var list = new List<LocalDBFileEntry>();

            var connString = GetConnectionString();
            using (var connection = new SQLiteConnection(connString))
            {
                connection.Open();
                String command = "SELECT * FROM customer ";

                // WHERE is added only when at least one filter exists, so the SQL stays valid when
                // both are null.
                if (name != null || crc != null)
                {
                    command += "WHERE ";
                }
                if (name != null)
                {
                    command += "[path]=@val1 ";
                }

                if (crc != null)
                {
                    // AND is needed only when both conditions are present.
                    if (name != null)
                    {
                        command += "AND ";
                    }
                    command += "[crc]=@val2";
                }


                using (var cmd = new SQLiteCommand(command, connection))
                {
                    if (name != null)
                    {
                        cmd.Parameters.AddWithValue("@val1", name);
                    }
                    if (crc != null)
                    {
                        cmd.Parameters.AddWithValue("@val2", crc);
                    }
                    var reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        list.Add(new LocalDBFileEntry
                        {
                            Id = reader["id"].ToString(),
                            Pass = reader["pass"].ToString(),
                            Key = reader["key"].ToString(),
                            Path = reader["path"].ToString(),
                            Crc = reader["crc"].ToString()
                        });
                    }
                    reader.Close();
                }
                connection.Close();
            }
            return list;
        }


        /// <summary>
        /// Inside one transaction, finds the ROWID of a row with the entry's key, deletes every
        /// customer row with that key, then deletes the FileRestrictions rows whose FileID equals
        /// that ROWID. Failures are rolled back and swallowed, so the caller gets no signal.
        /// </summary>
        public void Delete(LocalDBFileEntry entry)
        {
            if (IsLoggedIn)
            {
                var connString = GetConnectionString();
                using (var connection = new SQLiteConnection(connString))
                {
                    connection.Open();
                    var cmd = new SQLiteCommand();
                    var transaction = connection.BeginTransaction();
                    cmd.Connection = connection;
                    cmd.Transaction = transaction;

                    try
                    {
                        //Get the id of the record to delete
                        cmd.CommandText = "Select ROWID from customer where [key]=@val1";
                        cmd.Parameters.AddWithValue("@val1", entry.Key);
                        var rowId = cmd.ExecuteScalar();
                        // With no matching row nothing is deleted, but the empty transaction is
                        // still committed.
                        if (rowId != DBNull.Value && rowId != null)
                        {

                            //Delete from customer table
                            cmd.CommandText = "DELETE FROM customer where [key] = @val1 ";
                            cmd.ExecuteNonQuery();

                            //Delete from FileRestrictions table
                            cmd.CommandText = "Delete FROM FileRestrictions Where [FileID] = @val1";
                            // The parameter name is reused for a different value, the ROWID
                            // instead of the key, so the old parameter must be cleared first.
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@val1", rowId);
                            cmd.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                    catch (Exception)
                    {
                        try
                        {
                            transaction.Rollback();
                        }
                        catch (SQLiteException)
                        {
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Fills a table with the full result of one command using the current connection string.
        /// IsLoggedIn is not checked here, so GetDecryptKey, GetNextMessageId, ExtractLogMessages
        /// and GetRestrictions run even when logged out.
        /// </summary>
        private DataTable ExecuteDataTable(string commandText, params SQLiteParameter[] args)
        {
            DataTable table = new DataTable();

            using (SQLiteConnection connection = new SQLiteConnection(GetConnectionString()))
            {
                connection.Open();

                using (SQLiteCommand command = new SQLiteCommand(commandText, connection))
                {
                    if (args != null)
                    {
                        command.Parameters.AddRange(args);
                    }

                    using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                    {
                        adapter.Fill(table);
                    }
                }

                connection.Close();
            }

            return table;
        }

        /// <summary>
        /// Splits the text on ';' and runs each non-blank piece with the same parameters, returning
        /// the affected-row count of the last piece run. Returns -1 when not logged in or when the
        /// query is empty; a null query throws at Equals. Any ';' inside a string literal would
        /// also split the text.
        /// </summary>
        public int ExecuteNonQuery(string query, params SQLiteParameter[] args)
        {
            int result = -1;

            if (IsLoggedIn && !query.Equals(string.Empty))
            {
                using (SQLiteConnection connection = new SQLiteConnection(GetConnectionString()))
                {
                    // Example: "A; B;" gives "A", " B" and ""; the blank last piece is skipped
                    // below.
                    string[] queries = query.Split(';');

                    var command = new SQLiteCommand();

                    if (args != null)
                    {
                        command.Parameters.AddRange(args);
                    }

                    command.Connection = connection;

                    connection.Open();
                    foreach (string qry in queries)
                    {

                        if (qry.Replace("\r\n", string.Empty).Trim() != string.Empty)
                        {
                            command.CommandText = qry;
                            result = command.ExecuteNonQuery();
                            // A -1 from any piece stops the remaining pieces and is returned at
                            // once; the using block still disposes the connection.
                            if (result == -1)
                            {
                                return result;
                            }
                        }
                    }

                    connection.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Same splitting as ExecuteNonQuery, but every non-blank piece runs and only the last
        /// piece's scalar is returned. Returns null when not logged in, when the query is null or
        /// empty, or when the last query yields no row.
        /// </summary>
        public object ExecuteScalar(string query, params SQLiteParameter[] args)
        {
            object result = null;

            if (IsLoggedIn && !string.IsNullOrEmpty(query))
            {
                using (SQLiteConnection connection = new SQLiteConnection(GetConnectionString()))
                {
                    string[] queries = query.Split(';');

                    var command = new SQLiteCommand();

                    command.Connection = connection;

                    if (args != null)
                    {
                        command.Parameters.AddRange(args);
                    }

                    connection.Open();

                    foreach (string qry in queries)
                    {
                        if (qry.Replace("\r\n", string.Empty).Trim() != string.Empty)
                        {
                            command.CommandText = qry;
                            result = command.ExecuteScalar();
                        }
                    }

                    connection.Close();
                }
            }

            return result;
        }


        /// <summary>
        /// Returns the pass column of the first row matching both customer id and path, or an empty
        /// string when none match.
        /// </summary>
        public string GetDecryptKey(string customerId, string filePath)
        {
            DataTable dtbl = ExecuteDataTable("select pass from customer where id=$customerId and path=$filePath",
                new SQLiteParameter("$customerId", customerId), new SQLiteParameter("$filePath", filePath));
            if (dtbl.Rows.Count > 0)
            {
                return dtbl.Rows[0][0].ToString();
            }

            return string.Empty;
        }


        /// <summary>
        /// Returns the first row matching both path and crc, or null when none match; IsLoggedIn is
        /// not checked.
        /// </summary>
        public DataRow GetFileCRR(string filePath, string crc)
        {
            var table = new DataTable();

            var connString = GetConnectionString();


            string query = @"SELECT * FROM customer   where [path] = @path  AND [crc] = @crc";

            using (var connection = new SQLiteConnection(connString))
            {
                connection.Open();
                using (var cmd = new SQLiteCommand(query, connection))
                {
                    cmd.Parameters.AddWithValue("@path", filePath);
                    cmd.Parameters.AddWithValue("@crc", crc);
                    using (var adapter = new SQLiteDataAdapter(cmd))
                    {
                        adapter.Fill(table);
                    }
                }
                connection.Close();
            }

            if (table.Rows.Count > 0)
            {
                return table.Rows[0];
            }


            return null;
        }


        /// <summary>
        /// Inserts a message with an id one above the current maximum. The id is read over a
        /// separate connection by GetNextMessageId. Exceptions are not caught; the finally only
        /// closes the connection.
        /// </summary>
        public void InsertLogMessage(string message, DateTime messageTime)
        {
            if (IsLoggedIn)
            {
                using (var connection = new SQLiteConnection(GetConnectionString()))
                {
                    var cmd = new SQLiteCommand();
                    cmd.Connection = connection;

                    connection.Open();
                    try
                    {
                        var messageParameter = new SQLiteParameter();
                        messageParameter.Value = message;
                        messageParameter.DbType = DbType.String;
                        messageParameter.ParameterName = "@Message";

                        cmd.CommandText = @"INSERT INTO LogMessages(id,Message, Date) VALUES(@id,@Message, @Date)";
                        cmd.Parameters.Add(messageParameter);

                        var datetimeParameter = new SQLiteParameter();
                        datetimeParameter.ParameterName = "@Date";
                        datetimeParameter.DbType = DbType.DateTime;
                        datetimeParameter.Value = messageTime;
                        cmd.Parameters.Add(datetimeParameter);

                        // Example: with messages 1 to 7 stored, the new message gets id 8; with an
                        // empty table it gets 1.
                        int nextId = GetNextMessageId();
                        var idParameter = new SQLiteParameter();
                        idParameter.ParameterName = "@id";
                        idParameter.Value = nextId;
                        cmd.Parameters.Add(idParameter);

                        cmd.ExecuteNonQuery();

                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }


        /// <summary>
        /// MAX over an empty table still returns one row holding NULL, which is the branch that
        /// yields 1; the outer else covers a table with no rows at all.
        /// </summary>
        public int GetNextMessageId()
        {
            string query = "SELECT MAX(id) AS id FROM LogMessages";
            var dt = ExecuteDataTable(query);
            int nextId = 0;
            if (dt != null && dt.Rows.Count > 0)
            {
                // The column is aliased "id" but looked up as "Id"; DataTable column lookup falls
                // back to a case-insensitive match, so this finds it.
                var value = dt.Rows[0]["Id"];
                if (value != null && value != DBNull.Value)
                {
                    nextId = int.Parse(value.ToString());
                    nextId++;
                }
                else
                {
                    nextId = 1;
                }
            }
            else
            {
                nextId = 1;
            }
            return nextId;
        }


        /// <summary>
        /// Returns every stored message, newest first. A row with a NULL Date or id makes Convert
        /// throw.
        /// </summary>
        public System.Collections.Generic.List<LogMessageData> ExtractLogMessages()
        {
            var result = new System.Collections.Generic.List<LogMessageData>();
            string query = "SELECT * FROM LogMessages ORDER BY Date DESC";
            DataTable dt = ExecuteDataTable(query);
            foreach (DataRow row in dt.Rows)
            {
                result.Add(new LogMessageData()
                    {
                        Date = Convert.ToDateTime(row["Date"]),
                        Id = Convert.ToInt32(row["id"]),
                        Text = row["Message"].ToString()
                    });
            }


            return result;
        }

        /// <summary>
        /// When no row matches or the user is not logged in, ExecuteScalar returns null and
        /// Convert.ToInt32(null) gives 0.
        /// </summary>
        internal int GetKeyIdForFile(string customerId, string filename)
        {
            object val = ExecuteScalar("select [key] from customer where id=$customerId and path=$filename",
                new SQLiteParameter("$customerId", customerId), new SQLiteParameter("$filename", filename));
            return Convert.ToInt32(val);
        }

        /// <summary>
        /// Changes the path of every row with the old path; nothing happens when not logged in, and
        /// the caller gets no count.
        /// </summary>
        public void RenameItem(string oldFileName, string newFileName)
        {
            string query = "UPDATE customer SET path=$newFileName WHERE path=$oldFileName";

            ExecuteScalar(query, new SQLiteParameter("$oldFileName", oldFileName), new SQLiteParameter("$newFileName", newFileName));
        }

        /// <summary>
        /// Builds the folder under the user's Personal folder and creates it on first use, so
        /// callers can always write into the returned path.
        /// </summary>
        public static string GetDestFolder()
        {
            string destFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"ObriDor");

            if (!Directory.Exists(destFolder))
            {
                Directory.CreateDirectory(destFolder);
            }

            return destFolder;
        }

        /// <summary>
        /// Updates the flag when a keys row exists and inserts one when the update changed no rows.
        /// Both statements go through ExecuteNonQuery, so a -1 or 0 result from the update leads to
        /// the insert.
        /// </summary>
        internal void SetIsDownloadItem(int customerId, bool? isDownloadItem)
        {
            if (!IsLoggedIn)
            {
                return;
            }

            var idValue = new SQLiteParameter() { Value = customerId, ParameterName = "@p1" };
            var isDownload = new SQLiteParameter() { ParameterName = "@p2", Value = isDownloadItem };

            int rows = ExecuteNonQuery("UPDATE keys SET isDownloadItem=@p2 WHERE customer_Id=@p1", idValue, isDownload);
            if (rows <= 0)
            {
                ExecuteNonQuery("INSERT INTO keys(customer_ID, isDownloadItem) VALUES(@p1,@p2)", idValue, isDownload);
            }
        }

        /// <summary>
        /// Returns null when not logged in, when no keys row exists, or when the stored value is
        /// NULL.
        /// </summary>
        internal bool? GetIsDownloadItem(int customerId)
        {
            if (!IsLoggedIn)
            {
                return null;
            }

            var idValue = new SQLiteParameter() { Value = customerId, ParameterName = "@p1" };

            object val = ExecuteScalar("SELECT isDownloadItem FROM keys WHERE customer_ID=@p1", idValue);
            return GetBool(val);
        }




        /// <summary>
        /// Maps null and DBNull to null and any other value to its string form.
        /// </summary>
        private string GetString(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return null;
            }
            return value.ToString();
        }


        /// <summary>
        /// Gives null for a missing value or DBNull. A stored SQLite integer arrives as a long, and
        /// Convert.ToBoolean makes 0 false and any other number true.
        /// </summary>
        private bool? GetBool(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return null;
            }
            return Convert.ToBoolean(value);
        }



        /// <summary>
        /// Returns the SHA-1 of the file's contents as 40 uppercase hex digits. On any error it
        /// shows a modal error box and returns the initial empty value instead of throwing.
        /// </summary>
        public static string GetSHA1Hash(string pathName)
        {
            string sha1String = "";
            string crString = "";
            byte[] fileBytes;
            FileStream objFile = null;

            SHA1CryptoServiceProvider objSHA1 = new SHA1CryptoServiceProvider();

            try
            {
                objFile = GetFileStream(pathName);
                fileBytes = objSHA1.ComputeHash(objFile);
                objFile.Close();

                // Example: bytes 0xAB, 0x01 give "AB-01", and removing the dashes leaves "AB01".
                crString = BitConverter.ToString(fileBytes);
                crString = crString.Replace("-", "");
                sha1String = crString;
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message, "Error!",
                    MessageBoxButtons.OK, MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1);
            }
            finally
            {
                // Closes the stream when an exception skipped the earlier Close; closing an
                // already-closed stream does nothing.
                objFile?.Close();
            }


            return sha1String;
        }

        /// <summary>
        /// FileShare.ReadWrite lets the file be hashed while another process has it open for
        /// reading or writing.
        /// </summary>
        private static FileStream GetFileStream(string pathName)
        {
            return new FileStream(pathName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }


        /// <summary>
        /// keyId must be the customer row's ROWID, because GetRestrictions joins FileID to ROWID
        /// and Delete removes restrictions by that ROWID. Nothing is inserted when not logged in.
        /// </summary>
        internal void InsertRestriction(int keyId, string sharingOption, DateTime dateValue)
        {
            ExecuteNonQuery(@"INSERT INTO FileRestrictions(FileID,Flags,DateValue) VALUES($keyId,$sharingOption,$dateValue)",
                new SQLiteParameter("$keyId", keyId), new SQLiteParameter("$sharingOption", sharingOption),
                new SQLiteParameter("$dateValue", dateValue));
        }

        /// <summary>
        /// Returns the flags and dates of every restriction attached to rows with this path;
        /// IsLoggedIn is not checked.
        /// </summary>
        internal DataTable GetRestrictions(string fileName)
        {
            return ExecuteDataTable(@"SELECT f.Flags, f.DateValue FROM FileRestrictions as f
INNER JOIN Customer as c
ON c.ROWID=f.FileID
WHERE c.Path=$fileName", new SQLiteParameter("$fileName", fileName));

        }


        /// <summary>
        /// Re-encrypts the open database under the new password through the provider's
        /// ChangePassword.
        /// </summary>
        internal void ChangePassword(string newPassword)
        {
            using (var connection = new SQLiteConnection(GetConnectionString()))
            {
                connection.Open();
                connection.ChangePassword(newPassword);
                connection.Close();
            }
            // Password is updated only after the change succeeds; setting it first would make the
            // connection above open the file with the new password before it is applied.
            Password = newPassword;
        }

        internal string GetPassword(string userName, string userPassword, DateTime utcTime)
        {
            // Keeps the time to the minute on a 24-hour clock with seconds fixed at zero: 14:37:52
            // becomes "14:37:00".
            string time = utcTime.ToString("HH:mm") + ":00";

            // The time is not quoted, so it must not contain spaces. The password and the salt go
            // through standard input, a line each, where other processes can't read them.
            string arguments = string.Format("{0} {1}", QuoteArgument(userName), time);
            // The tool's whole standard output, unchanged, is what becomes the database password.
            return ExecuteApplication("MySqlConsole.exe", arguments, userPassword + "\n" + "YOUR_PASSWORD_SALT" + "\n");
        }

        /// <summary>
        /// Quotes one argument for the Windows command-line parser. Backslashes before a quote are
        /// doubled and the quote is escaped; trailing backslashes are doubled so they don't escape
        /// the closing quote. Null becomes an empty quoted argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
            {
                return "\"\"";
            }
            // Example: a"b becomes a\"b, and x\"y becomes x\\\"y.
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Example: C:\dir\ becomes C:\dir\\, which is then wrapped as "C:\dir\\".
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Blocks until the tool exits, with no timeout, and returns all of its standard output
        /// whatever the exit code. A given input is written to its standard input.
        /// </summary>
        internal static string ExecuteApplication(string appName, string arguments, string input = null)
        {
            //Define an instance of Process
            Process proc = new Process();

            //Configure the process
            proc.StartInfo = new ProcessStartInfo(appName);
            // Standard output must be redirected for it to be read back as the result.
            proc.StartInfo.RedirectStandardOutput = true;
            // Standard input is redirected only when there is input to send.
            proc.StartInfo.RedirectStandardInput = input != null;
            proc.StartInfo.Arguments = arguments;
            // Redirection requires UseShellExecute to be false.
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;

            //Starting process
            proc.Start();
            if (input != null)
            {
                proc.StandardInput.Write(input);
                // Closing standard input tells the tool its input has ended, so it doesn't wait
                // for more lines.
                proc.StandardInput.Close();
            }

            //Wait for application process to finish
            proc.WaitForExit();
            //Get return value
            string returnString = proc.StandardOutput.ReadToEnd();
            // Releases the process handle; the output string has already been read in full.
            proc.Close();
            return returnString;
        }


    }
}
