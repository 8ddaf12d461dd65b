/*
 * Sits between a view interface and three stores: a remote database reached through DbConnect, an
 * FTP server, and a per-user local SQLite file. Login removes spaces from the password, has the
 * remote database fill User, and then runs the post-login steps. In those steps a background
 * thread builds the FTP connection and fills a shared file list, while the calling thread prepares
 * the local database and joins that thread when it needs the list. Encryption zips files, encrypts
 * them with a newly built key and records that key both remotely and locally. A time notifier
 * started in the constructor keeps the last UTC time, which is stamped on local records and used
 * when the local password is derived.
 */
using Connector.KeySharing;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using Utilities;
using WpfMessageBoxes;
using TextBox = System.Windows.Controls.TextBox;
using Microsoft.Win32;
using System.Diagnostics;


namespace ConnectCsharpToMysql
{
    class ProtectionController:ITimeGetter, WpfMessageBoxes.IProtectionController
    {
        /// <summary>
        /// Template database, copied from the startup folder when the user has no local database
        /// file and no FTP backup is downloaded in its place.
        /// </summary>
        private const string BlankDBName = "blank.oned";
        /// <summary>
        /// Padding source for GetKeys: when a key is shorter than 86 characters, only its first (86
        /// - length) characters are appended.
        /// </summary>
        private const string ConstantKey = "11740524966075632834816721075171200044742155916184721401687435236106110631532126023428720191113132372124521632462119727456";
        private const int LogCharsToShow = 8;
        /// <summary>
        /// Assigned to Sqlite.Password at the start of PrepareLocalDatabase, before the per-user
        /// local password is set up.
        /// </summary>
        private const string DefaultPassword = "cat8rat";
        /// <summary>
        /// Returned by PasswordHint whenever the stored hint is null or empty, and written back
        /// after a failed login.
        /// </summary>
        private const string DefaultHint = "Sorry, no hint on the current moment.";
        
        
        /// <summary>
        /// Logoff replaces this with a fresh UserData, so User returns a different object after
        /// logoff.
        /// </summary>
        private UserData _user = new UserData();
        private DBConnect _dbConnect;
        private SQLiteConnect _sqlite = new SQLiteConnect();
        private ILogger _logger;


        private IProtectionView _view;
        private Utilities.UtcTimeNotifier _timeGetter;
        /// <summary>
        /// Filled as the out argument of DbConnect.Login.
        /// </summary>
        private string _passwordHint = DefaultHint;
        /// <summary>
        /// Created anew on each login by PrepareFtpInBackground; it must have been started before
        /// CheckUserDbOnFtp joins it.
        /// </summary>
        private Thread _ftpThread;

        public bool IsLoggedIn { get; set; } = false;
        public UserData User { get { return _user; } }
        /// <summary>
        /// Assigned on the background thread in PrepareFtp, so it is only set once that thread has
        /// run.
        /// </summary>
        public FTPConnect FtpConnection { get; set; }
        public SQLiteConnect Sqlite { get { return _sqlite; } }
        public DBConnect DbConnect { get { return _dbConnect; } set { _dbConnect = value; } }

        /// <summary>
        /// The same name is used for the FTP backup, so Backup, Restore and RemoveBackup find the
        /// remote copy by it; user name "user1" gives "user1.oned".
        /// </summary>
        public string LocalDatabaseName { get { return _user.UserName + ".oned"; } }
        public string FullLocalDbName => Path.Combine(SQLiteConnect.GetDestFolder(), LocalDatabaseName);
        /// <summary>
        /// Asks the FTP server again on every read.
        /// </summary>
        public List<FileStruct> FtpFiles { get { return FtpConnection.GetFileList(); } }
        public string PasswordHint { get { return !string.IsNullOrEmpty(_passwordHint) ? _passwordHint : DefaultHint; } }

        private DateTime _lastUtcTime;
        /// <summary>
        /// Holds default(DateTime) until the notifier first calls UpdateTime.
        /// </summary>
        public DateTime CurrentTime { get { return _lastUtcTime; } }
        public DateTime DatePickerTime => _view.DatePickerTime;
        public ILogger Logger { get { return this._logger; } }

        public ProtectionController(ILogger logger, IProtectionView  view)
        {
            if (logger == null) throw new ArgumentNullException("logger");
            if (view == null) throw new ArgumentNullException("view");
            this._logger = logger;
            this._view = view;
            // Started here rather than at login, so CurrentTime is already updating before any
            // record is stamped.
            CreateTimer();
            
        }

        /// <summary>
        /// Does nothing unless the user is logged in and the local file exists; the finally block
        /// sets Sqlite.IsLoggedIn back to true even if Upload throws.
        /// </summary>
        public void Backup()
        {
            if (IsLoggedIn && IsLocaldbExists())
            {
                try
                {
                    Sqlite.IsLoggedIn = false;
                    List<string> files = new List<string>(1);
                    files.Add(FullLocalDbName);
                    _logger.AddLogMessage(Upload(files) ? "Local database backup finished" : "Local database backup failed");

                }
                finally
                {
                    Sqlite.IsLoggedIn = true;
                }
            }
        }

        /// <summary>
        /// Returns false when not logged in, when no backup exists or when the download fails;
        /// SingleOrDefault throws if two remote files share the name, and that exception leaves
        /// after finally has reset Sqlite.IsLoggedIn.
        /// </summary>
        public bool Restore()
        {
            bool result = false;
            if (IsLoggedIn)
            {
                try
                {
                    Sqlite.IsLoggedIn = false;
                    List<FileStruct> ftpFiles = FtpConnection.GetFileList();
                    FileStruct file = ftpFiles.SingleOrDefault(f => f.Name == LocalDatabaseName);
                    if (file != null)
                    {

                         // Writes over the local database file in place.
                         result = DownloadFile(LocalDatabaseName, FullLocalDbName);
                        // Set back before the view refresh below, so the view reads the restored
                        // file while logged in.
                        Sqlite.IsLoggedIn = true;
                        if (result)
                        {
                            System.Windows.Forms.Application.DoEvents();
                            _view.UpdateLocalDatabaseView();
                        }

                    }
                    else
                        _logger.AddLogMessage("Backup not found");
                }
                finally { Sqlite.IsLoggedIn = true; }
            }
            _logger.AddLogMessage(result ? "Local database was successfully restored." : "Local database restore failed.");
            return result;
        }

        /// <summary>
        /// Deletes the remote file named LocalDatabaseName; the FTP view is refreshed only when the
        /// delete succeeds.
        /// </summary>
        public void RemoveBackup()
        {
            var ftpFiles = FtpConnection.GetFileList();
            FileStruct fromFtp = ftpFiles.SingleOrDefault(f => f.Name == LocalDatabaseName);
            if (fromFtp != null)
            {
                List<string> list = new List<string>(1);
                list.Add(fromFtp.Name);
                var removed = DeleteFtpFiles(list);
                var log = "";
                if (removed)
                {
                    log = "Backup was removed successfully.";
                    _view.UpdateFtpView();
                }
                else
                    log = "Some error occured during backup removal.";
                _logger.AddLogMessage(log);
            }
            else
                _logger.AddLogMessage("Backup not found");
        }

        /// <summary>
        /// The view's CheckUploadFile is wrapped as a CheckFile delegate and handed to the FTP
        /// layer with the progress callbacks; a non-empty error string means the upload failed.
        /// </summary>
        public bool Upload(IList<string> files)
        {
            bool result = false;
            if (!IsLoggedIn)
                _view.ShowError("You must be logged in before Upload....");
            else
            {
                string error;

                error = FtpConnection.UploadFiles(files,new CheckFile(_view.CheckUploadFile), _view.UpdateUploadProgress, _view.HideProgressControls);

                if (!string.IsNullOrEmpty(error))
                    _view.ShowError(error);
                else
                {
                    _view.UpdateFtpView();
                    _logger.AddLogMessage("Updating available percentage");
                    _view.ShowFtpAvailableSpace();
                    _logger.AddLogMessage("Upload Complete ");
                    System.Windows.Forms.Application.DoEvents();
                    result = true;

                }
                // Reset after every upload attempt made while logged in, success or error, so a
                // stop request does not carry over into the next transfer.
                FtpConnection.StopFtp = false;
            }
            return result;
        }

        /// <summary>
        /// Files the user declines to overwrite are skipped; the result of each download is not
        /// checked, and "Download Complete" is logged either way.
        /// </summary>
        public void Download(List<string> fileNames, string destinationPath)
        {
            if (!IsLoggedIn)
            {
                _view.ShowError("You must be logged in before Download....");
                return;
            }
            string fileName = "";
            for(int i=0;i<fileNames.Count;i++)
            {
                fileName = fileNames[i];
                if (CheckDownloadFile(fileName, destinationPath))
                {
                    string destFileName = Path.Combine(destinationPath, fileName);
                    DownloadFile(fileName, destFileName);
                }
            }
            _view.UpdateFilesView();
            _logger.AddLogMessage("Download Complete");
            System.Windows.Forms.Application.DoEvents();
            FtpConnection.StopFtp = false;
        }


        
        /// <summary>
        /// Runs synchronously and returns the FTP layer's result; the log lines use localFileName,
        /// so they show the full local path.
        /// </summary>
        public bool DownloadFile(string fileName,string localFileName)
        {
            string state = "Downloading " + fileName;
            _logger.AddLogMessage(state,false);
            bool isDownloaded = FtpConnection.Download(fileName, localFileName, _view.UpdateDownloadProgress, _view.HideProgressControls);
            state = isDownloaded ? "Downloaded " + localFileName : "Download of " + localFileName + " failed";
            _logger.AddLogMessage(state,false);
            System.Windows.Forms.Application.DoEvents();
            return isDownloaded;
        }

        /// <summary>
        /// The &amp;= keeps deleting after a failure, so the result is true only if every delete
        /// succeeded; an empty list gives true.
        /// </summary>
        public bool DeleteFtpFiles(List<string> files)
        {
            bool isDeleted = true;
            foreach (string file in files)
            {
                isDeleted &= FtpConnection.Delete(file, _view.UpdateUploadProgress, _view.HideProgressControls);
            }
            return isDeleted;
        }

        /// <summary>
        /// Only an explicit No skips the file: a null answer (dialog closed) counts as overwrite,
        /// and a missing file never prompts.
        /// </summary>
        public bool CheckDownloadFile(string file, string destinationPath)
        {
            bool result = true;
            file = Path.Combine(destinationPath, file);
            if (File.Exists(file))
            {

                bool? overwriteDecision = _view.ShowYNWarning(string.Format("Do you want to Overwrite the file: {0}", file));
                if (overwriteDecision != null && !overwriteDecision.Value)
                {
                    result = false;
                }

            }
            return result;

        }

        /// <summary>
        /// Order: zip, encrypt into zipFileName + ".onef", delete the plain zip, store the key
        /// remotely, then record it locally; "a.zip" becomes "a.zip.onef". If GetKeys fails,
        /// nothing is written.
        /// </summary>
        public void EncryptFiles(List<string> files, string zipFileName)
        {
            string key;
            if (GetKeys(out key))
            {
         
                FileOperations.ZipFiles(zipFileName, files);
              
                _logger.AddLogMessage("File select : " + zipFileName);
                System.Windows.Forms.Application.DoEvents();
       
                string encryptedFile = zipFileName + ".onef";

                _logger.AddLogMessage(string.Format("Creating {0} using key *****", encryptedFile));
                AESEncryption.EncryptFile(zipFileName, encryptedFile, key);
 
                File.Delete(zipFileName);
              
                string updatedKey;
      
                // The remote call returns the new key id and an updated key string; the local
                // record stores that updated string, not the raw key.
                int keyId = DbConnect.InsertKeyToDB(User.CustomerId, key, User.Password,out updatedKey);


                // CurrentTime and the view's picked date are stored with the record.
                Sqlite.Insert(_user.CustomerId.ToString(), updatedKey, keyId, encryptedFile, CurrentTime,_view.DatePickerTime);
                _view.UpdateLocalDatabaseView();
                _view.UpdateFilesView();
                _logger.AddLogMessage("Encryption complete",false);
            }
        }

        /// <summary>
        /// The key is MD5Encode of 14 random characters followed by those characters, then cut or
        /// padded to exactly 86; if the hash is 32 characters, 32 + 14 = 46, and 40 characters of
        /// ConstantKey are appended. Callers should use key only when this returns true.
        /// </summary>
        public bool GetKeys(out string key)
        {
            bool isOk = true;
            key = null;
            try
            {
                _logger.AddLogMessage("Getting Key ......");
                System.Windows.Forms.Application.DoEvents();
             
                String chars = GenerateRandom(14);
     
                string firstBit = DBConnect.MD5Encode(chars);
  
                key = firstBit + chars;
       
                key = key != null && key.Length > 86 ? key.Substring(0, 86) : key + ConstantKey.Substring(0, 86 - key.Length);
                if (key == null || key.Length < 86)
                {
                    _view.ShowError("Key generation error.");
                    _logger.AddLogMessage("Getting Key failed");
                    isOk = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the external random generator, is shown and
                // logged, and makes the method return false.
                _view.ShowError("There was an error while getting key. Check log for more details");
               
                _logger.AddLogMessage("Exception: " + ex.Message);
                isOk = false;
            }
            return isOk;

        }

        public bool IsLocaldbExists()
        {
            string destDir = SQLiteConnect.GetDestFolder();
            return File.Exists(Path.Combine(destDir, LocalDatabaseName));
        }

        /// <summary>
        /// Runs during login; any exception marks the local database logged out and returns false,
        /// which PostLoginActions passes on to Login.
        /// </summary>
        public bool PrepareLocalDatabase(List<FileStruct> ftpFiles)
        {
            bool result = true;
            
            try
            {
                Sqlite.Password = DefaultPassword;
                AppDomain.CurrentDomain.SetData("DataDirectory", SQLiteConnect.GetDestFolder());
                bool toCreateNewLocalDb = false;
            
                Sqlite.UserName = User.UserName;
                
                // A blank database is copied only when there is no local file and CheckUserDbOnFtp
                // returns false, meaning no backup was found, the user declined it or its download
                // failed.
                if (!IsLocaldbExists())
                if (!CheckUserDbOnFtp(ftpFiles))
                {
                    CopyLocalDBToCurrentUserDocuments();
                    toCreateNewLocalDb = true;
                }
                // A freshly copied blank database forces a new local password; otherwise one is
                // generated only when the user has no stored auto-hash.
                CheckLocalDbPassword(toCreateNewLocalDb);
               
                UpdateLocalDBPasswordsetting();
                Sqlite.IsLoggedIn = true;
                _view.UpdateLocalDatabaseView();
                // Runs last, after the local database is logged in and shown.
                ExtractOldLogMessages();
            }
            catch 
            {
                result = false;
                Sqlite.IsLoggedIn = false;
                _view.ShowError("Problems initializing local database. Please try again and if the problem persist, please contact support service.");
            }
            return result;
        }

        private void UpdateLocalDBPasswordsetting()
        {
            _view.SetCurrentDbName(LocalDatabaseName);
            Sqlite.PrepareLocalDBConnectionString(User.UserName, this.DbConnect, User.RealPassword, CurrentTime);
        }

        /// <summary>
        /// A missing template copies nothing and raises no error; copy failures are only shown.
        /// </summary>
        private void CopyLocalDBToCurrentUserDocuments()
        {
            string blankDbPath = Path.Combine(System.Windows.Forms.Application.StartupPath, BlankDBName);
            try
            {
               
                if (File.Exists(blankDbPath))
                    File.Copy(blankDbPath, FullLocalDbName, true);
            }
            catch (Exception ex)
            {
                _view.ShowError(ex.Message, "Copy database error");
            }
        }
        
        /// <summary>
        /// Returns true only when a backup is found, the user chooses Yes and the download
        /// succeeds; the lock is the one PrepareFtp holds while it fills the list.
        /// </summary>
        private bool CheckUserDbOnFtp(IList<FileStruct> ftpFiles)
        {
            var result = false;
            // The FTP thread fills the list and connects; wait for it, so the list is complete.
            _ftpThread.Join();
            lock (ftpFiles)
                foreach (FileStruct file in ftpFiles)
                    if (file.Name == LocalDatabaseName)
                    {
                        bool? downloadFromFtp = _view.ShowYNWarning("Your FTP folder contains backup of the local database.\r\nChoose Yes - download database from FTP server,\r\nNo - start with blank database", "Local Database found on FTP");
                        if (downloadFromFtp !=null && downloadFromFtp.Value)
                            result = DownloadFile(file.Name, FullLocalDbName);
                        break;
                    }
            return result;
        }

        /// <summary>
        /// The current auto-hash is passed on, so a new remote hash is made only when none is
        /// stored.
        /// </summary>
        private void CheckLocalDbPassword(bool forceSqlitePassword)
        {
            string autoHash = User.AutoHash;
             if (forceSqlitePassword || string.IsNullOrEmpty(autoHash)) 
                 AutoGenerateLocalPassword(autoHash);
        }


        private  void AutoGenerateLocalPassword()
        {
            AutoGenerateLocalPassword(null);
        }

        /// <summary>
        /// With no auto-hash, it stores the MD5 of the real password and the SHA1 of 30 random
        /// characters remotely; in every case it then derives a password from user name, real
        /// password and CurrentTime and sets it on the local database.
        /// </summary>
        private void AutoGenerateLocalPassword(string autoHash)
        {
            string userName = _user.UserName;
            string realPassword = _user.RealPassword;

            if (string.IsNullOrEmpty(autoHash))
            {
                string hash = DBConnect.MD5Encode(realPassword);
                string code = GenerateRandom();
                code = DBConnect.SHA1Encode(code);
                DbConnect.SetAutoHash(userName, hash, code);
            }
            string newPassword = Sqlite.GetPassword(userName, realPassword, CurrentTime);
            Sqlite.ChangePassword(newPassword);
        }


        


        public string GenerateRandom()
        {
            return GenerateRandom(30);
        }

        /// <summary>
        /// The random text is whatever SQLiteConnect.ExecuteApplication returns for running
        /// RndGenerator.exe with the block size as its argument.
        /// </summary>
        public string GenerateRandom(int blockSize)
        {
            return SQLiteConnect.ExecuteApplication("RndGenerator.exe", blockSize.ToString());
        }

        /// <summary>
        /// Runs the remote query on a new thread so login does not wait on it; the view is
        /// therefore called from that thread.
        /// </summary>
        public void CheckNewMessages()
        {
            Thread thread = new Thread(CheckNewMessagesThread);

            thread.Start();
        }

        private void CheckNewMessagesThread()
        {
            var msgList = this.DbConnect.GetNewMessages(_user.CustomerId, _user.Password);
            if (msgList.Count > 0) 
            { 
            // The break means only the first new message is logged and shown per check.
            foreach(MessageData msg in msgList) {
                    this._logger.AddLogMessage("Message received: \r\n ----Start -----\r\n" + msg.Message + "\r\n------End-----");
                    _view.ShowMessage(msg);
                    break;
                }
            }
        }
        

        /// <summary>
        /// Takes object so the view can pass its item; anything that is not MessageData is ignored.
        /// </summary>
        public void MarkMessageRead(object msg)
        {
            var msgData = msg as MessageData;
            if (msgData != null)
            {
                DbConnect.MarkMessageRead(_user.CustomerId, _user.Password, msgData.LinkId);
            }
            
        }

        private void ExtractOldLogMessages()
        {
            List<LogMessageData> list = Sqlite.ExtractLogMessages();
            foreach (var logMessageData in list)
            {
                // Format gives day, abbreviated month, year and 24-hour time, followed by the
                // literal text UTC.
                var dateTimeAsString = logMessageData.Date.ToString("dd MMM yyyy, HH:mm:ss UTC");
                _view.AddToVisualLog(dateTimeAsString + " - " + logMessageData.Text, true);
            } 
        
        }

        

        /// <summary>
        /// If already logged in, the remote login is skipped and the post-login steps run again; a
        /// failed login shows an error and leaves a usable hint.
        /// </summary>
        public bool Login(string userLogin, string password)
        {
            this._logger.AddLogMessage("Logging in ......", false);
            if (!IsLoggedIn)
            {
                // Empty user name or password skips the remote call, so IsLoggedIn stays false.
                if (userLogin.Length > 0 && password.Length > 0)
                {


                    // "red fox runs" becomes "redfoxruns".
                    password = PreprocessPassword(password);
                    
                    DbConnect.Login(userLogin, password, this.User, out _passwordHint);

                    // Remote calls use the MD5 hash in User.Password; the cleaned text is kept in
                    // RealPassword for local password derivation and old-password checks.
                    User.Password = DBConnect.MD5Encode(password);
                    User.RealPassword = password;
                    // Success is judged only by DbConnect.Login having filled a positive
                    // CustomerId.
                    IsLoggedIn = User.CustomerId > 0 ;
                }
            }
            if (IsLoggedIn)
            {
                // A failed local database setup turns the login back into a failure.
                IsLoggedIn = PostLoginActions(password);
                if (IsLoggedIn) { 
                this._logger.AddLogMessage("Logged in", false);
                    CheckNewMessages();
                }
            }
            else
            {
                this._logger.AddLogMessage("Not Valid Id/Password");
                _view.ShowError("User name and/or password is invalid.");
                if (string.IsNullOrEmpty(_passwordHint)) _passwordHint = DefaultHint;
            }
            return IsLoggedIn;
        }

        /// <summary>
        /// Removes only space characters; tabs and other whitespace remain.
        /// </summary>
        public string PreprocessPassword(string password)
        {
            return password.Replace(" ", String.Empty);
        }

        private void CreateTimer()
        {
            if(_timeGetter == null)
            {
                this._timeGetter = new UtcTimeNotifier(UpdateTime);
                _timeGetter.Start();
            }
        }

        /// <summary>
        /// Called by the notifier, on whatever thread it uses.
        /// </summary>
        private void UpdateTime(DateTime value)
        {
            _lastUtcTime = value;
            _view.UpdateTime(value);
        }

        
        /// <summary>
        /// The FTP thread is started before the local database is prepared so the two overlap;
        /// ftpFiles is the list both sides share.
        /// </summary>
        bool PostLoginActions(string password)
        {
            
            bool result = true;
            if (User.ChangePassword)
            {
                _view.ChangePassword();
            }
            List<FileStruct> ftpFiles = new List<FileStruct>();
            UpdateRegistry();
            PrepareFtpInBackground(ftpFiles);
             
            result = PrepareLocalDatabase(ftpFiles);
            _view.PrepareControlsAfterLogin();
            _view.CheckNewSharedFiles();
            return result;
        }

        /// <summary>
        /// Writes under HKEY_LOCAL_MACHINE; missing key or missing rights is only traced and does
        /// not affect login.
        /// </summary>
        void UpdateRegistry()
        {
            try
            {
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("Software\\ObriDor", true);
                if (registryKey != null)
                {
                    registryKey.SetValue("LoggedIn", 1);
                    registryKey.Close();
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Returns null when nothing is stored (null or DBNull), the Base64-decoded bytes when
        /// decrypt is true, and an empty array when it is false.
        /// </summary>
        public byte[] GetPrivateKey(bool decrypt)
        {
            object keyobj = this.DbConnect.GetPrivateKey(User.CustomerId, User.Password);
            byte[] keyBytes = null;

            if (keyobj == DBNull.Value)
                keyobj = null;

            if ((keyobj != null) && (decrypt!=false))
            {
                keyBytes = Convert.FromBase64String(keyobj.ToString());
            }
            else if(keyobj!=null)
            {
                keyBytes = new byte[] { };
            }
            return keyBytes;
        }
        

        private void PrepareFtpInBackground(List<FileStruct> ftpFiles)
        {
            _ftpThread = new Thread(PrepareFtp);
            _ftpThread.Start(ftpFiles);
        }

        /// <summary>
        /// Holds the list lock for the whole setup, so CheckUserDbOnFtp cannot read the list until
        /// the connection exists and limits are applied.
        /// </summary>
        private void PrepareFtp(object data)
        {
            List<FileStruct> ftpFiles = (List<FileStruct>)data;
            lock (ftpFiles)
            {
               
                var ftpAddress = MySqlConnect.GetServerAddress("ftp");



                // The FTP login uses the user name and the hashed password, and the connection
                // logs through the controller's logger.
                this.FtpConnection = new FTPConnect(ftpAddress, this._user.UserName, this._user.Password, _logger.AddLogMessage);

                _view.ShowFtpAvailableSpace();

                GetFtpLimits();


                _view.UpdateFtpView(ftpFiles);
            }
        }

        /// <summary>
        /// Only the first row is read, and each limit is applied only when its column is not null
        /// or DBNull; upload and download limits go to both User and the connection, total space
        /// only to the connection.
        /// </summary>
        private void GetFtpLimits()
        {
            DataTable table = DbConnect.getUserFtpLimites(User.CustomerId, User.Password);
            if (table!=null && table.Rows.Count > 0)
            {
                object allocatedSpace = table.Rows[0]["FtpAllocatedSpace"];
                object maxUpload = table.Rows[0]["FtpMaxUpload"];
                object maxDownload = table.Rows[0]["FtpMaxDownload"];
                if (allocatedSpace!=null && allocatedSpace !=DBNull.Value)
                {
                    FtpConnection.MaxTotal = Convert.ToInt32(allocatedSpace);
                }
                if (maxUpload != null && maxUpload != DBNull.Value)
                {
                    User.MaxUpload = FtpConnection.MaxUpload = Convert.ToInt32(maxUpload);
                }
                if (maxDownload != null && maxDownload != DBNull.Value)
                {
                    User.MaxDownload = FtpConnection.MaxDownload = Convert.ToInt32(maxDownload);
                }
            }
        }

        /// <summary>
        /// Clears user and login state; FtpConnection, DbConnect and the time notifier are left as
        /// they are.
        /// </summary>
        public void Logoff()
        {
                _user = new UserData();
                _logger.Flush();
                Sqlite.IsLoggedIn = false;
                IsLoggedIn = false;

        }

        

        /// <summary>
        /// The incoming path is overwritten in both branches; null means the dialog was cancelled.
        /// </summary>
        private string AskForNewPath(string filePath)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.SelectedPath = SQLiteConnect.GetDestFolder();
            
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                filePath = dialog.SelectedPath;
            }
            else
                filePath = null;
            return filePath;
        }

        /// <summary>
        /// Cancelling the folder dialog stops before any change; otherwise the key is decrypted,
        /// both databases are updated, the file is optionally downloaded and the share is marked
        /// complete, in that order.
        /// </summary>
        public void DownloadSharedWithMe(SharedKeyData keyData)
        {
            string fileName = keyData.Path;
            var directory = Path.GetDirectoryName(fileName);
            directory = AskForNewPath(directory);
            if (directory == null) return;
            fileName = Path.Combine(directory, Path.GetFileName(fileName));
            string key;
            DecryptKeys(keyData, out key);
            UpdateDataBasesAfterInsert(keyData, fileName, key);
            CopyFileIntoLocalStorage(keyData, fileName);
              this._dbConnect.SetKeySharingComplete(keyData.SharedRecordId,User.CustomerId,User.Password);
        }

        private void UpdateDataBasesAfterInsert(SharedKeyData keyData, string fileName, string key)
        {
            var pass = User.Password;
            var data = this._dbConnect.getSharingRestrictions(keyData.SharedRecordId, pass);
            // key is reused as the out argument: the decrypted key goes in and the updated key
            // comes back, and the updated one is stored locally.
            var keyId = this._dbConnect.InsertKeyToDB(User.CustomerId, key, pass, out key);
            var resultId = this.Sqlite.Insert(keyData.NewOwnerId.ToString(), key, keyId, fileName, keyData.Crc, CurrentTime, CurrentTime);
            foreach(DataRow dr in data.Rows)
            {
                // Each remote sharing restriction row is copied to the local record just inserted.
                this.Sqlite.InsertRestriction(resultId, dr["sharingOption"].ToString(), Convert.ToDateTime(dr["dateValue"]) );
            }
            this._dbConnect.CopyFtpFiles(keyData.SharedRecordId, keyData.OwnerId, keyData.FtpFileName, keyData.NewOwnerId, pass);
        }

        /// <summary>
        /// keyData.Pass is Base64 RSA ciphertext decrypted with the stored private key blob; false
        /// selects PKCS#1 v1.5 padding instead of OAEP. With no stored private key, GetPrivateKey
        /// returns null and the import throws.
        /// </summary>
        private void DecryptKeys(SharedKeyData keyData, out string key)
        {
            string passKey = keyData.Pass;
            RSACryptoServiceProvider rsaClient = new RSACryptoServiceProvider();
            byte[] keyBytes = Convert.FromBase64String(passKey);
            byte[] privKey = GetPrivateKey(true);
            rsaClient.ImportCspBlob(privKey);
            byte[] decodedKey = rsaClient.Decrypt(keyBytes, false);
            key = Encoding.UTF8.GetString(decodedKey);
        }

        /// <summary>
        /// A stored per-customer answer skips the dialog; null means none is stored, and the answer
        /// is saved only when the user ticks the store option.
        /// </summary>
        private void CopyFileIntoLocalStorage(SharedKeyData keyData, string fileName)
        {
            var answer = Sqlite.GetIsDownloadItem(User.CustomerId);
            if (answer == null)
            {
               var win = new AskToDownloadFileWindow();
                win.Owner=_view as System.Windows.Window ;
                answer = win.ShowDialog() == true;
                if (win.IsStoreAnswer)
                {
                    Sqlite.SetIsDownloadItem(_user.CustomerId, win.DialogResult == true);
                }
            }
            if (answer.Value)
            {
                DownloadFile(keyData.FtpFileName, fileName);
                }

            }
        /// <summary>
        /// The field is cleared after closing, so a second call does nothing.
        /// </summary>
        internal void Dispose()
        {
           if(_timeGetter!=null)
            {
                _timeGetter.Close();
                _timeGetter = null;
                
            }
           
        }

        /// <summary>
        /// Validation errors are shown and return false; otherwise the result comes from
        /// SetNewPassword.
        /// </summary>
        public bool ChangePassword(string old, string new1, string new2, bool isGraphical)
        {
            bool result = true;
            string error;
            if (!VerifyPassword(old, new1, new2, isGraphical, result, out error))
            {
                _view.ShowError(error);
                result = false;
            }
            else
            {
                result = SetNewPassword(new1);
            }
            return result;

        }

        /// <summary>
        /// The remote password changes first, then the User fields, then the local password is
        /// regenerated; on any exception it tries to set the remote password back to the old hash
        /// and restore the fields, and a failed revert is swallowed.
        /// </summary>
        private bool SetNewPassword(string newPassword)
        {
            bool result = false;

            newPassword = PreprocessPassword(newPassword);
            string oldPassword = User.Password;
            string oldRealPassword = User.RealPassword;
            try
            {
                string newComplexHash = DBConnect.MD5Encode(newPassword);
     
                DbConnect.ChangePassword(User.CustomerId, oldPassword, newComplexHash);
                User.RealPassword = newPassword;
                User.Password = newComplexHash;
                CheckLocalDbPassword(true);
                result = true;
                
                
            }
            catch
            {
                _view.ShowError("Error during password change. Password wasn't changed");
                try
                {
                    DbConnect.ChangePassword(User.CustomerId, DBConnect.MD5Encode(newPassword), oldPassword);
                    User.Password= oldPassword;
                    User.RealPassword = oldRealPassword;
                }
                catch
                {
                    
                }

            }

            return result;
        }

        /// <summary>
        /// Checks run in order and only the first failure is reported; with none, the incoming
        /// result is returned unchanged. The old password is compared after space removal.
        /// </summary>
        private bool VerifyPassword(string old, string new1, string new2,bool isGraphical, bool result, out string error)
        {
            error = null;
            if (new1 != new2)
            {
                error = "Passwords doesn't match";
                result = false;
            }
            else if (PreprocessPassword(old) != User.RealPassword)
            {
                error = "Old password is wrong";
                result = false;
            }
            else if(!isGraphical && !CheckComplexity(new1))
            {
                error = "You should have at least 4 words in the password";
                result = false;
            }
            else if(isGraphical && new1.Length==0)
            {
                error = "New password cannot be empty";
                result = false;
            }
            return result;

        }

        /// <summary>
        /// Runs of spaces collapse to one before counting; "  a  b c   d " becomes "a b c d", four
        /// words, so it passes. Tabs do not separate words.
        /// </summary>
        private bool CheckComplexity(string new1)
        {
            new1 = new1.Trim();
            int index = -1;
            do
            {
                new1=new1.Replace("  ", " ");
                index = new1.IndexOf("  ");
            }while(index >=0);
            
            return new1.Split(' ').Length >=4;
        }

        /// <summary>
        /// The locally stored key and key id for the file go to the remote database, which also
        /// sets doNotDecrypt through GetKeyFromDB.
        /// </summary>
        public string GetDecryptedKey(ref string code, ref string codePhrase, string fileName, out bool doNotDecrypt)
        {
            string key = Sqlite.GetDecryptKey(User.CustomerId.ToString(), fileName);

            int id = Sqlite.GetKeyIdForFile(User.CustomerId.ToString(), fileName);
            DbConnect.GetKeyFromDB(User.CustomerId, id, out doNotDecrypt, User.Password);
            return DbConnect.GetDecryptKey(User.CustomerId, User.Password, id, key);
        }

        public void NotifySharedFiles(bool show)
        {
            _view.NotifySharedFiles(show);
        }

        /// <summary>
        /// Base64-encoded before storage, matching the decoding in GetPrivateKey.
        /// </summary>
        public void SaveKeys(string publicKey, byte[] keyData)
        {
            string b64Private = Convert.ToBase64String(keyData);
            DbConnect.SetKeys(User.CustomerId, publicKey, b64Private, User.Password);
        }

        internal void GeneratePassPhrase()
        {
            string phrase = GenerateRandom(12);
            DbConnect.SetPhrase(User.CustomerId, phrase, User.Password);
        }
    }
}
