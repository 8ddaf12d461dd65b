/*
 * Shows a list of SharingItem objects in the listKeys list view and lets callers walk those rows
 * with a callback that fills a fresh Result list. When a combo box inside a row reports exactly
 * one new selection, the handler climbs the visual tree to the enclosing ListViewItem and stores
 * the chosen entry on that row's SharingItem. Two static helpers search the WPF visual tree for
 * the first element of a given type: one walks up through parents, the other searches down
 * depth-first.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Connector.CustomControls;

namespace Connector.CustomControls
{
    /// <summary>
    /// Interaction logic for KeyToFile.xaml
    /// </summary>
    public partial class KeyToFile : UserControl
    {
        internal List<SharingItem> Result { get; set; }

        public KeyToFile()
        {
            InitializeComponent();
        }

        internal void SetKeyAndFile(List<SharingItem> files)
        {
            listKeys.ItemsSource = files;
        }

        internal delegate void ItemIterator(List<SharingItem> result, object currentItem, object argument);

        internal void IterateItems(ItemIterator iterator)
        {
            IterateItems(iterator, null);
        }

        internal void IterateItems(ItemIterator iterator, object argument)
        {
            // Result is replaced on every call, so entries from an earlier iteration never carry
            // over; the iterator callback adds to this new list.
            Result = new List<SharingItem>();

            foreach(var item in listKeys.Items)
            {
                iterator(Result, item, argument);
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a single added item is stored; a selection that only removes items leaves
            // SelectedItem unchanged.
            if (e.AddedItems.Count == 1)
            {
                var attachedItem = FindAncestor<ListViewItem>(sender as DependencyObject);
                var sharingItem = attachedItem.DataContext as SharingItem;
                // The "as" cast yields null when the added entry is not a Windows Forms
                // ListViewItem.
                sharingItem.SelectedItem = e.AddedItems[0] as System.Windows.Forms.ListViewItem;
            }
        }

        public static T FindAncestor<T>(DependencyObject dependencyObject)
            where T : class
        {
            DependencyObject target = dependencyObject;

            // The starting element itself is never tested, only its parents; the loop ends with
            // null once the root's parent is reached.
            do
            {
                target = VisualTreeHelper.GetParent(target);
            }
            while (target != null && !(target is T));

            return target as T;
        }

        public static T FindChild<T>(DependencyObject dependencyObject)
            where T : class
        {
            DependencyObject target = null;
            
            // Depth-first: each child is tested before its own subtree is searched, so the first
            // match in child order wins and stops the loop.
            for (int i = 0, count = VisualTreeHelper.GetChildrenCount(dependencyObject); i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(dependencyObject, i);
                if (child != null && child is T)
                {
                    target = child;
                    break;
                }

                if (child != null)
                    target = FindChild<T>(child) as DependencyObject;

                if (target != null)
                    break;
            }

            return target as T;
        }
    }
}
