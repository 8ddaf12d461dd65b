/*
 * Shows the users that keys can be shared with, as a multi-select list filled through DBConnect
 * with the user's customer id and password. A search can replace the list, and after OK the caller
 * reads the picked rows. Initialize must run before a search, because the search handler uses the
 * user and connection that Initialize stores.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ConnectCsharpToMysql;
using Connector.KeySharing;
using Utilities;

namespace WpfMessageBoxes
{
    /// <summary>
    /// Interaction logic for ChooseUsersWindow.xaml
    /// </summary>
    public partial class ChooseUsersWindow : Window
    {
        private UserData _user;
        private DBConnect _dbConnect;

        public ChooseUsersWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the users that keys can be shared with.
        /// </summary>
        internal void Initialize(UserData user, DBConnect dbConnect)
        {
            _user = user;
            _dbConnect = dbConnect;
            listUsers.ItemsSource = dbConnect.SelectUsers(user.CustomerId, user.Password);
        }

        public List<ChooseUserData> SelectedUsers
        {
            // Reads the selection at the time of the call, so the caller reads it after ShowDialog
            // returns true. No selection gives an empty list.
            get { return listUsers.SelectedItems.Cast<ChooseUserData>().ToList(); }
        }

        private void buttonSearch_Click(object sender, RoutedEventArgs e)
        {
            // The search result replaces the whole list, so rows selected before the search are no
            // longer selected.
            listUsers.ItemsSource = _dbConnect.SelectSearchUsers(_user.CustomerId, textSearch.Text, _user.Password);
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
