/*
 * Holds one file-sharing entry as a WPF dependency object. Its file name, FTP flag, item list and
 * progress value are dependency properties, so bindings see their changes. The list-view item,
 * size and remote name are plain auto-properties.
 */
using System.Collections;
using System.Windows;
using System.Windows.Forms;

namespace Connector.CustomControls
{
    class SharingItem : DependencyObject
    {
        public string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }
        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(string), typeof(SharingItem));

        /// <summary>
        /// Registered without metadata, so the value starts false and the bool cast in the getter
        /// never gets null.
        /// </summary>
        public bool IsDownloadToFtp
        {
            get { return (bool)GetValue(IsDownloadToFtpProperty); }
            set { SetValue(IsDownloadToFtpProperty, value); }
        }
        public static readonly DependencyProperty IsDownloadToFtpProperty = DependencyProperty.Register("IsDownloadToFtp", typeof(bool), typeof(SharingItem));

        public IEnumerable AvailableItems
        {
            get { return (IEnumerable)GetValue(AvailableItemsProperty); }
            set { SetValue(AvailableItemsProperty, value); }
        }
        public static readonly DependencyProperty AvailableItemsProperty = DependencyProperty.Register("AvailableItems", typeof(IEnumerable), typeof(SharingItem));

        public int ProgressValue
        {
            get { return (int)GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value); }
        }
        public static readonly DependencyProperty ProgressValueProperty = DependencyProperty.Register("ProgressValue", typeof(int), typeof(SharingItem));
        /// <summary>
        /// Plain auto-properties from here on: they are not dependency properties, so bindings get
        /// no change notice when they are set.
        /// </summary>
        public ListViewItem SelectedItem{ get; set;}

        public int FileSize { get; set; }

        public string RemoteFileName { get; set; }
    }
}
