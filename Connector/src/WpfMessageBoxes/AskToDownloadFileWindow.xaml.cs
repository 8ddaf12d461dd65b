/*
 * Yes/No dialog: each button sets DialogResult (true for Yes, false for No) and closes, so
 * ShowDialog returns the answer, and the caller reads IsStoreAnswer afterwards.
 */
using System.Windows;

namespace WpfMessageBoxes
{
    /// <summary>
    /// Interaction logic for AskToDownloadFileWindow.xaml
    /// </summary>
    public partial class AskToDownloadFileWindow : Window
    {
        public AskToDownloadFileWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True only when the checkbox is checked; an unchecked or indeterminate (null) state gives
        /// false.
        /// </summary>
        public bool IsStoreAnswer => checkDontAsk.IsChecked == true;

        private void buttonNo_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        private void buttonYes_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }
    }
}
