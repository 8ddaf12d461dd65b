/*
 * One chosen cell: the image instance and its 0-based column and row; Clone makes a shallow copy
 * that shares the image.
 */
using System.Windows.Media.Imaging;

namespace GraphicalPassword
{
    public class SelectedSquare
    {
        public System.Windows.Media.Imaging.BitmapImage Image { get; set; }

        public int X { get; set; }
        public int Y { get; set; }

        internal SelectedSquare Clone()
        {
            return (SelectedSquare)MemberwiseClone();
        }
    }

}
