using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Utilities
{
    public static class IconGetter
    {
        /// <summary>
        /// The icon that the shell shows for the file, or null when it has none.
        /// </summary>
        public static BitmapSource GetIcon(string path)
        {
            using (var icon = Icon.ExtractAssociatedIcon(path))
            {
                if (icon == null)
                {
                    return null;
                }
                return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }
    }
}
