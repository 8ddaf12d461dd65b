using System.Windows;
using System.Windows.Controls;

namespace Connector
{
    /// <summary>
    /// Interaction logic for ThreeStateButton.xaml
    /// </summary>
    public partial class ThreeStateButton : UserControl
    {
        public ThreeStateButton()
        {
            // Named elements from the XAML are null until this runs.
            InitializeComponent();
        }
    }
}
