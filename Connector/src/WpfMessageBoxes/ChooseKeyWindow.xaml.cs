using System.Collections.Generic;
using System.Windows;
using Connector;

namespace WpfMessageBoxes
{
    /// <summary>
    /// Interaction logic for ChooseKeyWindow.xaml
    /// </summary>
    public partial class ChooseKeyWindow : Window
    {
        public ChooseKeyWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets the user pick which of the local database's entries holds the key of the file.
        /// </summary>
        /// <returns>the chosen entry, or null on cancel</returns>
        public LocalDBFileEntry ShowDialog(string fullPath, List<LocalDBFileEntry> entries)
        {
            textFile.Text = "Several keys fit " + fullPath + ". Choose the one to use:";
            listEntries.ItemsSource = entries;
            listEntries.SelectedIndex = 0;
            return ShowDialog() == true ? listEntries.SelectedItem as LocalDBFileEntry : null;
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
