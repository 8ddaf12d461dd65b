/*
 * Menu bar that forwards New, Register and Close clicks to the CreateUserControl held in View, and
 * raises OnHelp for Help; View must be set before any of those three items is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfMessageBoxes
{
    /// <summary>
    /// Interaction logic for CreateUserMenuControl.xaml
    /// </summary>
    public partial class CreateUserMenuControl : UserControl
    {
        public CreateUserMenuControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Assigned by the owner; if left null, the New, Register and Close handlers throw
        /// NullReferenceException.
        /// </summary>
        public CreateUserControl View { get; set; }
        public event EventHandler OnHelp;

        private void NewMenuItem_Click(object sender, RoutedEventArgs e)
        {
            View.NewClick();
        }

        private void RegisterMenuItem_Click(object sender, RoutedEventArgs e)
        {
            View.RegisterClick();
        }

        private void CloseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            View.CloseClick();
        }

        private void HelpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Help does nothing when no handler is subscribed.
            if (OnHelp != null)
                OnHelp(this, EventArgs.Empty);
        }
    }
}
