/*
 * Holds one file or folder entry for a transfer view, with display strings derived from its raw
 * values; within this class only Name raises PropertyChanged, so bindings to other properties
 * don't refresh when those properties change later.
 */
using Avalonia.Media.Imaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;

namespace BusinessLogic.WebRTC.Transfer.filefolder
{
    public class DirectoryItem : INotifyPropertyChanged
    {
        private string name;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public int CallBackCode { get; set; }
        public string CallBackStr { get; set; }
        public string Name
        {
            get => name;
            set
            {
                // Assigning the same name again raises no change event.
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }
        public string Type { get; set; }
        public string DisplayType
        {
            get
            {
                // Folders always show FolderType.Folder, whatever Type holds.
                return IsDirectory ? FolderType.Folder : Type;
            }
        }
        public Bitmap Icon { get; set; }
        public string FullPath { get; set; }
        public bool IsDirectory { get; set; }
        public bool IsRemoteSource { get; set; }
        public long FileLength { get; set; }
        public string Size { get; set; }
        /// <summary>
        /// DateTime.MinValue marks an unknown time, so LastModifiedDisplay returns an empty string
        /// instead of a date in year one.
        /// </summary>
        public DateTime LastModified { get; set; } = DateTime.MinValue;
        /// <summary>
        /// "g" gives the current culture's short date plus short time.
        /// </summary>
        public string LastModifiedDisplay => LastModified == DateTime.MinValue ? string.Empty : LastModified.ToString("g", System.Globalization.CultureInfo.CurrentCulture);
        public DateTime CreateTime { get; set; } = DateTime.MinValue;
        public string CreateTimeDisplay => CreateTime == DateTime.MinValue ? string.Empty : CreateTime.ToString("g", System.Globalization.CultureInfo.CurrentCulture);
        /// <summary>
        /// Starts as an empty list, so a file entry with no children can still be iterated without
        /// a null check.
        /// </summary>
        public List<DirectoryItem> Children { get; set; } = new List<DirectoryItem>();
    }
}
