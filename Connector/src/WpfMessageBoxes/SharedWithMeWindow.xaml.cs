using System;
using System.Linq;
using System.Windows;
using ConnectCsharpToMysql;
using Connector.KeySharing;
using Utilities;

namespace WpfMessageBoxes
{
    /// <summary>
    /// Interaction logic for SharedWithMeWindow.xaml
    /// </summary>
    public partial class SharedWithMeWindow : Window
    {
        private UserData _user;
        private DBConnect _dbConnect;
        private IProtectionController _controller;
        private Action _refresh;

        public SharedWithMeWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The folder that the files are offered to be saved in.
        /// </summary>
        public string Path
        {
            get { return textPath.Text; }
            set { textPath.Text = value; }
        }

        /// <summary>
        /// Lists the keys shared with the user; refresh updates the main window after a download.
        /// </summary>
        internal void Initialize(UserData user, DBConnect dbConnect, IProtectionController controller, Action refresh)
        {
            _user = user;
            _dbConnect = dbConnect;
            _controller = controller;
            _refresh = refresh;
            listShared.ItemsSource = dbConnect.GetSharedWithMe(user.CustomerId, user.Password);
        }

        private void buttonDownload_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in listShared.SelectedItems.Cast<SharedKeyData>().ToList())
            {
                _controller.DownloadSharedWithMe(item);
            }
            _refresh();
            var left = _dbConnect.GetSharedWithMe(_user.CustomerId, _user.Password);
            listShared.ItemsSource = left;
            if (left.Count == 0)
            {
                _controller.NotifySharedFiles(false);
            }
        }
    }
}
