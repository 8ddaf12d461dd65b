/*
 * Wraps a XAML-defined download button and exposes it as UnderlyingButton, so outside code can
 * wire it up without touching the markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Connector
{
    /// <summary>
    /// Interaction logic for DownloadButton.xaml
    /// </summary>
    public partial class DownloadButton : UserControl
    {
        public DownloadButton()
        {
            InitializeComponent();
        }

        public Button UnderlyingButton
        {
            get { return this.DownloadButtonObject; }
        }
    }

}
