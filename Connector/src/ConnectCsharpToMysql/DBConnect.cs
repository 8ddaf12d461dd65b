/*
 * Reads and writes users, companies, keys, sharing records, groups, FTP limits and messages in a
 * MySQL server, almost entirely through stored procedures in the keydata_db schema, with the
 * caller's id and password passed along as parameters. Login fills a caller-supplied UserData and
 * keeps it in _userData, which CheckCompanyLimits reads later, so a login must happen before an
 * admin-driven CreateUser can count company users against the licence limit. Passwords are
 * MD5-hashed by MD5Encode before login, user creation and password updates, and the hashed value
 * saved on the UserData is what later calls send as the user password. Some methods open and close
 * the shared _connection themselves, while CreateUser, CreateSharedKeyFull and CopyFtpFiles open
 * it only if needed and run several procedure calls on it, the first two inside one transaction.
 * All dates written or compared come from the injected ITimeGetter rather than the system clock.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using MySql.Data.MySqlClient;
using Utilities;

using Utilities.Structures;
using Connector;
using System.Net;
using Connector.KeySharing;
using System.Threading;

namespace ConnectCsharpToMysql
{
    /// <summary>
    /// Implementation of database connector which stores data on server
    /// </summary>
    class DBConnect : MySqlConnect, IUserCreator
    {

        #region Constants
		private const string CustomerTable = "customer";
		private const string KeyTable = "keydata";
		private const string FtpAuthTable = "ftpserver.ftp_auth";
        /// <summary>
        /// FTP limits written by SetUserFtpLimites: a corporate account gets 1024 as the total and
        /// 50 for both size parameters, any other account gets 20 and 10.
        /// </summary>
        private const int CorporateFtpTolal = 1024;
        private const int CorporateFtpUpDownSize = 50;
        private const int FreeFtpTotal = 20;
        private const int FreeFtpUpDownSize = 10;
        #endregion

        #region Fields
        /// <summary>
        /// Holds the UserData object last passed to Login (the same reference, not a copy); it
        /// stays null until Login reads a row, and CheckCompanyLimits skips the company count while
        /// it is null.
        /// </summary>
        private UserData _userData;
        /// <summary>
        /// Every "today" and key date in this class comes from this getter, so replacing it changes
        /// which keys count as not yet decryptable and which access dates are stored.
        /// </summary>
        private ITimeGetter _timeGetter;
        #endregion

        /// <summary>
        /// The time getter is the only dependency injected; the connection itself is managed by the
        /// MySqlConnect base through GetAddress.
        /// </summary>
        public DBConnect(ITimeGetter timeGetter)
        {
            _timeGetter = timeGetter;
        }

        #region base Class abstracts

        //*******************************************
        protected override IPEndPoint GetAddress()
        {
            // Overrides the base hook with the server endpoint looked up under the key "sql".
            return GetServerAddress("sql");
        }
        #endregion SQl_Class_abstracts

        #region update

                /// <summary>
        /// Updates the element pointed to by id. 
        /// </summary>
        /// <param name="id">id of the item that you want to update</param>
        /// <param name="date">date of the record</param>
        /// <param name="key">key value to be updated</param>
        public bool UpdateDB(int id, string date, string key, string updatedKey, string password)
        {
            // The date string gets a midnight time appended and is parsed with the invariant
            // culture, so it must be in a form that culture accepts; an unparseable string throws
            // FormatException before any database call. Note that this date goes under the
            // $keyData name.
            MySqlParameter p1 = new MySqlParameter("$keyData", DateTime.Parse(date + " " + "00:00:00", System.Globalization.CultureInfo.InvariantCulture));
            MySqlParameter p2 = new MySqlParameter("$userId", id);
            MySqlParameter p3 = new MySqlParameter("$key_val", updatedKey);
            // The access date is today from the time getter with the time part cut off.
            MySqlParameter p4 = new MySqlParameter("$accDate", _timeGetter.CurrentTime.Date);
            // The key string is sent as $id while the numeric id goes to $userId; the procedure's
            // parameter order depends on these names.
            MySqlParameter p5 = new MySqlParameter("$id", key);
            MySqlParameter p6 = new MySqlParameter("$userPass", password);

            ExecuteSPNonQuery("keydata_db.updateKeyData", p1, p2, p3, p4, p5,p6);

            // The result is true whenever the call returns; the procedure's outcome is not
            // inspected, so failures show up only as exceptions.
            return true;
        }
        #endregion update

        #region Login

        /// <summary>
        /// Checks if id and pass are in the user table.
        /// </summary>
        /// <param name="id">login id</param>
        /// <param name="pass">login password</param>
        public void Login(string id, string pass, UserData user, out string hint)
        {
            // Reset before anything else, so a failed connection, an empty result or an error row
            // all leave CustomerId at 0, which is the value callers can test for a failed login.
            user.Role = UserRole.Free;
            user.CustomerId = 0;
            hint = "Sorry, no hint is available";
            // When the connection cannot be opened, the method returns with the defaults above and
            // the default hint.
            if (this.OpenConnection() == true)
            {
                MySqlCommand cmd = new MySqlCommand("keydata_db.getUserData", _connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("userName", id);
                // The password is hashed before it is sent; this hashed form is also saved on the
                // user at the end and reused for every later call that needs the user password.
                pass = MD5Encode(pass);
                cmd.Parameters.AddWithValue("userPassword", pass);
                
                //Create a data reader and execute the SQL command
                MySqlDataReader dataReader = cmd.ExecuteReader();
                
                //Read the data and store them in the list
                if (dataReader.HasRows)
                {
                    while (dataReader.Read())
                    {
                        // A row with more than one column is a user record; a single-column row is
                        // taken as the password hint returned for a wrong password.
                        if (dataReader.FieldCount > 1)
                        {
                            user.CustomerId = (int)dataReader["Customer_ID"];
                            user.Role = GetRole(dataReader["cust_type"].ToString());
                            user.CompanyId = GetInt(dataReader["companyId"]);
                            user.UserName = id;
                            user.Name = GetString(dataReader["name"]);
                            user.Email = GetString(dataReader["email"]);
                            user.ChangePassword = GetBoolean(dataReader["changePassword"]);
                            // Only the exact value "Y" sets the local key store flag; any other
                            // value, including lowercase "y", leaves it false.
                            user.IsLocalKeyStore = dataReader.GetString("localKeyStore") == "Y";
                            user.Password = pass;
                        }
                        else
                        {//wrong password retrieving error
                            hint = dataReader[0].ToString();
                        }
                        // The cached user is set on both branches, so even a wrong-password row
                        // replaces _userData with this object.
                        _userData = user;
                        // Only the first row is read, even if the procedure returns several.
                        break;
                    }
                }
                //close Data Reader
                dataReader.Close();

                // The follow-up lookups run only for a real customer id and use the hashed
                // password, while the connection opened above is still open.
                if (user.CustomerId > 0)
                {
                    user.Phrase = GetPhrase(user.CustomerId, user.Password);
                    user.AutoHash = GetAutoHash(user.UserName, user.Password);
                    object privateKey = GetPrivateKey(user.CustomerId, user.Password);
                    // Both a null result and a database NULL count as no private key.
                    user.HasPrivateKey = privateKey != null && privateKey != DBNull.Value;
                }
                //close Connection
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Null and DBNull give false; anything else goes through Convert.ToBoolean, so 1 gives
        /// true, 0 gives false, "True" gives true, and a string such as "yes" throws
        /// FormatException.
        /// </summary>
        public static bool GetBoolean(object value)
        {
            return value != null && value != DBNull.Value && Convert.ToBoolean(value);
        }

        /// <summary>
        /// Null and DBNull give null rather than 0, so a missing company id stays distinguishable;
        /// a value outside the int range throws OverflowException.
        /// </summary>
        public static int? GetInt(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return null;
            }
            else
            {
                return Convert.ToInt32(value);
            }
        }

	    /// <summary>
	    /// Opens _connection directly rather than through OpenConnection, so calling this while the
	    /// connection is already open makes Open throw; the finally block always closes it. With no
	    /// rows the returned CompanyData keeps its default values, and with several rows only the
	    /// first is used.
	    /// </summary>
	    public CompanyData GetCompanyData(int companyId, int adminId, string password)
	    {
		    MySqlCommand cmd = new MySqlCommand("keydata_db.getCompanyData", _connection);
		    cmd.CommandType = CommandType.StoredProcedure;
		    cmd.Parameters.AddWithValue("$id", companyId);
            cmd.Parameters.AddWithValue("$adminId", adminId);
            cmd.Parameters.AddWithValue("$adminPass", password);
		    _connection.Open();
		    CompanyData companyData = new CompanyData();
		    try
		    {
                MySqlDataReader dataReader = cmd.ExecuteReader();
                //Read the data and store them in the list
                if (dataReader.HasRows)
                {
                    while (dataReader.Read())
                    {
                        companyData.Id = Convert.ToInt32(dataReader["companyId"]);
                        companyData.Name = dataReader["companyName"].ToString();
                        companyData.LicenseCount = Convert.ToInt32(dataReader["licenseCount"]);
                        break;
                    }
                }

                //close Data Reader
                dataReader.Close();
		    }
		    finally
		    {
			_connection.Close();
		    }

		    return companyData;
	    }

        /// <summary>
        /// Maps the one-letter type codes case-sensitively; any other code, such as "C" or an empty
        /// string, falls back to Free.
        /// </summary>
        private UserRole GetRole(string custType)
        {
            switch (custType)
            {
                case "f":
                    return UserRole.Free;
                case "c":
                    return UserRole.Corporate;
                case "a":
                    return UserRole.Administrator;
                default:
                    return UserRole.Free;
            }
        }
        /// <summary>
        /// common hashing function 
        /// </summary>
        public static string MD5Encode(string originalStr)
        {
            // Hashes the string's bytes in Encoding.Default, which on .NET Framework is the system
            // code page, so non-ASCII passwords can hash differently on machines with different
            // code pages.
            MD5 md5 = new MD5CryptoServiceProvider();
            Byte[] pwdByte;
            pwdByte = Encoding.Default.GetBytes(originalStr);
            Byte[] HashData = md5.ComputeHash(pwdByte);
            // BitConverter yields pairs such as "A1-B2-..."; lowering and removing the dashes
            // gives "a1b2...", 32 hex characters for MD5.
            return (BitConverter.ToString(HashData)).ToLower().Replace("-", "");
        }

        /// <summary>
        /// Same hex formatting as MD5Encode but with SHA-1, giving 40 hex characters.
        /// </summary>
        public static string SHA1Encode(string originalStr)
        {
            SHA1 encoder = new SHA1Managed();

            byte[] pwdByte = Encoding.Default.GetBytes(originalStr);
            byte[] HashData = encoder.ComputeHash(pwdByte);
            return (BitConverter.ToString(HashData)).ToLower().Replace("-", "");
        }

        #endregion Login


        #region data query


	    /// <summary>
	    /// Gets key data from the database.
	    /// </summary>
	    /// <param name="id">id</param>
	    /// <param name="doNotDecrypt">is set to true is current date is before date on user's key</param>
	    public string GetKeyFromDB(int cusid, int id, out bool doNotDecrypt, string password)
	    {
		    // The key stays empty and doNotDecrypt false when the connection cannot be opened or
		    // the procedure returns no row.
		    string key = "";
		    doNotDecrypt = false;

		    if (this.OpenConnection() == true)
		    {
			    MySqlCommand cmd = new MySqlCommand("keydata_db.getKeyData", _connection);
			    cmd.CommandType = CommandType.StoredProcedure;
			    cmd.Parameters.AddWithValue("$userId", cusid);
			    cmd.Parameters.AddWithValue("$keyId", id);
                cmd.Parameters.AddWithValue("$userPass", password);
			    MySqlDataReader dataReader = cmd.ExecuteReader();
			    while (dataReader.Read())
			    {
				    // doNotDecrypt is true only when the key date lies after today: a key dated
				    // two days ahead gives Days = -2 and true, a key dated today gives 0 and
				    // false.
				    DateTime today = _timeGetter.CurrentTime.Date;
				    string keyDateString = "" + dataReader["key_date"];
				    // The key date is read through its string form and parsed with the current
				    // culture, so that string must round-trip in the machine's culture.
				    DateTime keyDate = DateTime.Parse(keyDateString);
				    TimeSpan sinceKeyDate = today - keyDate;
				    doNotDecrypt = sinceKeyDate.Days < 0;
				    key = "" + dataReader["key_val"];
				    // Only the first row is used.
				    break;
			    }
			    dataReader.Close();
			    this.CloseConnection();

			    return key;
		    }
		    return key;
	    }

	    /// <summary>
	    /// Insert key to database
	    /// </summary>
	    /// <param name="custId">Customer id</param>
	    /// <param name="key">Encryted location key</param>
	    public int InsertKeyToDB(int custId, string key, string password, out string localKeyPart)
	    {
		    // The access date is the current day, while the stored key date comes from
		    // DatePickerTime, so the two can differ.
		    DateTime accessDate = _timeGetter.CurrentTime.Date;
		    DateTime keyDate = _timeGetter.DatePickerTime.Date;
		    DataTable table = ExecuteSPDataTable("keydata_db.insertKey", 
			    new MySqlParameter("$customerID", custId),
			    new MySqlParameter("$keyval", key),
			    new MySqlParameter("$keydate", keyDate),
			    new MySqlParameter("$accdate", accessDate),
			    new MySqlParameter("$userPass", password));
		    // The procedure must return at least one row: column 0 is the new key id and column 1
		    // the local key part; an empty table throws IndexOutOfRangeException here.
		    DataRow row = table.Rows[0];
		    localKeyPart = row[1].ToString();
		    return Convert.ToInt32(row[0]);
	    }

        #endregion register data query

        #region User_registrationn

        /// <summary>
        /// Returns the new customer id, or -1 when the connection cannot be opened or the licence
        /// limit is reached; any exception after the transaction starts rolls it back and is
        /// rethrown.
        /// </summary>
        public int CreateUser(string username, string password, string email, string name, string address1, string address2, string state, string country, int? companyId, string customerType, int adminId, string adminPass, string passwordHint)
        {
            int customerId = -1;
            MySqlTransaction trans = null;
            if (this.OpenConnection() == true)
            {
                try
                {
                    // The limit check runs before the transaction starts, on the same open
                    // connection.
                    if (CheckCompanyLimits(adminId, adminPass))
                    {
                        trans = _connection.BeginTransaction();
                        MySqlCommand cmd = new MySqlCommand();
                        cmd.Connection = _connection;
                        cmd.CommandText = "keydata_db.createUser";
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Spaces are removed before hashing, so "a b" and "ab" store the same
                        // hash.
                        password = password.Replace(" ", string.Empty);
                        password = MD5Encode(password);

                        cmd.Parameters.AddWithValue("$name", name);
                        cmd.Parameters.AddWithValue("$username", username);
                        cmd.Parameters.AddWithValue("$password", password);
                        cmd.Parameters.AddWithValue("$email", email);
                        cmd.Parameters.AddWithValue("$address1", address1);
                        cmd.Parameters.AddWithValue("$address2", address2);
                        cmd.Parameters.AddWithValue("$state", state);
                        cmd.Parameters.AddWithValue("$country", country);
                        // A missing company id is sent as database NULL rather than 0.
                        cmd.Parameters.Add("$companyId", MySqlDbType.Int32).Value = (!companyId.HasValue) ? DBNull.Value : (object)companyId.Value;
                        cmd.Parameters.AddWithValue("$customerType", customerType);
                        cmd.Parameters.AddWithValue("$customerStatus", string.Empty);
                        cmd.Parameters.AddWithValue("$adminId", adminId);
                        // A null admin password is sent as database NULL; this is the branch where
                        // no admin is creating the account.
                        cmd.Parameters.Add("$adminPass", MySqlDbType.VarString).Value = (adminPass == null) ? (object)DBNull.Value : adminPass;
                        cmd.Parameters.AddWithValue("$hint", passwordHint);
                        customerId = Convert.ToInt32(cmd.ExecuteScalar());
                        // Without an admin password, the new user's own id and hashed password
                        // take the admin's place for the FTP-limit call that follows.
                        if (adminPass == null)
                        {
                            adminId = customerId;
                            adminPass = password;
                        }
                        // Any customer type other than "f" counts as corporate for FTP limits, so
                        // "c", "a" and any unknown code all get the larger values.
                        SetUserFtpLimites(customerId, customerType != "f", trans, adminId, adminPass);
                        trans.Commit();
                    }
                    else
                    {
                        // The user sees the dialog and the method returns -1 without starting a
                        // transaction.
                        MessageBox.Show("User limit reached. Please buy more licences or remove existing user to create new user.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch
                {
                    // The transaction is null when the failure happened before BeginTransaction,
                    // for example inside CheckCompanyLimits.
                    if (trans != null)
                    {
                        trans.Rollback();
                    }
                    throw;
                }
                finally
                {
                    this.CloseConnection();
                }
            }
            return customerId;
        }

        /// <summary>
        /// Returns true, meaning a user may be added, when there is no admin (negative id or null
        /// password). With an admin, it counts only when the cached user is not Free and has a
        /// company; otherwise 0 users against a limit of 1 also gives true.
        /// </summary>
        private bool CheckCompanyLimits(int adminId, string password)
        {
            if (adminId < 0 || password == null)
            {
                return true;
            }
            int usersCount = 0;
            int limit = 1;
            MySqlCommand cmd = new MySqlCommand();
            cmd.Connection = _connection;
            if (_userData != null)
            {
                if ((_userData.Role != UserRole.Free) && _userData.CompanyId != null)
                {
                    cmd.CommandText = "keydata_db.getUsersCount";
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@companyId", _userData.CompanyId);
                    cmd.Parameters.AddWithValue("$adminId", adminId);
                    cmd.Parameters.AddWithValue("$adminPass", password);
                    // Example: 5 existing users and a licence count of 5 gives 5 < 5, false; 4
                    // users gives true.
                    usersCount = Convert.ToInt32(cmd.ExecuteScalar());

                    // The same command and parameters are reused, with only the procedure name
                    // swapped.
                    cmd.CommandText = "keydata_db.getLicenceCount";
                    limit = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }

            return usersCount < limit;
        }


        #region User_checking_in_database
        /// <summary>
        /// True only when the procedure returns exactly 1; no connection, a null result or any
        /// other count gives false.
        /// </summary>
        public bool IsUsernameExist(string username)
	    {
		    bool isFound = false;

		    if (this.OpenConnection() == true)
		    {
			    MySqlParameter p1 = new MySqlParameter("$username", username);
			    object count = ExecuteSPScalar("keydata_db.isUserNameExists", p1);
                if (count != null && Convert.ToInt32(count) == 1)
                {
                    isFound = true;
                }
                this.CloseConnection();
		    }
		    return isFound;
	    }
	    /// <summary>
	    /// Same rule as IsUsernameExist, applied to the email address.
	    /// </summary>
	    public bool IsEmailExist(string email)
	    {
		    bool isFound = false;

		    if (this.OpenConnection() == true)
		    {
			    MySqlParameter p1 = new MySqlParameter("$email", email);
			    object count = ExecuteSPScalar("keydata_db.isEmailExists", p1);
			    if (count != null && Convert.ToInt32(count) == 1)
			    {
				    isFound = true;
			    }
			    this.CloseConnection();
		    }
		    return isFound;
	    }
        #endregion User_checking_in_database


        #endregion


	    /// <summary>
	    /// Returns the affected row count, or -1 for an empty query or when the connection cannot
	    /// be opened. A null query throws NullReferenceException at the Equals call. The connection
	    /// is closed on success and on error before the exception is rethrown.
	    /// </summary>
	    public int ExecuteNonQuery(string query, params MySqlParameter[] args)
	    {
		    int result = -1;
		    if (!query.Equals(string.Empty) && this.OpenConnection())
		    {
				try
				{
					MySqlCommand command = new MySqlCommand(query, _connection);
					// The params array is null only when a caller passes null explicitly; omitting
					// arguments gives an empty array.
					if (args != null)
					{
						command.Parameters.AddRange(args);
					}
					result = command.ExecuteNonQuery();
					CloseConnection();
				}
				catch (Exception innerException)
				{
					CloseConnection();
					throw innerException;
				}
		    }
		    return result;
	    }

	    /// <summary>
	    /// Returns null for an empty query or a failed connection, which callers cannot tell apart
	    /// from a query that returns no rows.
	    /// </summary>
	    public object ExecuteScalar(string query)
	    {
		    object result = null;
		    if (!query.Equals(string.Empty) && this.OpenConnection())
		    {
				try
				{
					MySqlCommand command = new MySqlCommand(query, _connection);
					result = command.ExecuteScalar();
					CloseConnection();
				}
				catch (Exception innerException)
				{
					CloseConnection();
					throw innerException;
				}
		    }
		    return result;
	    }

	    /// <summary>
	    /// Unlike the two methods above, an empty query is not rejected here; a failed connection
	    /// gives an empty table.
	    /// </summary>
	    public DataTable ExecuteDataTable(string query)
	    {
		    DataTable table = new DataTable();
		    if (this.OpenConnection() == true)
		    {
				try
				{
					using (MySqlCommand cmd = new MySqlCommand(query, _connection))
					{
						using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
						{
							adapter.Fill(table);
						}
					}
					CloseConnection();
				}
				catch (Exception innerException)
				{
					CloseConnection();
					throw innerException;
				}
		    }
		    return table;
	    }

        /// <summary>
        /// Returns -1 when the scalar result is null and 0 otherwise, including when it is database
        /// NULL.
        /// </summary>
        public int UpdateSharingOptions(string customerId, string fileName, string sharingOption, string password)
        {
            object result = ExecuteSPScalar("keydata_db.updateSharingOptions", new MySqlParameter("$sharingOptions", sharingOption),
                new MySqlParameter("$userId", customerId),
                new MySqlParameter("$ftpFileName", fileName),
                new MySqlParameter("$userPass", password));
            if (result == null)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Update user password used to encrypt keys
        /// </summary>
        /// <param name="password">New password</param>
        /// <returns>error code. returns 0 if success. -1 if fail</returns>
        public int UpdateLocalDBPassword(int customerId, string password, string userPass)
        {
            // Success is judged only by a non-null scalar result: 0 for success, -1 otherwise.
            object result = ExecuteSPScalar("keydata_db.updateLocalPassword", 
                new MySqlParameter("$localPassword", password),
                new MySqlParameter("$userId", customerId),
                new MySqlParameter("$userPass", userPass));

            if (result != null)
            {
                return 0;
            }
	        return -1;
        }

        /// <summary>
        /// Update local user password to default
        /// </summary>
        /// <returns>error code. returns 0 if success. -1 if fail</returns>
        public int RestoreDeafulPassword(int customerId, string password)
        {
            // Same result rule as UpdateLocalDBPassword.
            object result = ExecuteSPScalar("keydata_db.resetLocalPassword",
                new MySqlParameter("$userId", customerId),
                new MySqlParameter("$userPass", password));

            if (result != null)
            {
                return 0;
            }
            return -1;
        }

		/// <summary>
		/// Each row becomes a ChooseUserData, with the login column copied; any NULL in customerId
		/// makes Convert.ToInt32 throw.
		/// </summary>
		public List<ChooseUserData> SelectUsers(int customerId, string password)
        {
            List<ChooseUserData> users = new List<ChooseUserData>();
	        DataTable table = ExecuteSPDataTable("keydata_db.getUsersToShare", 
                new MySqlParameter("$userId", customerId),
                new MySqlParameter("$userPass", password));
            foreach (DataRow row in table.Rows)
            {
                users.Add(new ChooseUserData
                {
                    Id = Convert.ToInt32(row["customerId"]),
                    Name = row["userName"].ToString(),
                    PublicKey = row["publicKey"].ToString(),
					Login = row["login"].ToString()
                });
            }
            return users;
        }

		/// <summary>
		/// Same mapping as SelectUsers, but the login field is left unset; the pattern is sent as
		/// given.
		/// </summary>
		public List<ChooseUserData> SelectSearchUsers(int customerId, string usernameLike, string password)
        {
            List<ChooseUserData> users = new List<ChooseUserData>();
	        DataTable table = ExecuteSPDataTable("keydata_db.getSearchUsers", 
                new MySqlParameter("$pattern", usernameLike),
                new MySqlParameter("$userId", customerId),
                new MySqlParameter("$userPass", password));
            foreach (DataRow row in table.Rows)
            {
                users.Add(new ChooseUserData
                {
                    Id = Convert.ToInt32(row["customerId"]),
                    Name = row["userName"].ToString(),
                    PublicKey = row["publicKey"].ToString()
                });
            }
            return users;
        }

	    /// <summary>
	    /// One procedure call per key and user pair: 3 keys and 4 users make 12 calls. The calls
	    /// are not wrapped in a transaction here, so an exception stops the loop after the pairs
	    /// already sent.
	    /// </summary>
	    public void SetSharedKeys(List<ChooseUserData> users, List<int> sharedKeys, int userId, string userPassword)
        {
            for (int i = 0, keysCount = sharedKeys.Count; i < keysCount; i++)
            {
                for (int j = 0, count = users.Count; j < count; j++)
                {
                    ExecuteSPNonQuery("keydata_db.createKeyToCustomer",
                        new MySqlParameter("$keyId", sharedKeys[i]),
                        new MySqlParameter("$customerId", users[j].Id),
                        new MySqlParameter("$userId", userId),
                        new MySqlParameter("$userPass", userPassword));
                }
            }
        }


        public void RemoveSharedItem(int keyId, int userId, string userPassword)
        {
            ExecuteSPNonQuery("`keydata_db`.`removeSharedItem`",
                new MySqlParameter("keyValue", keyId),
                new MySqlParameter("$userId", userId),
                new MySqlParameter("$userPass", userPassword));
        }


        /// <summary>
        /// The adapter is bound to the shared connection without opening it; a data adapter's Fill
        /// opens and closes a closed connection by itself.
        /// </summary>
        public MySqlDataAdapter PrepareAdapter(string selectStatement)
        {
            return new MySqlDataAdapter(selectStatement, this._connection);
        }

        public DataTable GetGroups(int companyId, int userId, string userPassword)
        {
            return ExecuteSPDataTable("keydata_db.getGroups", 
                new MySqlParameter("$compId", companyId),
                new MySqlParameter("$userId", userId),
                new MySqlParameter("$userPass", userPassword));
        }

        public DataTable getUserFtpLimites(int userId, string password)
        {
            return ExecuteSPDataTable("keydata_db.getUserFtpLimits", 
                new MySqlParameter("$userId", userId),
                new MySqlParameter("$userPass", password));
        }

        /// <summary>
        /// A negative customer id, such as the -1 from a failed creation, skips the call entirely.
        /// </summary>
        private void SetUserFtpLimites(int customerId, bool isCorporate, MySqlTransaction transaction, int adminId, string password)
        {
	        if (customerId < 0)
	        {
		        return;
	        }
            // The total goes to $p1, and the same per-type size value goes to both $p2 and $p3.
            ExecuteSPNonQuery("keydata_db.setFtpLimits", 
                new MySqlParameter("$p1", isCorporate ? CorporateFtpTolal : FreeFtpTotal),
                new MySqlParameter("$p2", isCorporate ? CorporateFtpUpDownSize : FreeFtpUpDownSize),
                new MySqlParameter("$p3", isCorporate ? CorporateFtpUpDownSize : FreeFtpUpDownSize), 
                new MySqlParameter("$userId", customerId),
                new MySqlParameter("$adminId", adminId),
                new MySqlParameter("$adminPass", password));
        }

        public void RemoveUserFromGroup(int userId, int groupId, int adminId, string adminPass)
        {
            ExecuteSPNonQuery("keydata_db.removeUserFromGroup", new MySqlParameter("$groupId", groupId), 
                new MySqlParameter("$userId", userId),
                 new MySqlParameter("$adminId", adminId),
                new MySqlParameter("$adminPass", adminPass));
        }

        public void AddUserToGroup(int userId, int groupId, int adminId, string adminPass)
        {
            ExecuteSPNonQuery("keydata_db.addUserToGroup", new MySqlParameter("$userId", userId), 
                new MySqlParameter("$groupId", groupId),
                new MySqlParameter("$adminId", adminId),
                new MySqlParameter("$adminPass", adminPass));
        }

        public void RemoveUser(int userId, int adminId, string adminPass)
        {
            ExecuteSPNonQuery("keydata_db.removeUser", new MySqlParameter("$userId", userId),
                new MySqlParameter("$adminId", adminId),
                new MySqlParameter("$adminPass", adminPass));
        }

        public void RemoveGroup(int groupId, int userId, string password)
        {
            ExecuteSPNonQuery("keydata_db.removeGroup", 
                new MySqlParameter("$groupId", groupId),
                new MySqlParameter("$userId", userId),
                new MySqlParameter("$userPassword", password));
        }

        public void RemoveShareRight(int sourceId, int destId, int adminId, string adminPass)
        {
            ExecuteSPNonQuery("keydata_db.removeShareRight", new MySqlParameter("$sourceId", sourceId), 
                new MySqlParameter("$destId", destId),
                new MySqlParameter("$adminId", adminId),
                new MySqlParameter("$adminPass", adminPass));
        }

        public void AddShareRight(int sourceId, int destId)
        {
            ExecuteSPNonQuery("keydata_db.addShareRight", new MySqlParameter("$sourceId", sourceId), new MySqlParameter("$destId", destId));
        }

        public void ClearChangePasswordFlag(int userId, string password)
        {
            ExecuteSPNonQuery("keydata_db.clearChangePassword", 
                new MySqlParameter("$userId", userId),
                new MySqlParameter("$userPass", password));
        }

        public void SetKeys(int userId, string publicKey, string privateKey, string password)
        {
            ExecuteSPNonQuery("keydata_db.setKeys", new MySqlParameter("$publicKey", publicKey),
                new MySqlParameter("$privateKey", privateKey),
                new MySqlParameter("$userId", userId),
                new MySqlParameter("$userPass", password));
        }

        public void UpdateCustomer(string name, string email, string address1, string address2, string state, string country, 
            int? companyId, int customerId, int adminId, string adminPass)
        {
            ExecuteSPNonQuery("keydata_db.updateUserData", 
                new MySqlParameter("$name", name),
                new MySqlParameter("$email", email),
                new MySqlParameter("$address1", address1),
                new MySqlParameter("$address2", address2),
                new MySqlParameter("$state", state),
                new MySqlParameter("$country", country),
                new MySqlParameter("$companyId", (!companyId.HasValue) ? DBNull.Value : (object)companyId.Value),
                new MySqlParameter("$userId", customerId),
                new MySqlParameter("$adminId", adminId),
                new MySqlParameter("$adminPass", adminPass));
        }

        /// <summary>
        /// Only the new password is MD5-hashed here; the admin password is passed through as given,
        /// so callers must supply it in the form the procedure expects.
        /// </summary>
        public void UpdatePassword(int customerId, string password, int adminId, string adminPass)
        {
            ExecuteSPNonQuery("keydata_db.updatePassword", new MySqlParameter("$newPassword", MD5Encode(password)),
                new MySqlParameter("$userId", customerId),
                new MySqlParameter("$adminId", adminId),
                new MySqlParameter("$adminPass", adminPass));
        }

        public void SetDivisionName(string newName, int divId)
        {
            ExecuteSPNonQuery("keydata_db.setDivisionName", new MySqlParameter("$newName", newName), 
                new MySqlParameter("$divId", divId));
        }

        public void SetDepartmentName(string newName, int depId)
        {
            ExecuteSPNonQuery("keydata_db.setDepartmentName", new MySqlParameter("$newName", newName), 
                new MySqlParameter("$depId", depId));
        }


        public void SetGroupName(string newName, int id, int adminId, string adminPassword)
        {
            ExecuteSPNonQuery("keydata_db.setGroupName",
                new MySqlParameter("$newName", newName),
                new MySqlParameter("$id", id),
                new MySqlParameter("$adminId", adminId),
                new MySqlParameter("$adminPass", adminPassword));
        }

        public object GetPrivateKey(int userId, string password)
        {
            return ExecuteSPScalar("keydata_db.getPrivateKey",
                new MySqlParameter("$userId", userId),
                new MySqlParameter("$userPass", password));
        }

        public object GetPublicKey(int userId, string password)
        {
            return ExecuteSPScalar("keydata_db.getPublicKey", 
                new MySqlParameter("$userId", userId),
                new MySqlParameter("$userPass", password));
        }

        /// <summary>
        /// Any exception gives 0, and a null scalar also converts to 0 through Convert.ToInt32.
        /// </summary>
        public int GetSharedKeysCount(int userId, string password)
        {
            object result = null;
            try
            {
                result = ExecuteSPScalar("keydata_db.getSharedKeysCount", null, true,
                    new MySqlParameter("$userId", userId), new MySqlParameter("$userPass", password));
            }
            catch
            {
                result = 0;
            }
            return Convert.ToInt32(result);
        }

	    public DataTable GetBusinessUserData(int customerId, int adminId, string adminPassword)
        {
	        return ExecuteSPDataTable("keydata_db.getBusinessUserData", 
                new MySqlParameter("$userId", customerId),
                new MySqlParameter("$adminId", adminId),
                new MySqlParameter("$adminPass", adminPassword));
        }

	    public DataTable GetUserGroups(int id, int adminId, string adminPassword)
        {
	        return ExecuteSPDataTable("keydata_db.getUserGroups", new MySqlParameter("$userId", id),
                new MySqlParameter("$adminId", adminId),
                new MySqlParameter("$adminPass", adminPassword));
        }

	    public DataTable GetDepartments(int companyId)
        {
            return ExecuteSPDataTable("keydata_db.getDepartments", new MySqlParameter("$companyId", companyId));
        }

	    public DataTable GetDivisions(int companyId)
        {
            return ExecuteSPDataTable("keydata_db.getDivisions", new MySqlParameter("$companyId", companyId));
        }

	    public DataTable GetUsersFromGroup(int groupId, int adminId, string password)
	    {
		    return ExecuteSPDataTable("keydata_db.getUsersFromGroup", 
                new MySqlParameter("$groupId", groupId),
                new MySqlParameter("$adminId", adminId),
                new MySqlParameter("$adminPass", password));
	    }

	    /// <summary>
	    /// Each row becomes a SharedByMeData; the id and owner id columns must not be NULL or
	    /// Convert.ToInt32 throws.
	    /// </summary>
	    public List<SharedByMeData> GetUserSharedKey(int userId, string password)
        {
            List<SharedByMeData> result = new List<SharedByMeData>();
            DataTable table = ExecuteSPDataTable("keydata_db.getUserSharedKeys", 
                new MySqlParameter("$ownerId", userId),
                new MySqlParameter("$userPass", password));
            foreach (DataRow row in table.Rows)
            {
                result.Add(new SharedByMeData
                {
                    Id = Convert.ToInt32(row["id"]),
                    Name = row["name"].ToString(),
                    OwnerId = Convert.ToInt32(row["ownerId"]),
                    Path = row["path"].ToString()
                });
            }
            return result;
        }

	    public List<SharedKeyData> GetSharedWithMe(int newOwnerId, string password)
        {
            List<SharedKeyData> result = new List<SharedKeyData>();
            DataTable table = ExecuteSPDataTable("keydata_db.getSharedWithMe", 
                new MySqlParameter("$newOwnerId", newOwnerId),
                new MySqlParameter("$userPass", password));
            foreach (DataRow row in table.Rows)
            {
                result.Add(new SharedKeyData
                {
                    OwnerName = GetStringOrNull(row[0]),
                    SharedRecordId = Convert.ToInt32(row[1]),
                    Pass = GetStringOrNull(row[2]),
                    KeyId = Convert.ToInt32(row[3]),
                    Path = GetStringOrNull(row[4]),
                    Crc = GetStringOrNull(row[5]),
                    NewOwnerId = Convert.ToInt32(row[6]),
                    FtpFileName = GetStringOrNull(row[7]),
                    OwnerId = Convert.ToInt32(row[8]),
                    OwnerLogin = GetStringOrNull(row["OwnerLogin"])
                });
            }
            return result;
        }

        public int CreateDivision(string name, int companyId)
        {
            // Returns the scalar from the procedure as the new division id; a null result converts
            // to 0.
            return Convert.ToInt32( ExecuteSPScalar("keydata_db.createDivision",
                new MySqlParameter("$divName", name), new MySqlParameter("$companyId", companyId)));
        }

        public int CreateDepartment(string name, int companyId)
        {
            // Calls the getDepartment procedure and returns its scalar as an int, with null giving
            // 0.
            return Convert.ToInt32(ExecuteSPScalar("keydata_db.getDepartment",
                new MySqlParameter("$depName", name), new MySqlParameter("$companyId", companyId)));
        }

        public void UpdateBusinessPart(int customerId, int depId, bool changePassword, int divId, int adminId, string adminPass)
        {
            ExecuteSPNonQuery("keydata_db.updateBusinessPart",
                new MySqlParameter("$userId", customerId),
                new MySqlParameter("$depId", depId),
                new MySqlParameter("$changePassword", changePassword),
                new MySqlParameter("$divId", divId),
                new MySqlParameter("$adminId", adminId),
                new MySqlParameter("$adminPass", adminPass));
        }

        public int CreateGroup(string name, int companyId, int adminId, string adminPass)
        {
            // The procedure's scalar result is returned as the new group id.
            return Convert.ToInt32(ExecuteSPScalar("keydata_db.createGroup",
                new MySqlParameter("$grName", name), 
                new MySqlParameter("$compId", companyId),
                new MySqlParameter("$adminId", adminId),
                new MySqlParameter("adminPass", adminPass)));
        }

        /// <summary>
        /// Opens the connection only when it is closed and closes it only in that case, so a
        /// caller's open connection is left open. The shared key insert and the optional
        /// restriction row share one transaction.
        /// </summary>
        public void CreateSharedKeyFull(int ownerId, string password, string key, string path, string crc, int newOwnerId, string ftpFileName, 
            string sharingOptions, DateTime date, string userPassword)
        {
            MySqlTransaction transaction = null;
            bool isConnClosed = (_connection.State != ConnectionState.Open);
            try
            {
                if (isConnClosed)
                {
                    _connection.Open();
                }
                transaction = _connection.BeginTransaction();
                int id = Convert.ToInt32(ExecuteSPScalar("keydata_db.createSharedKeyFull", transaction,
                            new MySqlParameter("$ownerId", ownerId),
                            new MySqlParameter("$password", password),
                            new MySqlParameter("$key", key),
                            new MySqlParameter("$path", path),
                            new MySqlParameter("$crc", crc),
                            new MySqlParameter("$newOwnerId", newOwnerId),
                            new MySqlParameter("$ftpFileName", ftpFileName),
                            new MySqlParameter("$userPass", userPassword)));
                
                // A null or empty sharing options string skips the restriction row, and only the
                // shared key is committed.
                if (!String.IsNullOrEmpty(sharingOptions))
                {
                    ExecuteSPNonQuery("keydata_db.createRestrictionOption", transaction,
                    new MySqlParameter("$keyId", id),
                    new MySqlParameter("$sharingOption", sharingOptions), 
                    new MySqlParameter("$dateValue", date),
                    new MySqlParameter("$userId", ownerId),
                    new MySqlParameter("$userPass", userPassword));
                }
                transaction.Commit();
            }
            catch (Exception exc)
            {
                // Errors are shown to the user and rolled back but not rethrown, so the caller
                // returns normally either way.
                MessageBox.Show(exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (transaction != null)
                {
                    transaction.Rollback();
                }
            }
            finally
            {
                if (isConnClosed)
                {
                    _connection.Close();
                }
            }
        }

        public DataTable getSharingRestrictions(int keyId, string password)
        {
            return ExecuteSPDataTable("keydata_db.getSharingRestrictions", new MySqlParameter("$keyId", keyId),
                new MySqlParameter("$userPass", password));
        }

        public void SetPhrase(int userId, string phrase, string password)
        {
            ExecuteSPNonQuery("keydata_db.setPhrase", new MySqlParameter("$userId", userId),
                new MySqlParameter("$phrase", phrase), new MySqlParameter("userPass", password));
        }

        public string GetPhrase(int userId, string password)
        {
            object phrase = ExecuteSPScalar("keydata_db.getPhrase", new MySqlParameter("$userId", userId),
                new MySqlParameter("$userPass", password));
            // Null, database NULL, an empty string and any non-string value all give null, because
            // "as string" yields null for non-strings.
            if (phrase == DBNull.Value || string.IsNullOrEmpty(phrase as string))
            {
                phrase = null;
            }
            // The method returns the MD5 hash of the stored phrase, not the phrase itself.
            return (phrase == null) ? null : MD5Encode(phrase.ToString());
        }

        public DataTable GetCoWorkers(int adminId, string password)
        {
            return ExecuteSPDataTable("getCoWorkers",
                new MySqlParameter("$adminId", adminId),
                new MySqlParameter("$adminPass", password));
        }

        /// <summary>
        /// The given random string is stored as the auto hash for this user name and password.
        /// </summary>
        public void SetAutoHash(string userName, string userPassword, string randomString)
        {
            ExecuteSPNonQuery("keydata_db.setAutoHash", new MySqlParameter("$userName", userName),
                new MySqlParameter("$userPass", userPassword), new MySqlParameter("$autoHash", randomString));
        }

        public string GetAutoHash(string userName, string userPassword)
        {
            // Database NULL and a null result both become null.
            return GetStringOrNull(ExecuteSPScalar("keydata_db.getAutoHash", new MySqlParameter("$userName", userName),
                new MySqlParameter("$userPass", userPassword)));
        }

        /// <summary>
        /// Null and DBNull become an empty string, unlike GetStringOrNull, which keeps them as
        /// null.
        /// </summary>
        public static string GetString(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return string.Empty;
            }
            return value.ToString();
        }

        public static string GetStringOrNull(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return null;
            }
            return value.ToString();
        }
        
        public void RemoveKey(int userId, string password, int keyId)
        {
            ExecuteSPNonQuery("keydata_db.removeKey", new MySqlParameter("$userId", userId), 
                new MySqlParameter("$userPass", password), new MySqlParameter("$keyId", keyId));
        }


        public string GetDecryptKey(int userId, string password, int keyId, string localKeyPart)
        {
            var key = ExecuteSPScalar("keydata_db.getDecryptKey", new MySqlParameter("$userId", userId), new MySqlParameter("$userPass", password),
                new MySqlParameter("$fileKeyId", keyId), new MySqlParameter("$localKeyPart", localKeyPart));
            // Null and database NULL both come back as null.
            return GetStringOrNull(key);
        }

        /// <summary>
        /// Each byte becomes the char with the same code, so 0x41 gives 'A' and a byte of 0xE9
        /// gives U+00E9; a null array gives null and an empty array gives an empty string.
        /// </summary>
        private static string ConvertArrayToString(byte[] array)
        {
            string value = null;
            if (array != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in array)
                {
                    sb.Append((char)b);
                }
                value = sb.ToString();
            }
            return value;
        }

        public void CopyFtpFiles(int sharedId, int ownerId, string fileName, int newOwnerId, string newOwnerPassword)
        {
            // As in CreateSharedKeyFull, the connection is opened only when closed and closed only
            // in that case.
            bool isConnClosed = (_connection.State != ConnectionState.Open);
            if (isConnClosed)
            {
                _connection.Open();
            }
            try
            {
                int rowCount = Convert.ToInt32(ExecuteSPScalar("keydata_db.copyFtpFiles", 
                    new MySqlParameter("$id", sharedId),
                    new MySqlParameter("$ownerId", ownerId),
                    new MySqlParameter("$fileName", fileName),
                    new MySqlParameter("$newOwnerId", newOwnerId),
                    new MySqlParameter("$newOwnerPass", newOwnerPassword)));
                // When the copy procedure reports exactly one row, the loop below polls every 250
                // ms until isFtpFileCopied returns 1; any other row count returns at once.
                if (rowCount == 1)
                {
                    while (Convert.ToInt32(ExecuteSPScalar("keydata_db.isFtpFileCopied", 
                        new MySqlParameter("$id", sharedId),
                        new MySqlParameter("$newOwnerId", newOwnerId),
                        new MySqlParameter("$newOwnerPass", newOwnerPassword))) != 1)
                    {
                        Thread.Sleep(250);
                        // DoEvents lets the window process messages between polls, so the
                        // interface keeps responding while this thread waits.
                        Application.DoEvents();
                    }
                }
            }
            finally
            {
                if (isConnClosed)
                {
                    _connection.Close();
                }
            }
        }

        public void SetKeySharingComplete(int sharedId, int newOwnerId, string newOwnerPassword)
        {
            // Marks the sharing record as complete on behalf of the new owner.
            ExecuteSPNonQuery("keydata_db.setKeySharingComplete", new MySqlParameter("$id", sharedId),
                new MySqlParameter("$newOwnerId", newOwnerId),
                new MySqlParameter("$newOwnerPass", newOwnerPassword));
        }

        public List<MessageData> GetNewMessages(int userId, string password)
        {
            var messages = new List<MessageData>();
            DataTable table = ExecuteSPDataTable("keydata_db.getNewMessages",
                new MySqlParameter("$userId", userId),
                new MySqlParameter("$userPass", password));
            // Each row gives the link id, the message text and the message id; NULL in either id
            // column makes Convert.ToInt32 throw.
            foreach (DataRow row in table.Rows)
            {
                messages.Add(new MessageData()
                {
                    LinkId = Convert.ToInt32(row["id"]),
                    Message = row["message"].ToString(),
                    MessageId = Convert.ToInt32(row["msgId"])
                });
            }
            return messages;
        }

        public void MarkMessageRead(int userId, string password, int messageRefId)
        {
            // The message reference id goes to the $m2uId parameter.
            ExecuteSPNonQuery("keydata_db.setMessageRead", 
                new MySqlParameter("$userId", userId), 
                new MySqlParameter("$userPass", password),
                new MySqlParameter("$m2uId", messageRefId));
        }

        public void ChangePassword(int userId, string password, string newPassword)
        {
            // Both passwords are passed as given, with no hashing here, unlike UpdatePassword.
            ExecuteSPNonQuery("keydata_db.changePassword", 
                new MySqlParameter("$userId", userId), 
                new MySqlParameter("$userPass", password),
                new MySqlParameter("$newUserPass", newPassword));

        }

        public int CreateUser(string userName, string password, string email, string name)
        {
            // Calls the same createUser procedure with a smaller parameter set; there is no
            // licence check or transaction, and spaces are not removed from the password before
            // hashing.
            int result = Convert.ToInt32(ExecuteSPScalar("keydata_db.createUser",
                new MySqlParameter("$userName", userName),
                new MySqlParameter("$userPass", MD5Encode(password)),
                new MySqlParameter("$email", email),
                new MySqlParameter("$realname", name)));

            // The new user is its own admin for the FTP-limit call and always gets the
            // non-corporate limits; a negative result skips that call.
            SetUserFtpLimites(result, false, null, result, MD5Encode(password));
            return result;
        }
    }
}
