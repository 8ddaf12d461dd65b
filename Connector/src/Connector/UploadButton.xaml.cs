/*
 * Exposes the XAML-defined upload button as UnderlyingButton, so outside code can wire it up
 * without touching the markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Connector
{
    /// <summary>
    /// Interaction logic for UploadButton.xaml
    /// </summary>
    public partial class UploadButton : UserControl
    {
        public UploadButton()
        {
            InitializeComponent();
        }
        public Button UnderlyingButton
        {
            get { return this.UploadButtonObject; }
        }
    }
}
