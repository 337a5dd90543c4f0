using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Avalonia.Media.Imaging;

namespace TALRORO.DriveMapping.MainUI.ShellMenu
{
    /// <summary>
    /// A node of the contacts tree of SelectContactsWindow: a contact group with its members as
    /// Items, or one member. Checking a group checks all its members; a group is checked exactly
    /// when all its members are. Every change of IsChecked raises the static
    /// CheckedStateChanged.
    /// </summary>
    public class TreeViewContactItem : INotifyPropertyChanged
    {
        public static event EventHandler CheckedStateChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isChecked;
        private bool _isExpanded;
        private bool _updatingFromChild;
        private bool _updatingChildren;

        public ObservableCollection<TreeViewContactItem> Items { get; } = new ObservableCollection<TreeViewContactItem>();

        public TreeViewContactItem Parent { get; set; }

        public string HeaderText { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public bool IsGroup { get; set; }

        public Bitmap Icon { get; set; }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));
                }
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                {
                    return;
                }
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));

                if (!_updatingFromChild)
                {
                    _updatingChildren = true;
                    try
                    {
                        foreach (TreeViewContactItem child in Items)
                        {
                            child.IsChecked = value;
                        }
                    }
                    finally
                    {
                        _updatingChildren = false;
                    }
                }
                Parent?.UpdateFromChildren();
                CheckedStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void UpdateFromChildren()
        {
            if (_updatingChildren)
            {
                return;
            }
            bool allChecked = Items.Count > 0 && Items.All(child => child.IsChecked);
            _updatingFromChild = true;
            try
            {
                IsChecked = allChecked;
            }
            finally
            {
                _updatingFromChild = false;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
