using System;
using System.Windows;

namespace WpfMessageBoxes
{
    /// <summary>
    /// Interaction logic for SharingOptionsWindow.xaml
    /// </summary>
    public partial class SharingOptionsWindow : Window
    {
        public SharingOptionsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// "&gt;=": the file may be decrypted from SelectedDate on, "&lt;=": until SelectedDate,
        /// empty: at any time.
        /// </summary>
        public string SharedOption
        {
            get
            {
                if (radioFrom.IsChecked == true)
                    return ">=";
                if (radioUntil.IsChecked == true)
                    return "<=";
                return string.Empty;
            }
        }

        /// <summary>
        /// Today when no date is picked.
        /// </summary>
        public DateTime SelectedDate
        {
            get { return datePicker.SelectedDate ?? DateTime.Today; }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
