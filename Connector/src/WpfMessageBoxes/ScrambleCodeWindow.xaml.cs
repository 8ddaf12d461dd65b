/*
 * Password dialog whose OK button is enabled only while the password, ignoring spaces, is empty or
 * 10 to 30 characters long. Each password change re-runs that check, and keys other than letters,
 * top-row digits, Backspace, Space and Left/Right are swallowed. The ShowDialog overload sets the
 * OK caption and title before showing modally.
 */
using System.Windows;
using System.Windows.Input;

namespace WpfMessageBoxes
{
    /// <summary>
    /// Interaction logic for ScrambleCodeWindow.xaml
    /// </summary>
    public partial class ScrambleCodeWindow : Window
    {
        public ScrambleCodeWindow()
        {
            InitializeComponent();
        }

        public string ButtonOkText 
        {
            get { return buttonOk.Content as string; } 
            set { buttonOk.Content = value; }
        }

        public string Password
        {
            get { return password.Password; }
            set { password.Password = value; }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is (10..30) || 0; for example "abc def" has 6
        /// non-space characters, failing both, so OK is disabled.
        /// </summary>
        private bool IsPasswordValid => password.Password.Replace(" ",string.Empty).Length >= 10 &&
                                        password.Password.Replace(" ", string.Empty).Length <= 30 ||
                                        password.Password.Replace(" ", string.Empty).Length == 0;

        internal void UpdateEnabledStates()
        {
            buttonOk.IsEnabled = IsPasswordValid;
        }

        private void password_PasswordChanged(object sender, RoutedEventArgs e) 
        {
            this.UpdateEnabledStates();
        }

        private void password_KeyDown(object sender, KeyEventArgs e)
        {
            // Key.D0 through Key.Z is one contiguous range of top-row digits and letters; numeric
            // keypad digits lie outside it and are blocked.
            var ok = (e.Key >= Key.D0 && e.Key <= Key.Z
                || e.Key == Key.Back || e.Key == Key.Space
                || e.Key == Key.Left || e.Key == Key.Right);

            if(!ok)
                e.Handled = true;
        }

        public bool? ShowDialog(string buttonText, string formTitle)
        {
            buttonOk.Content = buttonText;
            Title = formTitle;

            return this.ShowDialog();
        }
    }
}
