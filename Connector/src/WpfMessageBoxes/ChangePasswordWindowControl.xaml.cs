/*
 * Relays edits in three password entries, for the old, new and confirmation password, to a menu
 * control by passing each entry's evaluated value to the matching setter. The internal methods are
 * commands for that menu side: they show one entry while hiding the other two, clear a single
 * entry, or close. Closing hides all three entries and calls Show(false) on each before raising
 * OnClose.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfMessageBoxes
{
    /// <summary>
    /// Interaction logic for ChangePasswordWindowControl.xaml
    /// </summary>
    public partial class ChangePasswordWindowControl : UserControl
    {
        /// <summary>
        /// Raised last in CloseClick, after every entry is hidden, and skipped when no handler is
        /// attached.
        /// </summary>
        public event EventHandler OnClose;
        public ChangePasswordWindowControl()
        {
            InitializeComponent();
            oldPassword.PasswordChanged += new EventHandler(oldPassword_PasswordChanged);
            newPassword.PasswordChanged += new EventHandler(newPassword_PasswordChanged);
            confirmPassword.PasswordChanged += new EventHandler(confirmPassword_PasswordChanged);
        }

        void confirmPassword_PasswordChanged(object sender, EventArgs e)
        {
            Menu.SetConfirmPassword(confirmPassword.EvaluatePassword());
        }

        void newPassword_PasswordChanged(object sender, EventArgs e)
        {
            Menu.SetNewPassword(newPassword.EvaluatePassword());
        }

        void oldPassword_PasswordChanged(object sender, EventArgs e)
        {
            Menu.SetOldPassword(oldPassword.EvaluatePassword());
        }

        /// <summary>
        /// Must be assigned before any password changes, since the three handlers call it with no
        /// null check.
        /// </summary>
        public ChangePasswordMenuControl Menu { get; set; }

        internal void CloseClick()
        {
            oldPassword.Visibility = newPassword.Visibility = confirmPassword.Visibility = Visibility.Hidden;
            oldPassword.Show(false);
            newPassword.Show(false);
            confirmPassword.Show(false);
            if (OnClose != null)
            {
                OnClose(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// After this method or either of the two below it, only one entry is visible and the other
        /// two are hidden.
        /// </summary>
        internal void OldGraphPassClick()
        {
            oldPassword.Visibility = Visibility.Visible;
            newPassword.Visibility = confirmPassword.Visibility = Visibility.Hidden;
        }

        internal void NewGraphPassClick()
        {
            newPassword.Visibility = Visibility.Visible;
            oldPassword.Visibility = confirmPassword.Visibility = Visibility.Hidden;
        }

        internal void ConfirmGraphPassClick()
        {
            confirmPassword.Visibility = Visibility.Visible;
            oldPassword.Visibility = newPassword.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Clears only the named entry and leaves its visibility unchanged.
        /// </summary>
        internal void OldPassClearClick()
        {
            oldPassword.ClearPassword();
        }

        internal void NewPassClearClick()
        {
            newPassword.ClearPassword();
        }

        internal void ConfirmPassClearClick()
        {
            confirmPassword.ClearPassword();
        }
    }
}
