// Stand-in for the commercial LogicNP FolderView WPF control, which no registry serves. It shows the
// folder tree from the machine's drives down, read as folders are expanded, and points its FileView
// at the folder the user selects.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using LogicNP.FileViewControl;

namespace LogicNP.FolderViewControl
{
    public class FolderViewWPF : TreeView
    {
        public FileViewWPF FileView { get; set; }

        public FolderViewWPF()
        {
            foreach (var drive in Directory.GetLogicalDrives())
                Items.Add(CreateItem(drive, drive));
            SelectedItemChanged += (s, e) =>
            {
                var item = e.NewValue as TreeViewItem;
                if (item != null && FileView != null)
                    FileView.CurrentFolder = (string)item.Tag;
            };
        }

        private static TreeViewItem CreateItem(string path, string name)
        {
            var item = new TreeViewItem { Header = name, Tag = path };
            item.Items.Add(null);
            item.Expanded += Expanded;
            return item;
        }

        private static void Expanded(object sender, RoutedEventArgs e)
        {
            var item = (TreeViewItem)sender;
            if (item.Items.Count != 1 || item.Items[0] != null)
                return;
            item.Items.Clear();
            try
            {
                foreach (var dir in Directory.GetDirectories((string)item.Tag))
                    item.Items.Add(CreateItem(dir, Path.GetFileName(dir)));
            }
            catch (UnauthorizedAccessException)
            {
            }
            e.Handled = true;
        }
    }
}
