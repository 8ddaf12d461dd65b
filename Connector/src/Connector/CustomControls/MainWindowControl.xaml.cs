/*
 * Backs the main window's WPF control, which ties a local file browser, a list of remote FTP files
 * and a list of local database records to a shared controller. Selection in the file view drives
 * which actions are offered: the `.onef` extension splits files into encrypted ones, which can be
 * uploaded, decrypted or shared, and all others, which can be encrypted. Long operations run
 * through a background-operation window, and UI updates from other threads go through the matching
 * dispatcher. A separate checker, created in the constructor and started only after login, polls
 * for keys shared with the user. Logoff stops it and clears the views.
 */
using Connector.KeySharing;
using LogicNP.FileViewControl;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Utilities;
using Utilities.Structures;
using Application = System.Windows.Forms.Application;
using Color = System.Windows.Media.Color;
using ColorAnimation = System.Windows.Media.Animation.ColorAnimation;
using ListView = System.Windows.Controls.ListView;
using MessageBox = System.Windows.MessageBox;
using ProgressBar = System.Windows.Controls.ProgressBar;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace Connector.CustomControls
{
    /// <summary>
    /// Interaction logic for MainWindowControl.xaml
    /// </summary>
    public partial class MainWindowControl
    {
        /// <summary>
        /// The three list names are the values `_currListView` can take; `RemoveClicked` switches
        /// on them to decide what the Remove action deletes.
        /// </summary>
        private const string ListNameLocalFiles = "LocalFilesView";
        private const string ListNameFtpFiles = "RemoteFileListView";
        private const string ListNameLocalDb = "LocalDBListView";
        /// <summary>
        /// Cached result of the last `UpdateLocalDatabaseView` call; `DeleteLocalEntries` searches
        /// this list instead of querying the database again.
        /// </summary>
        private List<LocalDBFileEntry> _listLocalDB;
        /// <summary>
        /// Folder saved by `HomeClicked` so `BackClicked` can return to it; only one folder is
        /// kept.
        /// </summary>
        private string _storedFolder;
        /// <summary>
        /// Set by the GotFocus handlers to the name of the list that last had focus; it stays null
        /// until one of them fires, and `RemoveClicked` then does nothing.
        /// </summary>
        private string _currListView;
        private System.Windows.Media.Animation.Storyboard _flashingTextStoryBoard;

        /// <summary>
        /// Tree node over a directory whose child nodes are built on demand.
        /// </summary>
        public class FolderItem
        {
            private List<FolderItem> _children;

            public DirectoryInfo DirInfo { get; set; }

            /// <summary>
            /// Built on first read from the immediate subdirectories of `FullName` and cached, so
            /// later changes on disk are not seen; deeper levels load only when a child's own
            /// `Children` is read.
            /// </summary>
            public List<FolderItem> Children
            {
                get
                {
                    if (_children == null)
                    {
                        _children = new List<FolderItem>();

                        foreach (var sItem in Directory.GetDirectories(FullName))
                        {
                            var dInfo = new DirectoryInfo(sItem);
                            _children.Add(new FolderItem {DirInfo = dInfo});
                        }
                    }
                    return _children;
                }
            }
            public string FullName { get { return DirInfo.FullName; } }
            public string ShortName { get { return DirInfo.Name; } }
        }

        internal MainMenuWpfControl MainMenu { get; set; }
        /// <summary>
        /// These members forward to `Controller`, so `Controller` must be assigned before any of
        /// them is read.
        /// </summary>
        internal ConnectCsharpToMysql.MainWindow MainForm { get; set; }
        internal ConnectCsharpToMysql.ProtectionController Controller { get; set; }
        internal ConnectCsharpToMysql.ILogger Logger { get { return Controller.Logger; } }
        internal FTPConnect FtpConnect { get { return Controller.FtpConnection; } }
        internal UserData User { get { return Controller.User; } }
        internal ConnectCsharpToMysql.DBConnect dbConnect { get { return Controller.DbConnect; } }
        internal ConnectCsharpToMysql.SQLiteConnect sLiteConnect { get { return Controller.Sqlite; } }

        private void SetCurrentDir()
        {

        }

        /// <summary>
        /// Returns the index of the first item whose `ShortName` equals `currentPart`, or -1 when
        /// none matches. A bare drive part such as "C:" becomes "C:\" first, because that is the
        /// `Name` a `DirectoryInfo` reports for a drive root.
        /// </summary>
        private int FindItem(ItemCollection items, string currentPart)
        {
            var res = -1;
            if (currentPart.EndsWith(":"))
            {
                currentPart += @"\";
            }
            var count = items.Count;
            for (var i = 0; i < count; i++)
            {
                var item = items[i] as FolderItem;
                if (item.ShortName == currentPart)
                {
                    res = i;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Built lazily on `textFlashing`'s dispatcher and cached, so the brush names are
        /// registered only once; registering the same name again in a WPF namescope would throw.
        /// </summary>
        private System.Windows.Media.Animation.Storyboard FlashingTextAnimation
        {
            get
            {
                if (_flashingTextStoryBoard == null)
                {
                    textFlashing.Dispatcher.Invoke(new Action(() => 
                    {
                        var background = new SolidColorBrush { Color = Colors.Transparent };
                        var foreground = new SolidColorBrush { Color = Colors.Blue };

                        // The brushes are registered by name and set on the text block so the
                        // storyboard can animate their `Color` properties through the property
                        // paths below.
                        this.RegisterName("animatedBackBrush", background);
                        this.RegisterName("animatedForeBrush", foreground);

                        textFlashing.Background = background;
                        textFlashing.Foreground = foreground;

                        var backAnimation = GetBackgroundAnimation(Colors.Red, Colors.Transparent);
                        // The same helper builds both animations: red/transparent for the
                        // background and white/blue for the foreground, toggling in step.
                        var fontAnimation = GetBackgroundAnimation(Colors.White, Colors.Blue);

                        Storyboard.SetTarget(backAnimation, textFlashing);
                        Storyboard.SetTargetProperty(backAnimation,
                            new PropertyPath("(TextBlock.Background).(SolidColorBrush.Color)"));
                        Storyboard.SetTarget(fontAnimation, textFlashing);
                        Storyboard.SetTargetProperty(fontAnimation,
                            new PropertyPath("(TextBlock.Foreground).(SolidColorBrush.Color)"));

                        _flashingTextStoryBoard = new Storyboard();
                        // The storyboard runs for 10 seconds in total; when it ends, `Completed`
                        // fires and the shown message is marked read.
                        _flashingTextStoryBoard.RepeatBehavior = new RepeatBehavior(TimeSpan.FromSeconds(10.0));
                        _flashingTextStoryBoard.Children.Add(backAnimation);
                        _flashingTextStoryBoard.Children.Add(fontAnimation);
                        _flashingTextStoryBoard.Completed += _flashingTextStoryBoard_Completed;
                    }));
                }
                return _flashingTextStoryBoard;
            }
        }

        /// <summary>
        /// Casts `value` to a `Color` and replaces the text block's foreground with a new brush of
        /// that color; it always returns true.
        /// </summary>
        private bool FlashingForeColorChanged(object value)
        {
            var color = (Color)value;
            textFlashing.Foreground = new SolidColorBrush(color);

            return true;
        }

        /// <summary>
        /// Builds a 0.5-second animation with two discrete key frames on uniform key times, so the
        /// color jumps between `color1` and `color2` within each half-second and repeats for 10
        /// seconds.
        /// </summary>
        private static ColorAnimationUsingKeyFrames GetBackgroundAnimation(Color color1, Color color2)
        {
            return new ColorAnimationUsingKeyFrames
            {
                Duration = TimeSpan.FromSeconds(0.5),
                RepeatBehavior = new RepeatBehavior(TimeSpan.FromSeconds(10.0)),
                KeyFrames =
                {
                    new DiscreteColorKeyFrame(color1, KeyTime.Uniform),
                    new DiscreteColorKeyFrame(color2, KeyTime.Uniform),
                }
            };
        }

        /// <summary>
        /// `ShowMessage` stores the displayed message in `textFlashing.Tag`; once the flashing
        /// finishes, that message is reported as read. `Logoff` clears the Tag, so nothing is
        /// marked after logoff.
        /// </summary>
        private void _flashingTextStoryBoard_Completed(object sender, EventArgs e)
        {
            var message = textFlashing.Tag as ConnectCsharpToMysql.MessageData;
            if (message != null)
                Controller.MarkMessageRead(message);
        }

        /// <summary>
        /// Links the folder tree to the file view and wires the button handlers. The shared-keys
        /// checker is created here but started only in `PrepareControlsAfterLogin`.
        /// </summary>
        public MainWindowControl()
        {
            InitializeComponent();
            folderView.FileView = fileView;
            fileView.AfterSelectionChange += fileView_AfterSelectionChange;
            buttonDownload.UnderlyingButton.Click += DownloadButton_Click;
            buttonUpload.UnderlyingButton.Click += UnderlyingButton_Click;
            buttonFadeInOut.ButtonControl.Click += ButtonControl_Click;
            _sharedKeysChecker = new SharedKeysBackgroundChecker(this);
        }

        void ButtonControl_Click(object sender, RoutedEventArgs e)
        {
            SharedWithMeClick();
        }

        internal void UpldateCurrentFolder()
        {
        }

        private void fileView_AfterSelectionChange(object sender, FileViewEventArgs e)
        {
            UpdateEncryptDecryptStates(false);
        }


        /// <summary>
        /// Call after a successful login: it refreshes action states for the current selection,
        /// starts polling for shared keys and refreshes the menus.
        /// </summary>
        public void PrepareControlsAfterLogin()
        {
            UpdateEncryptDecryptStates(false);
            _sharedKeysChecker.Start();
            MainMenu.UpdateMenus();
        }

        /// <summary>
        /// Enables Upload only when the selection has at least one `.onef` file, no other file, and
        /// the user is logged in. For example, {a.onef, b.onef} enables it, {a.onef, b.txt} does
        /// not, and an empty selection does not.
        /// </summary>
        public void UpdateEncryptDecryptStates(bool bWriteLog)
        {
            bool hasEncryptedFile;
            bool hasNormalFile;

            EvaluateFileTypes(out hasEncryptedFile, out hasNormalFile, bWriteLog);
            MainMenu.UpdateEncryptDecryptStates(hasNormalFile, hasEncryptedFile);
            // The button is set through its dispatcher so this method can be called from non-UI
            // threads.
            buttonUpload.Dispatcher.Invoke(new Action(() => { buttonUpload.IsEnabled = hasEncryptedFile && !hasNormalFile && Controller.IsLoggedIn; }));
        }

        /// <summary>
        /// Each flag latches once true, so after the loop they say whether any encrypted and any
        /// non-encrypted file is selected. The test ignores case, so "X.ONEF" counts as encrypted.
        /// All selected paths are joined with no separator into one log entry.
        /// </summary>
        private void EvaluateFileTypes(out bool hasEncryptedFile, out bool hasNormalFile, bool bWriteLog)
        {
            hasEncryptedFile = false;
            hasNormalFile = false;
            var sLog = string.Empty;
            foreach (var fileName in GetSelectedFileList())
            {
                sLog += fileName;
                if (!hasEncryptedFile)
                    hasEncryptedFile = fileName.ToLower().EndsWith(".onef");
                if (!hasNormalFile)
                    hasNormalFile = !fileName.ToLower().EndsWith(".onef");
            }
            Logger.AddLogMessage(sLog, bWriteLog);
        }

        private void UnderlyingButton_Click(object sender, RoutedEventArgs e)
        {
            Upload();
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            Download();
        }

        /// <summary>
        /// The target folder and the selected remote names are captured on the calling thread
        /// before the background download starts.
        /// </summary>
        public void Download()
        {
            string path = fileView.CurrentFolder;
            var files = GetSelectedFtpFiles();

            WpfMessageBoxes.BackgroundOperationWindow.Start(MainForm, "Downloading", () => Controller.Download(files, path));
        }

        /// <summary>
        /// Returns the `Name` of each selected remote entry in selection order; an empty selection
        /// gives an empty list.
        /// </summary>
        private List<string> GetSelectedFtpFiles()
        {
            var result = new List<string>();
            foreach (FileStruct fname in viewFtpFiles.SelectedItems)
            {
                result.Add(fname.Name);
            }
            return result;
        }

        public void Upload()
        {
            var filenames = GetSelectedFileList();
            Upload(filenames);
        }

        /// <summary>
        /// The stop handler sets `FtpConnect.StopFtp`, which is how the user's cancel in the
        /// background window reaches the transfer.
        /// </summary>
        public void Upload(IList<string> files)
        {
            WpfMessageBoxes.BackgroundOperationWindow.Start(MainForm, "Uploading", () => Controller.Upload(files),
                stopHandler: (sender, args) => FtpConnect.StopFtp = true);
        }

        /// <summary>
        /// The selection is read inside `Dispatcher.Invoke`, so callers on background threads get a
        /// filled list; it is empty when nothing is selected.
        /// </summary>
        private List<string> GetSelectedFileList()
        {
            var result = new List<string>();

            fileView.Dispatcher.Invoke(new Action(() =>
                                                  {
                                                      foreach (ListItem item in fileView.SelectedItems)
                                                      {
                                                          result.Add(item.Path);
                                                      }
                                                  }));
            return result;
        }




        /// <summary>
        /// Adds a text to the log
        /// </summary>
        /// <param name="text"></param>
        /// <param name="prepend"></param>
        public void AddToVisualLog(string text, bool prepend)
        {
            // `BeginInvoke` queues the update without waiting, so the text may not be shown yet
            // when this returns; with `prepend` the new text goes before the existing log,
            // otherwise after it.
            textLog.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!prepend)
                    textLog.Text += text;
                else
                    textLog.Text = text + textLog.Text;

                textLog.ScrollToEnd();
            }));
        }


        internal void UpdateTime(DateTime value)
        {
            // The value is formatted exactly as passed, with no time zone conversion; "UTC" is
            // literal text in the format string.
            textCurrentTime.Dispatcher.BeginInvoke(new Action(() => textCurrentTime.Text = value.ToString("dd MMM yyyy, HH:mm:ss UTC")));
        }

        /// <summary>
        /// Reloads the current customer's records from SQLite and keeps them in `_listLocalDB`
        /// before binding them to the list.
        /// </summary>
        public void UpdateLocalDatabaseView()
        {
            _listLocalDB = sLiteConnect.Select(User.CustomerId);

            viewLocalDb.Dispatcher.Invoke(new Action(() => viewLocalDb.ItemsSource = _listLocalDB));
        }

        internal void SetCurrentDbName(string name)
        {
            this.Dispatcher.BeginInvoke(new Action(() => textCurrentDb.Text = "CurrentDB Is = " + name));
        }

        /// <summary>
        /// When the user is not logged in, the view is left unchanged and null is returned.
        /// </summary>
        public List<FileStruct> UpdateFtpView()
        {
            List<FileStruct> filelist = null;

            if (Controller.IsLoggedIn)
            {
                filelist = FtpConnect.GetFileList();
                Logger.AddLogMessage("Downloading File List ......");
                this.Dispatcher.Invoke(new Action(() => viewFtpFiles.ItemsSource = filelist));
                Logger.AddLogMessage("FTP server Download File List updated ");
            }
            return filelist;
        }

        public void ShowFtpAvailableSpace()
        {
            this.Dispatcher.BeginInvoke(new Action(() => 
                textFtpPercent.Text = string.Format("Your percentage usage is {0}%",
                            Controller.FtpConnection.PercentUsed)));
        }

        #region ButtonHandler

        private void DownloadButton_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private readonly SharedKeysBackgroundChecker _sharedKeysChecker;

        /// <summary>
        /// Users with the BASIC role are never checked and always get false; for others, any
        /// positive count of shared keys means new keys exist.
        /// </summary>
        public bool CheckNewSharedFiles()
        {
            var hasNewKeys = false;
            if (Controller.IsLoggedIn && User.Role != UserRole.BASIC)
            {
                var count = dbConnect.GetSharedKeysCount(User.CustomerId, User.Password);
                hasNewKeys = count > 0;
            }
            return hasNewKeys;
        }

        public void NotifyShareFiles()
        {
            if (Controller.IsLoggedIn)
                buttonFadeInOut.IsFlashing = true;
        }


        /// <summary>
        /// Creates the destination folder when it is missing, then navigates there and saves the
        /// folder being left, so Back can return to it.
        /// </summary>
        internal void HomeClicked()
        {
            var localdir = ConnectCsharpToMysql.SQLiteConnect.GetDestFolder();
            if (!Directory.Exists(localdir))
            {
                Directory.CreateDirectory(localdir);
            }
            NavigateToLocalFolder(localdir, true);
        }

        public void NavigateToLocalFolder(string folder)
        {
            NavigateToLocalFolder(folder, false);
        }

        /// <summary>
        /// Only calls that pass true overwrite the saved folder. Back navigation uses the
        /// one-argument overload, so pressing Back again returns to the same saved folder.
        /// </summary>
        public void NavigateToLocalFolder(string folder, bool isStoreCurrent)
        {
            if (isStoreCurrent)
                _storedFolder = fileView.CurrentFolder;
            fileView.CurrentFolder = folder;
        }

        internal void BackClicked()
        {
            if (_storedFolder != null)
                NavigateToLocalFolder(_storedFolder);
        }

        /// <summary>
        /// Encrypts the selected files into one archive in the destination folder. An empty
        /// selection, or a refused name prompt, yields no name and ends with "Encryption
        /// cancelled". Errors thrown during encryption are caught inside the background action,
        /// then shown and logged.
        /// </summary>
        internal void EncryptClicked()
        {
            var fileNames = GetSelectedFileList();
            var storeFolder = ConnectCsharpToMysql.SQLiteConnect.GetDestFolder();
            var zipFileName = GetZipFileName(fileNames, storeFolder);

            if (string.IsNullOrEmpty(zipFileName))
            {
                Messages.InfoMessage("Encryption cancelled");
                return;
            }

            WpfMessageBoxes.BackgroundOperationWindow.Start(MainForm, "Encrypting", () =>
                {
                    try
                    {
                        Controller.EncryptFiles(fileNames, zipFileName);
                    }
                    catch (Exception ex)
                    {
                        MainForm.ShowError(ex.Message);
                        Logger.AddLogMessage("Error during encryption " + ex.Message);
                    }
                });
        }
        
        /// <summary>
        /// Passing null means no code is known yet; `applyDecryption` hands its variables by ref to
        /// `GetDecryptedKey`, which can fill them.
        /// </summary>
        internal void DecryptClicked()
        {
            applyDecryption(null);

            UpdateFilesView();
            Logger.AddLogMessage("Decryption complete.", false);
        }

        public void UpdateFilesView()
        {
        }

        /// <summary>
        /// Deletes from whichever list last had focus; remote deletion is followed by a refresh of
        /// the shown space usage.
        /// </summary>
        internal void RemoveClicked()
        {
            switch (_currListView)
            {
                case ListNameLocalFiles:
                    DeleteLocalFiles();
                    break;
                case ListNameFtpFiles:
                    DeleteRemoteFiles();
                    ShowFtpAvailableSpace();
                    break;
                case ListNameLocalDb:
                    DeleteLocalDBRecords();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Deletes each selected record and logs all their paths on one line, e.g. "a.onef b.onef
        /// Removed from Local Database", then reloads the list.
        /// </summary>
        public void DeleteLocalDBRecords()
        {
            var fileNames = string.Empty;
            foreach (LocalDBFileEntry record in viewLocalDb.SelectedItems)
            {
                sLiteConnect.Delete(record);
                fileNames += record.Path + " ";
            }
            UpdateLocalDatabaseView();
            fileNames += " Removed from Local Database";
            Logger.AddLogMessage(fileNames);
            Application.DoEvents();
        }

        public void DeleteLocalFiles()
        {
            var files = GetSelectedFileList();
            DeleteLocalFiles(files);
        }

        /// <summary>
        /// `Application.DoEvents` processes pending messages so the log can repaint before the view
        /// refresh.
        /// </summary>
        public void DeleteLocalFiles(IList<string> filesToRemove)
        {
            FileOperations.DeleteFiles(filesToRemove, Logger.AddLogMessage);
            Logger.AddLogMessage("Deleting Files Completed ");
            Application.DoEvents();
            UpdateFilesView();
        }

        internal void LogoffClicked()
        {
            Logoff();
            MainForm.Logoff();
        }

        /// <summary>
        /// Clears displayed text, the stored flashing message, the bindings and the shared-files
        /// notification, and stops the background checker.
        /// </summary>
        internal void Logoff()
        {
            textCurrentDb.Text = string.Empty;
            textFtpPercent.Text = string.Empty;
            textLog.Text = string.Empty;
            textFlashing.Tag = null;
            buttonUpload.IsEnabled = false;
            if (_sharedKeysChecker != null)
                _sharedKeysChecker.Stop();
            viewLocalDb.ItemsSource = null;
            viewFtpFiles.ItemsSource = null;
            HideSharedFilesNotification();
        }

        public void HideSharedFilesNotification()
        {
            buttonFadeInOut.IsFlashing = false;
        }

        /// <summary>
        /// Returns null for an empty list. One file gives its name with ".zip" in `storeFolder`,
        /// e.g. "report.docx" becomes `storeFolder`\report.zip. For several files the user is asked
        /// for a name, defaulting to the first file's, and the callback replaces the result with
        /// that name plus ".zip`, or with null when the dialog result is not true.
        /// </summary>
        private string GetZipFileName(List<string> files, string storeFolder)
        {
            if (files.Count == 0)
                return null;

            var name = files[0];
            var defname = Path.GetFileNameWithoutExtension(name);
            var res = Path.Combine(storeFolder, defname + ".zip");
            if (files.Count > 1)
            {
                Messages.TextInputMessage("Enter desired file name?", defname, (s, e) =>
                                                                               {
                                                                                   if (e.DialogResult == true)
                                                                                       res = Path.Combine(storeFolder,
                                                                                                          e.PromptResult +
                                                                                                          ".zip");
                                                                                   else
                                                                                       res = null;
                                                                               });
            }
            return res;
        }

        /// <summary>
        /// For each selected file: check date restrictions, get the key, decrypt to the path
        /// without its last extension, remove the key remotely and locally, then unzip and delete
        /// both the decrypted archive and the `.onef` file. An empty key or SkipAll ends the whole
        /// loop, leaving the rest of the files unprocessed.
        /// </summary>
        private void applyDecryption(string code)
        {
            string unCompressedFile = "";
            bool isBlockedByDate;
            var shownCode = code;
            var files = GetSelectedFileList();
            foreach (var fileName in files)
            {
                var chkresult = CheckFileRestrictions(fileName);
                if (chkresult == CheckResult.SkipAll)
                    return;
                if (chkresult == CheckResult.SkipItem)
                    continue;
                // `code` and `shownCode` are passed by ref, so any values set while handling one
                // file are carried into the next iteration.
                var decryptKey = Controller.GetDecryptedKey(ref code, ref shownCode, fileName, out isBlockedByDate);
                if (string.IsNullOrEmpty(decryptKey))
                    return;

                if (!isBlockedByDate)
                {
                    // Keys longer than 86 characters are cut to their first 86 before being used
                    // for decryption.
                    if (decryptKey.Length > 86)
                        decryptKey = decryptKey.Substring(0, 86);
                    // Removes only the last extension, e.g. "doc.zip.onef" decrypts to "doc.zip",
                    // which is later unzipped and then deleted.
                    unCompressedFile = fileName.Substring(0, fileName.LastIndexOf('.'));
                    Application.DoEvents();
                    Logger.AddLogMessage(string.Format("Decrypting {0}", fileName));
                    AESEncryption.DecryptFile(fileName, unCompressedFile, decryptKey);
                    Application.DoEvents();
                    // The key is removed remotely and the local entries dropped before the files
                    // are unzipped and deleted, so a failure during unzipping comes after the key
                    // is already gone.
                    var keyId = sLiteConnect.GetKeyIdForFile(User.CustomerId.ToString(), fileName);
                    dbConnect.RemoveKey(User.CustomerId, User.Password, keyId);
                    DeleteLocalEntries(fileName);
                    UpdateLocalDatabaseView();
                    FileOperations.UnzipFile(unCompressedFile);
                    File.Delete(unCompressedFile);
                    File.Delete(fileName);
                } else
                {
                    MainForm.ShowWarning(string.Format("Cannot decrypt '{0}' because decryption date has not been reached", fileName));

                }
            }
        }

        /// <summary>
        /// Checks each restriction row for the file and stops at the first one that fails. OK in
        /// the dialog skips just this file (SkipItem); Cancel stops all processing (SkipAll). With
        /// no rows, or when all rows pass, it returns Ok.
        /// </summary>
        private CheckResult CheckFileRestrictions(string fileName)
        {
            var restrictions = sLiteConnect.GetRestrictions(fileName);
            var result = CheckResult.Ok;
            foreach (DataRow row in restrictions.Rows)
            {
                string message;
                if (!CheckRestriction(row, out message))
                    Dispatcher.Invoke(new Action(() => result = MessageBox.Show(string.Format(message, fileName)+".\r\nPress OK to proceed following files (if there is any)\r\nor Cancel to stop processing.", "Error", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK ? CheckResult.SkipItem : CheckResult.SkipAll));
                if (result != CheckResult.Ok)
                    break;
            }
            return result;
        }

        /// <summary>
        /// Compares today's date from `Controller.CurrentTime` with the row's date: "&gt;=" allows
        /// the action on or after that date and "&lt;=" on or before it. Any other flag allows it
        /// and leaves the message without text.
        /// </summary>
        private bool CheckRestriction(DataRow restrictionRow, out string message)
        {
            message = string.Empty;
            var flag = restrictionRow["Flags"].ToString();
            var restrictDate = Convert.ToDateTime(restrictionRow["DateValue"]);
            var allowed = true;
            var now = Controller.CurrentTime.Date;
            switch (flag) {
                case ">=":
                    allowed = now >= restrictDate;
                    message = "You can't decrypt the file '{0}' because date {1} has not been reached";
                    break;
                case "<=":
                    allowed = now <= restrictDate;
                    message = "You can't decrypt the file '{0}' because date {1} has been passed";
                    break;
            }
            var strDate = restrictDate.ToShortDateString ();
            // Fills only the date and writes "{0}" back in its own place, so the caller can still
            // insert the file name. For example, with a date of 1 March the text becomes
            // "...because date 1 March has not been reached", with "{0}" kept for the name.
            message = string.Format(message, "{0}", strDate);
            return allowed;
        }

        /// <summary>
        /// Deletes every cached record whose `Path` equals `fileName` exactly; it uses the list
        /// loaded by the last `UpdateLocalDatabaseView` call.
        /// </summary>
        public void DeleteLocalEntries(string fileName)
        {
            foreach (LocalDBFileEntry rw in _listLocalDB)
            {
                if (rw.Path == fileName)
                {
                    sLiteConnect.Delete(rw);
                }
            }
        }

        /// <summary>
        /// Deletes each selected remote file one at a time, passing the main form's progress
        /// callbacks, then reloads the remote list.
        /// </summary>
        internal void DeleteRemoteFiles()
        {
            var name = "";
            for (int i = 0; i < viewFtpFiles.SelectedItems.Count; i++)
            {
                name = (viewFtpFiles.SelectedItems[i] as FileStruct).Name;
                Logger.AddLogMessage("Deleting  " + name);
                Application.DoEvents();
                Controller.FtpConnection.Delete(name, MainForm.UpdateUploadProgress, MainForm.HideProgressControls);

            }
            Logger.AddLogMessage("Deleting Remote Files Completed ");
            Application.DoEvents();
            UpdateFtpView();
        }

        #endregion

        #region Events_Region

        private void fileView_GotFocus(object sender, RoutedEventArgs e)
        {
            _currListView = ListNameLocalFiles;
        }

        private void viewFtpFiles_GotFocus(object sender, RoutedEventArgs e)
        {
            _currListView = ListNameFtpFiles;
        }

        private void viewLocalDb_GotFocus(object sender, RoutedEventArgs e)
        {
            _currListView = ListNameLocalDb;
        }

        internal void ExitClick()
        {
            MainForm.Close();
        }

        internal void AdminClick()
        {
        }

        /// <summary>
        /// Opens a modal dialog owned by the main form; nothing is refreshed afterwards.
        /// </summary>
        internal void SharedByMeClick()
        {
            var wndw = new WpfMessageBoxes.SharedByMeWindow()
                           {
                               Owner =MainForm,
                           };
            wndw.Initialize(User.CustomerId, User.Password, dbConnect);
            wndw.ShowDialog();
        }

        internal void SharedWithMeClick()
        {
            if (Controller.IsLoggedIn)
            {
                var wndw = new WpfMessageBoxes.SharedWithMeWindow()
                               {
                                   Owner = MainForm
                               };
                // The callback given to the dialog reloads the local database, remote and file
                // views.
                wndw.Initialize(User, dbConnect, Controller, 
                    () =>
                        {
                            UpdateLocalDatabaseView();
                            UpdateFtpView();
                            UpdateFilesView();
                        });
                wndw.Path = ConnectCsharpToMysql.SQLiteConnect.GetDestFolder();
                wndw.ShowDialog();
            }
        }

        internal void RegisterClick()
        {
            MainForm.ShowRegisterScreen();
        }

        internal void ChangePasswordClick()
        {
            MainForm.ShowChangePasswordScreen();
        }

        private void ChangePasswordClick(object sender, EventArgs e)
        {
        }

        private void CancelPasswordChangeClick(object sender, EventArgs e)
        {
        }


        internal void BackupLocalDbClick()
        {
            WpfMessageBoxes.BackgroundOperationWindow.Start(MainForm, "Backing up", () => Controller.Backup());
        }

        /// <summary>
        /// Restore needs a login and an explicit yes, because it overwrites all of the current
        /// user's records; a closed or refused dialog does nothing.
        /// </summary>
        internal void RestoreLocalDbClick()
        {
            if (!Controller.IsLoggedIn)
            {
                MainForm.ShowError("Please login first.");
                return;
            }
            var res = MainForm.ShowYNWarning("Restore local database will overwrite all records for current user, do you want to continue?",
                                "Confirm Restore");
            if (res == true)
            {
                WpfMessageBoxes.BackgroundOperationWindow.Start(MainForm, "Restoring", () => Controller.Restore());
            }
        }

        /// <summary>
        /// Only an explicit yes removes the backup.
        /// </summary>
        internal void DeleteLocalBackupClick()
        {
            if (MainForm.ShowYNWarning("This operation will remove backup data. Are you sure you want to proceed?", "Confirmation") == true)
            {
                Controller.RemoveBackup();
            }
        }

        #endregion

        #region Context Menu
        /// <summary>
        /// On a click over empty space the listed commands are kept and the method returns. Over
        /// files, the same commands are kept and the custom items are added according to what is
        /// selected.
        /// </summary>
        private void fileView_PopupContextMenu(object sender, PopupContextMenuEventArgs e)
        {
            if (e.BackgroundMenu)
            {
                RemoveMenuItems(e,
                                ShellCommands.Cut,
                                ShellCommands.Copy,
                                ShellCommands.Rename,
                                ShellCommands.NewFolder,
                                ShellCommands.Delete);
                return;
            }
            var list = GetSelectedFileList();
            #region Disable all
            RemoveMenuItems(e,
                            ShellCommands.Cut,
                            ShellCommands.Copy,
                            ShellCommands.Rename,
                            ShellCommands.NewFolder,
                            ShellCommands.Delete);
            #endregion
            AddMenuItem(e, list, "Encrypt", CanEncrypt);
            AddMenuItem(e, list, "Decrypt", CanShare);
            AddMenuItem(e, list, "Upload", CanShare);
            AddMenuItem(e, list, "Send", CanShare);
        }

        /// <summary>
        /// Removes every shell menu item whose command is not in `items`, so the listed commands
        /// are the ones kept. It walks from the end so removals don't shift indexes not yet
        /// visited.
        /// </summary>
        private void RemoveMenuItems(PopupContextMenuEventArgs e, params ShellCommands[] items)
        {
            for (int i = e.ShellMenu.ItemCount - 1; i >= 0; i--)
            {
                var item = e.ShellMenu.GetItem(i);
                if (!items.Contains(item.Command))
                    e.ShellMenu.RemoveItem(i);
            }
        }

        /// <summary>
        /// Any existing item with this caption is removed first, so the item is never listed twice.
        /// It is added back only when `checker` accepts the selection.
        /// </summary>
        private ShellMenuItem AddMenuItem(PopupContextMenuEventArgs e, List<string> files, string name, Func<List<string>, bool> checker)
        {
            var item = e.ShellMenu.FindItem(name);
            if (item != null)
            {
                e.ShellMenu.RemoveItem(item.Index);
            }

            if (checker(files))
            {
                item = e.ShellMenu.AddItem(name);
            }
            return item;
        }

        /// <summary>
        /// True only for a non-empty list where every name ends in ".onef", ignoring case. For
        /// example, {a.onef} gives true, {a.onef, b.txt} gives false and {} gives false.
        /// </summary>
        private bool CanShare(List<string> files)
        {
            var result = files.Count > 0;
            foreach (var file in files)
            {
                if (!file.ToLower().EndsWith(".onef"))
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// The exact negation of `CanShare`, so an empty or mixed selection also counts as
        /// encryptable.
        /// </summary>
        private bool CanEncrypt(List<string> files)
        {
            return !CanShare(files);
        }

        /// <summary>
        /// Dispatches on the caption text, so these strings must match those passed to
        /// `AddMenuItem`.
        /// </summary>
        private void fileView_CustomContextMenuItemSelect(object sender, CustomContextMenuItemSelectEventArgs e)
        {
            if (e.Caption == "Send")
            {
                ShareSelectedFiles();
            }
            else if (e.Caption == "Upload") {
                Upload();
            }
            else if (e.Caption == "Encrypt") {
                EncryptClicked();
            }
            else if (e.Caption == "Decrypt") {
                DecryptClicked();
            }
        }

        /// <summary>
        /// Sharing flow: match each selected file to a local key record, choose the recipients,
        /// choose the sharing options, upload the files, then store each key encrypted for each
        /// recipient. Cancelling any step or finding no match stops before anything is uploaded.
        /// </summary>
        private void ShareSelectedFiles()
        {
            // Returns at once when all three limits are zero; the non-short-circuit & evaluates
            // all three tests.
            if (User.MaxDownload == 0 & User.MaxUpload == 0 & FtpConnect.MaxTotal == 0) return;

            var fileToKey = FillLocalEntries();
            var entryCount = fileToKey.Count;
            if (fileToKey.Count == 0)
                return;

            var files = GetSelectedFileList();

            var users = ChooseUsers();
            if (users == null || users.Count == 0)
                return;

            // Prompt Date Share
            var wndw = new WpfMessageBoxes.SharingOptionsWindow {Owner = MainForm};
            string selectedOption = string.Empty;
            DateTime selectedDate = DateTime.MinValue;
            var result = wndw.ShowDialog();
            if (result == true)
            {
                selectedOption = wndw.SharedOption;
                selectedDate = wndw.SelectedDate;
            } 
            else
            {
                return;
            }

            Upload();

            // The getters unpack each file/record pair: the record supplies the key data, and the
            // file supplies the display name and the full path used to fetch the key.
            ShareSelectedFileKeys(entryCount, idx => fileToKey[idx].Value,
                users, fileToKey, item => ((KeyValuePair<ListItem, LocalDBFileEntry>) item).Key.DisplayName,
                item => ((KeyValuePair<ListItem, LocalDBFileEntry>) item).Key.Path, selectedOption, selectedDate);
        }

        /// <summary>
        /// Handles `len` entries in order. A null key returns at once, so shares already stored for
        /// earlier entries stay while later entries get none.
        /// </summary>
        private void ShareSelectedFileKeys(int len, ConnectCsharpToMysql.GetLocalDBFileEntry entryGetter, List<ChooseUserData> users, IList sharedItems, ConnectCsharpToMysql.GetFileName nameGetter, ConnectCsharpToMysql.GetFileName fullPathGetter,
                                            string selectedOption, DateTime selectedDate)
        {
            // One RSA provider is reused, loading each recipient's public key before encrypting
            // with PKCS#1 v1.5 padding (`false`).
            var rsa = new RSACryptoServiceProvider();
            bool isBlockedByDate;
            string code = null, shownCode = null;
            for (var idx = 0; idx < len; idx++)
            {
                var LocalDbEntry = entryGetter(idx);
                var item = sharedItems[idx];
                var key = Controller.GetDecryptedKey(ref code, ref shownCode, fullPathGetter(item), out isBlockedByDate);
                if (key == null)
                    return;
                var data = Encoding.UTF8.GetBytes(key);
                foreach (var user in users)
                {
                    rsa.FromXmlString(user.PublicKey);

                    // Encrypting an 86-bytes array requires a key length of at least 1024 bits
                    // http://stackoverflow.com/questions/829512/cryptographicexception-bad-length
                    var encryptedData = rsa.Encrypt(data, false);

                    var base64String = Convert.ToBase64String(encryptedData);
                    dbConnect.CreateSharedKeyFull(
                        User.CustomerId, base64String, LocalDbEntry.Key, LocalDbEntry.Path, LocalDbEntry.Crc, user.Id,
                        nameGetter(item), selectedOption, selectedDate
                        , User.Password
                        );
                }
            }
        }

        /// <summary>
        /// Returns null when the dialog result is not true, and the chosen users otherwise.
        /// </summary>
        private List<ChooseUserData> ChooseUsers()
        {
            List<ChooseUserData> res = null;
            var wndw = new WpfMessageBoxes.ChooseUsersWindow {Owner = MainForm};
            wndw.Initialize(User, dbConnect);
            var result = wndw.ShowDialog();
            if (result == true)
            {
                res = wndw.SelectedUsers;
            }
            return res;
        }

        /// <summary>
        /// Finds the local key record for each selected file: first by path and SHA-1 hash, then by
        /// hash alone. No match by hash shows an error and skips the file; several matches let the
        /// user pick one.
        /// </summary>
        public List<KeyValuePair<ListItem, LocalDBFileEntry>> FillLocalEntries()
        {
            var res = new List<KeyValuePair<ListItem, LocalDBFileEntry>>();
            foreach (ListItem item in fileView.SelectedItems)
            {
                string name = item.Path;
                var hash = ConnectCsharpToMysql.SQLiteConnect.GetSHA1Hash(name);
                var entries = sLiteConnect.SelectExactFile(name, hash);
                LocalDBFileEntry result = null;
                if (entries.Count == 1)
                    result = entries[0];
                else
                {
                    entries = sLiteConnect.SelectExactFile(null, hash);
                    if (entries.Count == 1)
                        result = entries[0];
                    else if (entries.Count == 0)
                        MainForm.ShowError(string.Format("File {0} cannot be shared", name));
                    if (result == null && entries != null && entries.Count > 0)  // Several found, let the user choose
                        result = AskUserToChooseKey(name, entries);
                }
                if (result != null)
                    res.Add(new KeyValuePair<ListItem, LocalDBFileEntry>(item, result));
            }
            return res;
        }

        private LocalDBFileEntry AskUserToChooseKey(string fullPath, List<LocalDBFileEntry> foundFiles)
        {
            var wndw = new WpfMessageBoxes.ChooseKeyWindow {Owner = MainForm};
            return wndw.ShowDialog(fullPath, foundFiles);
        }

        #endregion

        /// <summary>
        /// The message is kept in the Tag so the storyboard's Completed handler can mark it read,
        /// and the cached storyboard is restarted for each message.
        /// </summary>
        internal void ShowMessage(ConnectCsharpToMysql.MessageData message)
        {
            textFlashing.Dispatcher.Invoke(new Action(() =>
                {
                    textFlashing.Tag = message;
                    textFlashing.Text = message.Message;
                    FlashingTextAnimation.Begin();
                }));
        }

        /// <summary>
        /// Only a single selection navigates the file view to the folder holding the record's file.
        /// </summary>
        private void viewLocalDb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (viewLocalDb.SelectedItems.Count == 1)
            {
                var sel = viewLocalDb.SelectedItem as LocalDBFileEntry;
                NavigateToLocalFolder(Path.GetDirectoryName(sel.Path));
            }
        }

        /// <summary>
        /// Set on mouse-down and compared with the pointer position on move to decide whether a
        /// drag has started.
        /// </summary>
        private Point _dragStartPoint;

        private void viewLocalDb_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStartPoint = e.GetPosition(null);
        }

        private void viewLocalDb_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            StartDragDrop(sender, e, "localDbData");
        }

        /// <summary>
        /// Starts a move drag only while the left button is held and the pointer has moved past the
        /// system drag distance on either axis. The data object carries `dataFormat` as both its
        /// format and its data.
        /// </summary>
        private void StartDragDrop(object sender, MouseEventArgs e, string dataFormat)
        {
            Point position = e.GetPosition(null);

            Vector diff = _dragStartPoint - position;
            if (e.LeftButton == MouseButtonState.Pressed &&
                (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                 Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                // Get the dragged ListViewItem
                ListViewItem listViewItem = FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);
                if (listViewItem == null)
                    return;

                // Initialize the drag & drop operation
                DataObject dragData = new DataObject(dataFormat, dataFormat);
                DragDrop.DoDragDrop(listViewItem, dragData, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Walks up the visual tree from `current`, including `current` itself, and returns the
        /// first element of type T, or null at the root.
        /// </summary>
        private static T FindAnchestor<T>(DependencyObject current)
            where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        private void viewFtpFiles_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            StartDragDrop(sender, e, "ftpFiles");
        }

        private void viewFtpFiles_DragEnter(object sender, DragEventArgs e)
        {
            string[] formats = e.Data.GetFormats();
            if (formats.Contains ("FileNameW")) {
                var filesList = (string[])e.Data.GetData ("FileNameW");
            }
        }

        private void viewFtpFiles_Drop(object sender, DragEventArgs e)
        {
            // The dropped files, not the selection, must all be encrypted.
            var filesList = e.Data.GetData("FileNameW") as string[];
            // "FileNameW" is the shell's Unicode file-drop format; a drop with no file list, or
            // one containing any non-`.onef` file, is ignored.
            if (filesList != null && CanShare(new List<string>(filesList)))
            {
                Upload(filesList);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        public void PopulateTreeView()
        {
        }


        private void treeFolders_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        /// <summary>
        /// Unlike the file-view selection handler, this one passes true, so the selected file names
        /// are written to the log.
        /// </summary>
        private void listFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateEncryptDecryptStates(true);
        }
    }
}
