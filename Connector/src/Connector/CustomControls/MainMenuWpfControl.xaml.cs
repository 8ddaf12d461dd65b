/*
 * Provides a WPF menu bar that hands each menu click to the MainWindowControl held in MainWindow,
 * which does the actual work. MainWindow must therefore be set before any click or update reaches
 * this control. The owner calls UpdateMenus to show only the items allowed for the current user's
 * role, and calls UpdateEncryptDecryptStates when the file selection changes. Both updates, like
 * UpdateTime, run through the dispatcher so that callers on other threads can use them. The remove
 * item also accepts drag-and-drop and picks a delete operation from the format of the dragged
 * data.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using ObriDorControls;


using DragEventArgs = System.Windows.DragEventArgs;

namespace Connector.CustomControls
{
    /// <summary>
    /// Interaction logic for MainMenuWpfControl.xaml
    /// </summary>
    public partial class MainMenuWpfControl : UserControl
    {
        /// <summary>
        ///     Occurs when the help menu is showed
        /// </summary>
        public event EventHandler OnHelp;

        /// <summary>
        /// The owning window assigns this, and every click handler and UpdateMenus dereference it,
        /// so using the control before it is set throws a NullReferenceException.
        /// </summary>
        internal MainWindowControl MainWindow
        {
            get;
            set;
        }

        public MainMenuWpfControl()
        {
            InitializeComponent();
            datePicker.SelectedDateFormat = System.Windows.Controls.DatePickerFormat.Long;
        }

        private void HomeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.HomeClicked();
        }

        private void BackMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.BackClicked();
        }

        private void EncryptMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The item is disabled while EncryptClicked runs so that it cannot be clicked again
            // during the call, and afterwards the captured state is restored rather than forced to
            // true, so an item that was disabled stays disabled.
            bool enabled = this.menuEncrypt.IsEnabled;
            this.menuEncrypt.IsEnabled = false;
            MainWindow.EncryptClicked();
            this.menuEncrypt.IsEnabled = enabled;
        }

        private void DecryptMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.DecryptClicked();
        }

        private void RemoveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.RemoveClicked();
        }

        private void LogoffMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.LogoffClicked();
        }

        /// <param name="hasNormalFile">true if there are normal files 
        /// selected in the local files viewer</param> 
        /// <param name="hasEncryptedFile">true if there are encrypted 
        /// files selected in the local files viewer</param>
        internal void UpdateEncryptDecryptStates(bool hasNormalFile, bool hasEncryptedFile)
        {
            // Invoke blocks the caller until the UI thread has applied both states, and a call
            // made on the UI thread runs directly.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Each item is enabled only for a selection of one kind. For example, (true,
                // false) enables encrypt and disables decrypt, while a mixed (true, true) or an
                // empty (false, false) selection disables both.
                this.menuDecrypt.IsEnabled = hasEncryptedFile && !hasNormalFile;
                this.menuEncrypt.IsEnabled = !hasEncryptedFile && hasNormalFile;
            }));
        }

        /// <summary>
        ///     Handles the Click event of the register menu item
        /// </summary>
        /// <param name="sender">
        ///     Source of the event.
        /// </param>
        /// <param name="e">
        ///     Event arguments.
        /// </param>
        private void menuRegister_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.RegisterClick();
        }

        /// <summary>
        ///     Handles the Click event of the change password menu item
        /// </summary>
        /// <param name="sender">
        ///     Source of the event.
        /// </param>
        /// <param name="e">
        ///     Event arguments.
        /// </param>
        private void menuChangePassword_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ChangePasswordClick();
        }

        private void menuBackupLocalDb_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.BackupLocalDbClick();
        }

        private void menuRestoreLocalDb_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.RestoreLocalDbClick();
        }

        private void menuDeleteLocalBackup_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.DeleteLocalBackupClick();
        }

        private void menuSharedWithMe_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.SharedWithMeClick();
        }

        private void menuSharedByMe_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.SharedByMeClick();
        }

        private void menuAdmin_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.AdminClick();
        }

        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ExitClick();
        }

        private void HelpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The check skips raising the event when no handler is attached.
            if (OnHelp != null)
                OnHelp(this, EventArgs.Empty);
        }

        public void UpdateMenus()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // Everything is collapsed first so that items from an earlier role do not stay
                // visible after a role change, for example from corporate down to free.
                RemoveAllItems();

                // Roles build on each other, and each case adds the items of the roles below it. A
                // guest sees no items at all, and any role not listed also leaves everything
                // collapsed.
                switch (MainWindow.User.Role)
                {
                    case UserRole.GuestUser:
                        break;
                    case UserRole.FreeUser:
                        InsertFreeItems();
                        break;
                    case UserRole.CorporateUser:
                        InsertFreeItems();
                        InsertCorporateItems();
                        break;
                    case UserRole.Administrator:
                        InsertFreeItems();
                        InsertCorporateItems();
                        InsertAdminItems();
                        break;
                }
            }));
        }

        /// <summary>
        ///     Collapses all the menu items in the strip
        /// </summary>
        private void RemoveAllItems()
        {
            // Only MenuItem and Separator children are collapsed, and any other child type keeps
            // its current visibility.
            foreach (var obj in menuMenu.Items)
            {
                var item = obj as MenuItem;
                if (item != null)
                    item.Visibility = Visibility.Collapsed; 
                else
                {
                    var separator = obj as Separator;
                    if (separator != null)
                        separator.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void InsertAdminItems()
        {
        }

        private void InsertCorporateItems()
        {
            // The separator is shown only together with the shared items, so a free user does not
            // see a separator with nothing after it.
            corporateSeparator.Visibility = Visibility.Visible;
            menuSharedWithMe.Visibility = Visibility.Visible;
            menuSharedByMe.Visibility = Visibility.Visible;
        }

        private void InsertFreeItems()
        {
            menuRegister.Visibility = Visibility.Visible;
            menuChangePassword.Visibility = Visibility.Visible;
            menuBackupLocalDb.Visibility = Visibility.Visible;
            menuRestoreLocalDb.Visibility = Visibility.Visible; 
            menuDeleteLocalBackup.Visibility = Visibility.Visible; 
            exitSeparator.Visibility = Visibility.Visible;
            menuExit.Visibility = Visibility.Visible;
        }

        internal void UpdateTime(DateTime value)
        {
            datePicker.Dispatcher.Invoke(new Action(() =>
            {
                // Only the date part is used, so the time of day is ignored, and the calendar will
                // not display days before this date.
                datePicker.DisplayDateStart = value.Date;
            }));
        }

        private void RemoveMenuItemDragOver(object sender, DragEventArgs e)
        {
            // GetFormats returns the names of the formats, and Contains here is an exact,
            // case-sensitive match on each name.
            var formats = e.Data.GetFormats();
            // Only local database records, remote files and local file names accept a move. For
            // every other format the effect is None.
            if (formats.Contains("localDbData") || formats.Contains("ftpFiles") || formats.Contains("FileNameW"))
                e.Effects = DragDropEffects.Move;
            else e.Effects = DragDropEffects.None;
        }

        private void RemoveMenuItemDrop(object sender, DragEventArgs e)
        {
            var formats = e.Data.GetFormats();
            
            // The formats are tested in the same order as in the drag-over handler, and the first
            // match wins. Data that carries both ftpFiles and FileNameW is therefore handled as a
            // remote delete.
            if (formats.Contains("localDbData"))
            {
                var localDBData = e.Data.GetData("localDbData") as LocalDBFileEntry;
                // The delete is done on MainWindow's own current selection, and the dropped object
                // is not passed on.
                MainWindow.DeleteLocalDBRecords();
            }
            else if (formats.Contains("ftpFiles"))
            {
                MainWindow.DeleteRemoteFiles();
            }
            else if (formats.Contains("FileNameW"))
            {
                // FileNameW data holds an array of file paths, and the cast throws if the data is
                // not a string array.
                MainWindow.DeleteLocalFiles((string[])e.Data.GetData("FileNameW"));
            }
            else
            {
                Trace.WriteLine("Test");
            }

        }
    }
}
