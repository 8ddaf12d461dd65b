/*
 * Wraps a login form whose Login and Password properties read and write the text box and password
 * box directly. Each button click raises the matching event for subscribers. The login path
 * disables its button while OnLogin handlers run and re-enables it even if a handler throws.
 * Pressing Return in the password box takes the same path. Reset clears only the password.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Connector.CustomControls
{
    /// <summary>
    /// Interaction logic for LoginMenu.xaml
    /// </summary>
    public partial class LoginMenu: UserControl
    {
        public string Login
        {
            get { return _login.Text; }
            set { _login.Text = value; }
        }
        public string Password
        {
            get { return _password.Password; }
            set { _password.Password = value; }
        }

        public event EventHandler OnLogin;
        public event EventHandler OnClearPassword;
        public event EventHandler OnRegister;
        public event EventHandler OnShowGraphPass;
        public event EventHandler OnHelp;

        public LoginMenu()
        {
            InitializeComponent();
        }

        private void LoginClick(object sender, RoutedEventArgs e)
        {
            // The request is skipped when nobody subscribes or when the button is already
            // disabled, so a Return press that reaches here during a running login handler does
            // nothing.
            if (OnLogin != null && loginButton.IsEnabled)
            {
                try
                {
                    loginButton.IsEnabled = false;
                    OnLogin(this, EventArgs.Empty);
                }
                finally
                {
                    // Runs even when a handler throws, so a failed login never leaves the button
                    // disabled.
                    loginButton.IsEnabled = true;
                }
            }
        }

        private void ClearPasswordClick(object sender, RoutedEventArgs e)
        {
            if (OnClearPassword != null)
            {
                OnClearPassword(this, EventArgs.Empty);
            }
        }

        private void RegisterClick(object sender, RoutedEventArgs e)
        {
            if (OnRegister != null)
            {
                OnRegister(this, EventArgs.Empty);
            }
        }

        private void ShowGraphPassClick(object sender, RoutedEventArgs e)
        {
            if (OnShowGraphPass != null)
            {
                OnShowGraphPass(this, EventArgs.Empty);
            }
        }

        private void HelpClick(object sender, RoutedEventArgs e)
        {
            if (OnHelp != null)
            {
                OnHelp(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The login name is kept so the user only has to retype the password.
        /// </summary>
        internal void Reset()
        {
            _password.Password = String.Empty;
        }

        private void _password_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key== Key.Return)
            {
                // Sending Return through LoginClick applies the same subscriber and enabled checks
                // as a button click; a new RoutedEventArgs is made because the key event's
                // arguments are not click arguments.
                LoginClick(sender, new RoutedEventArgs());
            }
        }
    }
}
