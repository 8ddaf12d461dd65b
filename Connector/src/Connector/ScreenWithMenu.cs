/*
 * Pairs two WPF user controls, one held as Menu and one as Window.
 */
using System.Windows.Controls;

namespace Connector
{
    class ScreenWithMenu
    {
        public UserControl Menu { get; set; }

        public UserControl Window { get; set; }
    }
}
