/*
 * Lists the keys the user has shared, fetched through DBConnect with the customer id and password
 * kept from Initialize. The user can remove the selected shares, and the list is then fetched
 * again from the server.
 */
using System.Linq;
using System.Windows;
using ConnectCsharpToMysql;
using Connector.KeySharing;

namespace WpfMessageBoxes
{
    /// <summary>
    /// Interaction logic for SharedByMeWindow.xaml
    /// </summary>
    public partial class SharedByMeWindow : Window
    {
        private int _customerId;
        private string _password;
        private DBConnect _dbConnect;

        public SharedByMeWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the keys that the user shared.
        /// </summary>
        internal void Initialize(int customerId, string password, DBConnect dbConnect)
        {
            _customerId = customerId;
            _password = password;
            _dbConnect = dbConnect;
            listShared.ItemsSource = dbConnect.GetUserSharedKey(customerId, password);
        }

        private void buttonRemove_Click(object sender, RoutedEventArgs e)
        {
            // Each selected share is removed with its own call. With nothing selected, the handler
            // goes straight to fetching the list again.
            foreach (var item in listShared.SelectedItems.Cast<SharedByMeData>().ToList())
            {
                _dbConnect.RemoveSharedItem(item.Id, _customerId, _password);
            }
            // The list is fetched again instead of dropping rows locally, so it shows what the
            // server still holds after the removals.
            listShared.ItemsSource = _dbConnect.GetUserSharedKey(_customerId, _password);
        }
    }
}
