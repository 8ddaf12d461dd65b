using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace GraphicalPassword
{
    public delegate void SelectedImageChangedEvent(object sender, SelectedImageChangedEventArgs e);

    /// <summary>
    /// Interaction logic for ThumbnailViewer.xaml
    /// </summary>
    public partial class ThumbnailViewer : UserControl
    {
        private string _path;

        public event SelectedImageChangedEvent SelectedImageChanged;

        public ThumbnailViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets or gets the path of the images when GraphicalPasswordLoginWindow is used as a control
        /// </summary>
        public string Path
        {
            get { return _path; }
            set
            {
                _path = value;
                ScanFolder();
            }
        }

        public void ScanFolder()
        {
            PanelImages.Items.Clear();
            if (Directory.Exists(_path))
            {
                // Add all the validimages in the Images folder to the Tab
                foreach (string fileName in Directory.GetFiles(_path, "*.png"))
                {
                    PanelImages.Items.Add(GetThumbnailImage(fileName));
                }
            }
        }

        /// <summary>
        /// Creates a thumbnail image for a file.
        /// The file name is stored in the Tag property so the full image can be loaded later
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private System.Windows.Controls.Image GetThumbnailImage(string fileName)
        {
            Image image = new Image();
            image.Tag = fileName;

            image.Width = 100;
            image.Height = 100;
            image.Margin = new Thickness(5, 5, 5, 5);

            BitmapImage src = new BitmapImage();
            src.BeginInit();
            src.UriSource = new Uri(System.IO.Path.GetFullPath(fileName));
            src.DecodePixelWidth = 100;
            src.DecodePixelHeight = 100;
            src.EndInit();
            image.Source = src;

            return image;
        }


        private void PanelImages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // We check if there a SelectedImage with no delegates it may cause an exception
            // Also if the Event is set but Multiselect is enabled don't do anything because you don't know which element is the selected one
            if (PanelImages.SelectedItems.Count == 1 && SelectedImageChanged != null)
            {
                SelectedImageChanged(this, new SelectedImageChangedEventArgs(PanelImages.SelectedItem as Image));
            }
        }


        public void ClearSelection()
        {
            PanelImages.SelectedIndex = -1;
        }
    }
}
