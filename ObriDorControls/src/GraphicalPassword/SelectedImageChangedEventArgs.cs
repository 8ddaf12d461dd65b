/*
 * Resolves a selected thumbnail to the full-size BitmapImage named by its Tag, which holds either
 * a file name or an image loaded by an earlier selection.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace GraphicalPassword
{
    public class SelectedImageChangedEventArgs : EventArgs
    {
        private System.Windows.Media.Imaging.BitmapImage _image;
        public System.Windows.Media.Imaging.BitmapImage Image
        {
            get { return _image; }
        }

        public SelectedImageChangedEventArgs(System.Windows.Controls.Image image)
        {
            object tag = image.Tag;


            _image = tag as System.Windows.Media.Imaging.BitmapImage;

            if (_image == null)
            {
                string filename = tag as string;

                _image = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.IO.Path.GetFullPath(filename)));
                // Caching the image keeps the same instance for later selections, so ImageCells
                // still matches that image's cells by reference.
                image.Tag = _image;
            }
        }
    }
}
