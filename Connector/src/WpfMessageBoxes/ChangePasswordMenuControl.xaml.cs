/*
 * Holds the old, new and confirm password boxes. Graphical-pad, clear and close clicks are passed
 * to View, while the change and help buttons raise events that may have no handler. The Set
 * methods fill a box from a graphical pad and mark IsGraphical. Nothing here sets IsGraphical back
 * to false, not even the clear buttons.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfMessageBoxes
{
    /// <summary>
    /// Interaction logic for ChangePasswordMenuControl.xaml
    /// </summary>
    public partial class ChangePasswordMenuControl : UserControl
    {
        public ChangePasswordMenuControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be assigned before any button is clicked.
        /// </summary>
        public ChangePasswordWindowControl View { get; set; }
        public event EventHandler OnPasswordChange;
        public event EventHandler OnHelp;

        /// <summary>
        /// Reads the box live, so the value reflects both typing and the Set methods.
        /// </summary>
        public string OldPassword
        {
            get { return textOldPassword.Password; }
        }

        public string NewPassword
        {
            get { return textNewPassword.Password; }
        }

        public string ConfirmPassword
        {
            get { return textConfirmPassword.Password; }
        }

        /// <summary>
        /// True once a graphical pad has given a password.
        /// </summary>
        public bool IsGraphical { get; private set; }

        public void SetOldPassword(string password)
        {
            // Null becomes an empty string, so the box is never given null.
            textOldPassword.Password = password ?? string.Empty;
            IsGraphical = true;
        }

        public void SetNewPassword(string password)
        {
            textNewPassword.Password = password ?? string.Empty;
            IsGraphical = true;
        }

        public void SetConfirmPassword(string password)
        {
            textConfirmPassword.Password = password ?? string.Empty;
            IsGraphical = true;
        }

        /// <summary>
        /// Throws a NullReferenceException when View was never assigned.
        /// </summary>
        private void OldGraphPassClick(object sender, RoutedEventArgs e)
        {
            View.OldGraphPassClick();
        }

        private void NewGraphPassClick(object sender, RoutedEventArgs e)
        {
            View.NewGraphPassClick();
        }

        private void ConfirmGraphPassClick(object sender, RoutedEventArgs e)
        {
            View.ConfirmGraphPassClick();
        }

        private void OldPassClearClick(object sender, RoutedEventArgs e)
        {
            // The box is emptied here first, then View is told about the clear.
            textOldPassword.Password = string.Empty;
            View.OldPassClearClick();
        }

        private void NewPassClearClick(object sender, RoutedEventArgs e)
        {
            textNewPassword.Password = string.Empty;
            View.NewPassClearClick();
        }

        private void ConfirmPassClearClick(object sender, RoutedEventArgs e)
        {
            textConfirmPassword.Password = string.Empty;
            View.ConfirmPassClearClick();
        }

        private void ChangeClick(object sender, RoutedEventArgs e)
        {
            // With no subscriber, the click does nothing.
            if (OnPasswordChange != null)
                OnPasswordChange(this, EventArgs.Empty);
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            View.CloseClick();
        }

        private void HelpClick(object sender, RoutedEventArgs e)
        {
            // As with the change button, the click is ignored when nobody listens.
            if (OnHelp != null)
                OnHelp(this, EventArgs.Empty);
        }
    }
}
