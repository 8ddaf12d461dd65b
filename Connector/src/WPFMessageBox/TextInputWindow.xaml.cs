/*
 * A modal prompt whose OK button sets DialogResult to true, which closes the window shown with
 * ShowDialog; the caller then reads its text box.
 */
using System.Windows;

namespace WPFMessageBox
{
    /// <summary>
    /// Interaction logic for TextInputWindow.xaml
    /// </summary>
    public partial class TextInputWindow : Window
    {
        public TextInputWindow()
        {
            InitializeComponent();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
