// Stand-in for the commercial LogicNP FileView WPF control, which no registry serves. It holds only the
// members that MainWindowControl uses: a multi-select list of the files of CurrentFolder that follows
// changes on disk, and a right-click menu built by the PopupContextMenu handlers. The shell's own
// commands are not offered, so the menu starts empty and holds the items the handlers add.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LogicNP.FileViewControl
{
    public enum ShellCommands
    {
        Cut,
        Copy,
        Rename,
        NewFolder,
        Delete
    }

    public class ListItem
    {
        public string Path { get; set; }
        public string DisplayName { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    public class FileViewEventArgs : EventArgs
    {
    }

    public class ShellMenuItem
    {
        public string Caption { get; set; }
        public ShellCommands Command { get; set; }
        public int Index { get; internal set; }
    }

    public class ShellMenu
    {
        private readonly List<ShellMenuItem> _items = new List<ShellMenuItem>();

        public int ItemCount
        {
            get { return _items.Count; }
        }

        public ShellMenuItem GetItem(int index)
        {
            return _items[index];
        }

        public void RemoveItem(int index)
        {
            _items.RemoveAt(index);
            for (int i = index; i < _items.Count; i++)
                _items[i].Index = i;
        }

        public ShellMenuItem FindItem(string caption)
        {
            return _items.FirstOrDefault(item => item.Caption == caption);
        }

        public ShellMenuItem AddItem(string caption)
        {
            var item = new ShellMenuItem { Caption = caption, Index = _items.Count };
            _items.Add(item);
            return item;
        }
    }

    public class PopupContextMenuEventArgs : EventArgs
    {
        public bool BackgroundMenu { get; internal set; }
        public ShellMenu ShellMenu { get; internal set; }
    }

    public class CustomContextMenuItemSelectEventArgs : EventArgs
    {
        public string Caption { get; internal set; }
    }

    public class FileViewWPF : ListView
    {
        private string _currentFolder;
        private FileSystemWatcher _watcher;

        public event EventHandler<FileViewEventArgs> AfterSelectionChange;
        public event EventHandler<PopupContextMenuEventArgs> PopupContextMenu;
        public event EventHandler<CustomContextMenuItemSelectEventArgs> CustomContextMenuItemSelect;

        public FileViewWPF()
        {
            SelectionMode = SelectionMode.Extended;
            SelectionChanged += (s, e) => AfterSelectionChange?.Invoke(this, new FileViewEventArgs());
            ContextMenu = new ContextMenu();
            ContextMenuOpening += OnContextMenuOpening;
            CurrentFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        }

        public string CurrentFolder
        {
            get { return _currentFolder; }
            set
            {
                _currentFolder = value;
                if (_watcher != null)
                    _watcher.Dispose();
                _watcher = null;
                if (Directory.Exists(value))
                {
                    _watcher = new FileSystemWatcher(value);
                    FileSystemEventHandler changed = (s, e) => Dispatcher.BeginInvoke(new Action(Refresh));
                    _watcher.Created += changed;
                    _watcher.Deleted += changed;
                    _watcher.Renamed += (s, e) => changed(s, e);
                    _watcher.EnableRaisingEvents = true;
                }
                Refresh();
            }
        }

        private void Refresh()
        {
            var selected = new HashSet<string>(SelectedItems.Cast<ListItem>().Select(item => item.Path));
            Items.Clear();
            if (!Directory.Exists(_currentFolder))
                return;
            foreach (var file in Directory.GetFiles(_currentFolder).OrderBy(f => f))
            {
                var item = new ListItem { Path = file, DisplayName = System.IO.Path.GetFileName(file) };
                Items.Add(item);
                if (selected.Contains(file))
                    SelectedItems.Add(item);
            }
        }

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var args = new PopupContextMenuEventArgs { BackgroundMenu = SelectedItems.Count == 0, ShellMenu = new ShellMenu() };
            PopupContextMenu?.Invoke(this, args);
            ContextMenu.Items.Clear();
            for (int i = 0; i < args.ShellMenu.ItemCount; i++)
            {
                var caption = args.ShellMenu.GetItem(i).Caption;
                var menuItem = new MenuItem { Header = caption };
                menuItem.Click += (s, a) => CustomContextMenuItemSelect?.Invoke(this, new CustomContextMenuItemSelectEventArgs { Caption = caption });
                ContextMenu.Items.Add(menuItem);
            }
            if (ContextMenu.Items.Count == 0)
                e.Handled = true;
        }
    }
}
