using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LoadingControl.Control
{
    /// <summary>
    /// One bar of the LoadingAnimation spinner.
    /// </summary>
    public class Block : Border
    {
        public Block()
        {
            Background = Brushes.SteelBlue;
            CornerRadius = new CornerRadius(4);
        }
    }
}
