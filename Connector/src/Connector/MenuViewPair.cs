/*
 * Holds two WPF controls, a menu and a view, as properties.
 */
using System.Windows.Controls;

namespace Connector
{
    class MenuViewPair
    {
        public Control Menu { get; set; }
        public Control View { get; set; }
    }



}
