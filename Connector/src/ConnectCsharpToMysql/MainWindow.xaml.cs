/*
 * Hosts a WPF shell that swaps pairs of menu and body controls (login, main, register, change
 * password) in two grids. It also serves as the logger and protection view for the controller. The
 * constructor builds the login screen at once and queues the other screens onto the dispatcher
 * from a worker thread. On Loaded, another thread creates the controller and database connection,
 * and closes the window if that fails. Logger and view calls may come from background threads, so
 * most of them marshal to the UI thread through Dispatcher.Invoke or BeginInvoke. Login, key
 * generation, logoff and closing all run through the shared controller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Connector.KeySharing;
using GraphicalPassword;
using Microsoft.Win32;
using Utilities;
using WpfMessageBoxes;
using Messages = System.Messages;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using Connector;
using Connector.CustomControls;
using MessageBox = System.Windows.MessageBox;

namespace ConnectCsharpToMysql
{
    public partial class MainWindow : Window, ILogger, IProtectionView
    {
        /// <summary>
        /// Reads through the controller, so it only has a value once InitializeVariables has
        /// created _controller.
        /// </summary>
        internal UserData User
        {
            get
            {
                return _controller.User;
            }
        }
        /// <summary>
        /// Holds the connection that InitializeVariables creates and also hands to the controller.
        /// </summary>
        internal DBConnect DbConnect
        {
            get
            {
                return dbConnect;
            }
        }
        /// <summary>
        /// Comes from the controller, so it stays unavailable until InitializeVariables has run.
        /// </summary>
        internal FTPConnect FtpConnect
        {
            get
            {
                return _controller.FtpConnection;
            }
        }
        internal ProtectionController Controller
        {
            get
            {
                return _controller;
            }
        }
        /// <summary>
        /// The SQLite connection the controller owns; the log buffer is built on it after
        /// initialization.
        /// </summary>
        internal SQLiteConnect sLiteConnect
        {
            get
            {
                return _controller.Sqlite;
            }
        }

        /// <summary>
        /// Creates the scramble window lazily on first access and then reuses it. The window is
        /// owned by this window, and its password is the phrase fetched for the current user's
        /// customer id and password, with null turned into an empty string. A logged-in User is
        /// therefore needed before the first access.
        /// </summary>
        private ScrambleCodeWindow ScrambleForm
        {
            get
            {
                if (_scrambleCodeForm == null)
                {
                    // Get from database
                    _scrambleCodeForm = new ScrambleCodeWindow();
                    _scrambleCodeForm.Owner = this;

                    var password = dbConnect.GetPhrase(User.CustomerId, User.Password);
                    _scrambleCodeForm.Password = password ?? string.Empty;
                }
                return _scrambleCodeForm;
            }
        }

        private const string InitialCode = "0123456789";
        internal const string DefaultCode = "DEFAULT_CODE_PLACEHOLDER";
        private const int EncryptIterations = 20000;
        public const string EncryptedFolder = "ObriDor";
        /// <summary>
        /// 1024 × 1024.
        /// </summary>
        private const int MB_SIZE = 1048576;    //in bytes

        private LoginMenu _loginMenu;
        private GraphicalPasswordLoginWindow _loginBody;

        private MainMenuWpfControl _mainMenuWpf;
        private MainWindowControl _mainWindowWpf;

        private CreateUserControl _createUserWpf;
        private CreateUserMenuControl _createUserMenuWpf;
        private ChangePasswordWindowControl _changePasswordWpf;
        private ChangePasswordMenuControl _changePasswordMenuWpf;

        private ScreenWithMenu LoginScreen;
        private ScreenWithMenu ChangePasswordScreen;
        private ScreenWithMenu MainScreen;
        private ScreenWithMenu RegisterScreen;

        /// <summary>
        /// Only one step of history is kept: each ShowScreen moves the current screen here. Calling
        /// ShowPrevScreen twice in a row therefore toggles between two screens rather than walking
        /// further back.
        /// </summary>
        private ScreenWithMenu PrevScreen;
        private ScreenWithMenu CurrentScreen;

        private DBConnect dbConnect;
        private Cursor _cursor;
        private ProtectionController _controller;
        private LogBuffer _logBuffer;
        private ScrambleCodeWindow _scrambleCodeForm;
        private Thread _initializationThread;

        /// <summary>
        /// Only the login screen is built synchronously, so the window can appear at once. Main,
        /// register and change-password are created later on the UI thread, queued through
        /// InitializeOtherScreens.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;

            var t1 = DateTime.Now;
            InitializeLogin();

            // The thread does no UI work itself; it only posts the initialization back to the
            // dispatcher, which runs it after the current work on the UI thread.
            _initializationThread = new Thread(InitializeOtherScreens);
            _initializationThread.Start();
            HideProgressControls();

            var t2 = DateTime.Now;
            Trace.WriteLine("Window init time = " + (t2 - t1));

        }

        private void InitializeOtherScreens()
        {
            // The controls must be created on the dispatcher thread, because WPF controls belong
            // to the thread that creates them.
            Dispatcher.BeginInvoke(new Action(()=>
                                                  {
                                                      InitializeMain();
                                                      InitializeRegister();
                                                      InitializeChangePassword();
                                                  }));
        }

        /// <summary>
        /// Wires the change-password pair so that closing returns to the previous screen and
        /// submitting goes through the controller.
        /// </summary>
        private void InitializeChangePassword()
        {
            _changePasswordWpf = new ChangePasswordWindowControl();
            _changePasswordWpf.OnClose += RegisterUserWpf_OnClose;
            _changePasswordMenuWpf = new ChangePasswordMenuControl();
            _changePasswordMenuWpf.View = _changePasswordWpf;
            _changePasswordMenuWpf.OnPasswordChange += _changePasswordMenuWpf_OnPasswordChange;
            _changePasswordMenuWpf.OnHelp += OnHelp;
            _changePasswordWpf.Menu = _changePasswordMenuWpf;
            ChangePasswordScreen = new ScreenWithMenu
                                       {
                                           Menu = _changePasswordMenuWpf,
                                           Window = _changePasswordWpf,
                                       };
        }

        /// <summary>
        /// Stays on the change-password screen when the controller rejects the change, and returns
        /// to the previous screen only on success.
        /// </summary>
        void _changePasswordMenuWpf_OnPasswordChange(object sender, EventArgs e)
        {
            var changePassword = (ChangePasswordMenuControl)sender;

            if (_controller.ChangePassword(changePassword.OldPassword, changePassword.NewPassword, changePassword.ConfirmPassword, changePassword.IsGraphical))
            {
                ShowPrevScreen();
            }
        }

        private void InitializeRegister()
        {
            _createUserMenuWpf = new CreateUserMenuControl();
            _createUserWpf = new CreateUserControl();
            _createUserMenuWpf.View = _createUserWpf;

            _createUserWpf.OnClose += RegisterUserWpf_OnClose;
            _createUserWpf.OnCreated += NewUserCreated;
            _createUserMenuWpf.OnHelp += OnHelp;
            RegisterScreen = new ScreenWithMenu
            {
                Menu = _createUserMenuWpf,
                Window = _createUserWpf,
            };
        }

        /// <summary>
        /// Fills the login menu with the new account's email and password and then runs the normal
        /// login path. A freshly registered user is therefore logged straight in.
        /// </summary>
        private void NewUserCreated(object sender, EventArgs e)
        {
            _loginMenu.Password = _createUserWpf.Password;
            _loginMenu.Login = _createUserWpf.Email;
            LoginPasswordSet(this, EventArgs.Empty);
        }

        void RegisterUserWpf_OnClose(object sender, EventArgs e)
        {
            ShowPrevScreen();
        }

        /// <summary>
        /// Links the main control, its menu and this window in both directions; the main control's
        /// Controller is assigned later in InitializeVariables.
        /// </summary>
        private void InitializeMain()
        {
            _mainWindowWpf = new MainWindowControl();
            _mainMenuWpf = new MainMenuWpfControl();

            _mainWindowWpf.MainForm = this;
            _mainWindowWpf.MainMenu = _mainMenuWpf;
            _mainMenuWpf.MainWindow = _mainWindowWpf;
            
            _mainMenuWpf.OnHelp += OnHelp;

            MainScreen = new ScreenWithMenu
                             {
                                 Menu = _mainMenuWpf,
                                 Window = _mainWindowWpf,
                             };
        }

        /// <summary>
        /// The graphical password body starts hidden; ShowFullLogonExecute reveals it when the user
        /// asks for the graphical logon.
        /// </summary>
        private void InitializeLogin()
        {
            _loginMenu = new LoginMenu();
            _loginBody = new GraphicalPasswordLoginWindow();

            _loginMenu.OnLogin += LoginPasswordSet;
            _loginMenu.OnClearPassword += LoginClearPassword_Click;
            _loginMenu.OnRegister += LoginRegister_Click;
            _loginMenu.OnShowGraphPass += ShowFullLogonExecute;
            _loginMenu.OnHelp += OnHelp;

            _loginBody.Show(visible: false);
            LoginScreen = new ScreenWithMenu
                              {
                                  Menu= _loginMenu, 
                                  Window= _loginBody,
                              };
        }

        /// <summary>
        /// Opens the help page with the system's default handler; a failure to launch is swallowed,
        /// so nothing is shown to the user.
        /// </summary>
        private void OnHelp(object sender, EventArgs e)
        {
            try
            {
                Process.Start("http://www.obridor.example/help");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Variable initialization runs off the UI thread so the login screen shows without waiting
        /// for the remote database. On failure the error box is marshalled by ShowError, and Close
        /// is posted back to the dispatcher because it must run on the UI thread.
        /// </summary>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {

            var t1 = DateTime.Now;

            Thread initializeThread = new Thread(() =>
                                                     {
                                                         if (!InitializeVariables())
                                                         {
                                                             ShowError(
                                                                 "Problems initializing variables. Please check internet connection and try again.");

                                                             Dispatcher.BeginInvoke(new Action(() => { Close(); }));
                                                         }
                                                     });

            initializeThread.Start();

            ShowFirstScreen();

            // The registration prompt uses the registry flag; a null answer is treated as No.
            if (NeverLogIn)
            {
                bool? result = ShowYNWarning("You should be registred user to use this software. Do you want register now?");
                if (result ?? false)
					ShowScreen(RegisterScreen);
            }
            var t2 = DateTime.Now;
            Trace.WriteLine("Loaded time = " + (t2 - t1));
        }

        /// <summary>
        /// If the ObriDor key is missing, OpenSubKey returns null and the exception leaves this
        /// false, so the prompt is skipped. If the key exists but has no LoggedIn value,
        /// Convert.ToBoolean(null) gives false and this returns true.
        /// </summary>
        public bool NeverLogIn
        {
            get
            {
                bool value = false;
                try
                {
                    RegistryKey reestr;
                    // Opened read-only under HKEY_LOCAL_MACHINE.
                    reestr = Registry.LocalMachine.OpenSubKey(@"Software\ObriDor");
                    value = !Convert.ToBoolean(reestr.GetValue("LoggedIn"));
                    reestr.Close();
                }
                catch
                {
                }
                return value;
            }
        }

        private void ShowFirstScreen()
        {
            ShowScreen(LoginScreen);
        }

        /// <summary>
        /// Every child of both grids is collapsed first, so only the chosen pair remains visible.
        /// Controls are added to a grid only the first time they are shown and are reused
        /// afterwards. Focus goes to the menu.
        /// </summary>
        private void ShowScreen(ScreenWithMenu screen)
        {
            HideAll(menuHolder);
            HideAll(bodyHolder);

            AddToGrid(menuHolder, screen.Menu);
            AddToGrid(bodyHolder, screen.Window);

            screen.Menu.Visibility = Visibility.Visible;
            screen.Window.Visibility = Visibility.Visible;
            screen.Menu.Focus();

            PrevScreen = CurrentScreen;
            CurrentScreen = screen;
        }

        private void HideAll(Grid holder)
        {
            foreach (UIElement control in holder.Children)
            {
                control.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Width, Height and alignment are copied from the holder only when the control is first
        /// added; later resizes of the holder are not copied again.
        /// </summary>
        private void AddToGrid(Grid holder, UserControl userControl)
        {
            if (!holder.Children.Contains(userControl))
            {
                holder.Children.Add(userControl);

                userControl.Width = holder.Width;
                userControl.Height = holder.Height;
                userControl.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                userControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            }
        }

        public void ShowPrevScreen()
        {
            ShowScreen(PrevScreen);
        }

        public void ShowRegisterScreen()
        {
            ShowScreen(RegisterScreen);
        }

        public void ShowChangePasswordScreen()
        {
            ShowScreen(ChangePasswordScreen);
        }

        /// <summary>
        /// When the typed password is empty, the password drawn on the graphical login body is used
        /// instead. Login goes ahead only when both login and password are non-empty. Success is
        /// judged by the controller's IsLoggedIn flag rather than by a return value.
        /// </summary>
        private void LoginPasswordSet(object sender, EventArgs e)
        {
            string login = _loginMenu.Login;
            string password = _loginMenu.Password;
            if (password.Length == 0)
            {
                //password help
                password = _loginBody.EvaluatePassword();
            }
            if (string.IsNullOrEmpty(login) == false && string.IsNullOrEmpty(password) == false)
            {
                WpfMessageBoxes.BackgroundOperationWindow.Start(this, "Logging in", () =>
                {
                    _controller.Login(login, password);
                });

                if (_controller.IsLoggedIn)
                {
                    WpfMessageBoxes.BackgroundOperationWindow.Start(this, "Generating\n    keys", () =>
                    {
                        // New keys are generated only when the user has no pass phrase or no
                        // private key, so an existing key pair is left alone.
                        if (string.IsNullOrEmpty(User.Phrase) || User.HasPrivateKey == false)
                        {
                            GenerateSecurityKeys();
                        }
                    });

                    // The tree is filled before the main screen is shown.
                    _mainWindowWpf.PopulateTreeView();
                    ShowScreen(MainScreen);
                    // After ShowScreen(MainScreen), PrevScreen holds the screen that was current
                    // when login finished. If that was the change-password screen, it is brought
                    // back on top of the main screen.
                    if (PrevScreen == ChangePasswordScreen) ShowChangePasswordScreen();
                }

            }
        }

        /// <summary>
        /// Clears both the typed password and the graphical one, so EvaluatePassword cannot fall
        /// back to an old drawing.
        /// </summary>
        private void LoginClearPassword_Click(object sender, EventArgs e)
        {
            _loginMenu.Password = string.Empty;
            _loginBody.ClearPassword();
        }

        /// <summary>
        /// Registration starts from the main control rather than switching screens here.
        /// </summary>
        private void LoginRegister_Click(object sender, EventArgs e)
        {
            _mainWindowWpf.RegisterClick();
        }

        private void ShowFullLogonExecute(object sender, EventArgs e)
        {
            _loginBody.Visibility = Visibility.Visible;
            _loginBody.Show(true);

        }

        /// <summary>
        /// Showing the version text is only queued with BeginInvoke, while the controller logoff
        /// runs immediately. IsLoggedIn is cleared before logging, so the "Logged off" message
        /// (marked not important) never reaches the log buffer. The login controls are reset and
        /// the graphical password is hidden again before the login screen returns.
        /// </summary>
        public void Logoff()
        {
            textVersion.Dispatcher.BeginInvoke(new Action(() =>
            {
                textVersion.Visibility = Visibility.Visible;
            }));
            _controller.Logoff();
            _controller.IsLoggedIn = false;
            AddLogMessage("Logged off", bImportant: false);
            _loginMenu.Reset();
            _loginBody.ClearPassword();
            _loginBody.Show(visible: false);
            ShowScreen(LoginScreen);
        }

        /// <summary>
        /// Returns false only when creating the controller or the database connection throws. The
        /// log buffer and the register control are initialized only on success, because both need
        /// the SQLite connection or dbConnect.
        /// </summary>
        private bool InitializeVariables()
        {
            var result = true;
            try
            {               
                _controller = new ProtectionController(this, this);
                dbConnect = new DBConnect(_controller);
                _controller.DbConnect = dbConnect;
                // Depends on _mainWindowWpf, which InitializeMain creates.
                _mainWindowWpf.Controller = _controller;
            }
            catch
            {
                ShowError("Unable to connect to the remote database.\r\nPlease, check internet connection.\r\nApplication will exit now");
                result = false;
            }

            if (result)
            {
                _logBuffer = new LogBuffer(sLiteConnect, this._controller);
                _createUserWpf.Initialize(dbConnect);
            }
            return result;
        }

        #region ILogger Members

        public void ShowError(string message)
        {
            ShowError(message, "Error");
        }

        /// <summary>
        /// Dispatcher.Invoke makes this callable from worker threads, such as the initialization
        /// thread in MainWindow_Loaded; the caller blocks until the box is closed.
        /// </summary>
        public void ShowError(string message, string title)
        {
            Dispatcher.Invoke(new Action(() => { Messages.ErrorMessage(message, title); }));
        }

        public void ShowWarning(string message)
        {
            Dispatcher.Invoke(new Action(() =>
                                             {
                                                 MessageBox.Show(this, message, "Warning", MessageBoxButton.OK,
                                                                 MessageBoxImage.Warning);
                                             }));
        }

        public void ShowMessage(MessageData message)
        {
            _mainWindowWpf.ShowMessage(message);
        }

        public bool? ShowYNWarning(string message)
        {
            return ShowYNWarning(message, "Warning");
        }

        /// <summary>
        /// Blocks the calling thread until the user answers on the UI thread. Returns true only for
        /// Yes and false otherwise; it never returns null, since userChoice starts as false and is
        /// only ever set to a bool.
        /// </summary>
        public bool? ShowYNWarning(string message, string title)
        {
            bool? userChoice = false;
            Dispatcher.Invoke(new Action(() =>
                                             {
                                                 MessageBoxResult result =
                                                     MessageBox.Show(this, message, title, MessageBoxButton.YesNo,
                                                                     MessageBoxImage.Warning);
                                                 userChoice = result == MessageBoxResult.Yes;
                                             }));

            return userChoice;
        }

        public void AddLogMessage(string text)
        {
            AddLogMessage(text, true);
        }

        /// <summary>
        /// The status line is updated for every message. Important messages also go to the visual
        /// log and, only while logged in, to the persistent log buffer; each of these copies gets a
        /// trailing CRLF.
        /// </summary>
        public void AddLogMessage(string text, bool bImportant)
        {
            Dispatcher.Invoke(new Action(() => { textStatus.Text = text; }));
            if (bImportant)
            {
                AddToVisualLog(text + "\r\n", false);
                if (_controller.IsLoggedIn)
                {
                    _logBuffer.AddMessage(text + "\r\n");
                }
            }
        }


        /// <summary>
        /// Buffered log lines are written only while a user is logged in.
        /// </summary>
        public void Flush()
        {
            if (_controller.IsLoggedIn)
                _logBuffer.Flush();
        }
        #endregion

        public void AddToVisualLog(string text, bool prepend)
        {
            _mainWindowWpf.AddToVisualLog(text, prepend);
        }

        public void HideProgressControls()
        {
            Dispatcher.Invoke(
                new Action(()=>{
                             progress.Visibility = Visibility.Hidden;
                             textProgress.Visibility = Visibility.Hidden;
                                           }));
        }

        public void ShowProgressControls()
        {
            Dispatcher.Invoke(
                new Action(() => {
                    progress.Visibility = Visibility.Visible;
                    textProgress.Visibility = Visibility.Visible;
                }));
        }
        /// <summary>
        /// A negative percentage is a reset that carries the total as its magnitude, and that total
        /// is stored in progress.Tag. Later positive values are scaled against that total. For
        /// example, -250 stores 250; a following 50 gives 50 × 100 / 250 = 20, and the text shows
        /// "50/250  20%". A positive update before any reset would find no total in Tag.
        /// </summary>
        public void UpdateUploadProgress(object sender, ProgressChangedEventArgs eventArgs)
        {
            Dispatcher.Invoke(new Action(() =>
                                             {
                                                 ShowProgressControls();
                                                 if (eventArgs.ProgressPercentage < 0)
                                                 {
                                                     //max set
                                                     progress.Minimum = 0;
                                                     progress.Maximum = 100;
                                                     progress.Tag = -eventArgs.ProgressPercentage;
                                                     progress.Value = 0;
                                                 }
                                                 else
                                                 {
                                                     var pos = eventArgs.ProgressPercentage;
                                                     var max = (int)progress.Tag;
                                                     var newpos = (int)Math.Round((double)(pos * 100) / max);
                                                     progress.Value = newpos;
                                                     textProgress.Text = pos + "/" +max +"  "+ newpos + "%";
                                                 }
                                             }));
        }

        /// <summary>
        /// Reads the picker's SelectedDate on the picker's dispatcher. When no date is picked, it
        /// falls back to the controller's current time.
        /// </summary>
        public DateTime DatePickerTime
        {
            get
            {
                DateTime? date = null;
                _mainMenuWpf.datePicker.Dispatcher.Invoke(
                    new Action(() => date = _mainMenuWpf.datePicker.SelectedDate));
                if (date == null)
                    return Controller.CurrentTime;
                else
                    return date.Value;
            }
        }
        public void ShowFtpAvailableSpace()
        {
            _mainWindowWpf.ShowFtpAvailableSpace();
        }

        public void UpdateDownloadProgress(int value, int max)
        {
        }

        /// <summary>
        /// Compares only the file name, without its path, against each FTP entry using
        /// case-sensitive ordinal equality, and only the first match decides. Yes keeps the result
        /// true and No returns false. While FtpConnect.StopFtp is set, no prompt is shown and a
        /// matching file is refused. A name with no match returns true.
        /// </summary>
        public bool CheckUploadFile(string file)
        {
            var result = true;
            file = System.IO.Path.GetFileName(file);
            var ftpList = FtpConnect.FilesList;
            var size = ftpList.Count;
            for (int i = 0; i < size; i++)
            {
                var fs = ftpList[i];
                if (file.Equals(fs.Name))
                {
                    bool? userChoice = false;
                    if (!FtpConnect.StopFtp)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            userChoice = ShowYNWarning(string.Format("Do you want to Overwrite the file: {0}", file), "Upload");
                        }));
                    }
					if (userChoice != false)
                    {
                        break;
                    }
                    else
                    {
                        result = false;
                    }
                    break;
                }

            }

            return result;
        }

        public List<FileStruct> UpdateFtpView()
        {
            return _mainWindowWpf.UpdateFtpView();
        }

        /// <summary>
        /// Appends to the caller's list instead of replacing its contents.
        /// </summary>
        public void UpdateFtpView(List<FileStruct> ftpFiles)
        {
            ftpFiles.AddRange(_mainWindowWpf.UpdateFtpView());
        }

        public void UpdateLocalDatabaseView()
        {
            _mainWindowWpf.UpdateLocalDatabaseView();
        }

        public void UpdateFilesView()
        {
            _mainWindowWpf.UpdateFilesView();
        }

        public void SetCurrentDbName(string name)
        {
            _mainWindowWpf.SetCurrentDbName(name);
        }

        public void ChangePassword()
        {
            Dispatcher.Invoke(new Action(() => _mainWindowWpf.ChangePasswordClick()));
        }

        /// <summary>
        /// Hides the version text asynchronously, the reverse of what Logoff does.
        /// </summary>
        public void PrepareControlsAfterLogin()
        {
            textVersion.Dispatcher.BeginInvoke(new Action(() =>
                                                              {
                                                                  textVersion.Visibility = Visibility.Hidden;
                                                              }));
            _mainWindowWpf.PrepareControlsAfterLogin();
        }

        /// <summary>
        /// Users with the Client role are never told about shared files. Other roles query the
        /// database and get true when at least one shared key exists.
        /// </summary>
        public bool CheckNewSharedFiles()
        {
            bool value = false;
            if (User.Role != UserRole.Client)
            {
                int numberOfFiles = dbConnect.GetSharedKeysCount(User.CustomerId, User.Password);
                value = numberOfFiles > 0;
            }
            return value;
        }

        /// <summary>
        /// Runs on the UI thread through Dispatcher.Invoke and blocks the caller until it finishes.
        /// It creates a new pass phrase and a 2048-bit RSA key pair. The public key is saved as XML
        /// without private parameters, and the CSP blob is exported with its private part included.
        /// </summary>
        public void GenerateSecurityKeys()
        {
            Dispatcher.Invoke(new Action(() =>
                                             {
                                                 _controller.GeneratePassPhrase();
                                                 var rsa = new System.Security.Cryptography.RSACryptoServiceProvider(2048);
                                                 var publicKey = rsa.ToXmlString(false);
                                                 rsa.ExportParameters(true);
                                                 _controller.SaveKeys(publicKey, rsa.ExportCspBlob(true));
                                             }));
        }

        /// <summary>
        /// The same time goes to both the menu and the main body.
        /// </summary>
        public void UpdateTime(DateTime value)
        {
            _mainMenuWpf.UpdateTime(value);
            _mainWindowWpf.UpdateTime(value);
        }

        public void NotifySharedFiles(bool show)
        {
            if(show)
                _mainWindowWpf.NotifyShareFiles();
            else
            {
                _mainWindowWpf.HideSharedFilesNotification();
            }
        }

        /// <summary>
        /// Null checks are needed because initialization may have failed before these objects were
        /// created. Nulling the fields also makes a second call do nothing.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (_logBuffer != null)
            {
                _logBuffer.Dispose();
                _logBuffer = null;
            }
            if (_controller != null)
            {
                _controller.Dispose();
                _controller = null;
            }
        }

        /// <summary>
        /// The main control logs off before the window does, which shows the login screen again
        /// while closing. Without a controller, when initialization failed, there is nothing to log
        /// off.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_controller == null)
                return;
            _mainWindowWpf.Logoff();
            Logoff();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
