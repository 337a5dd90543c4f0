using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TALRORO.Common.WebDAV
{
    /// <summary>
    /// One mapped drive: letter, cloud folder, name, URL and kind. It goes to the drive proxy as
    /// JSON (Newtonsoft) and into the drive-record XML; the drive lists bind to it, so every change
    /// is announced through PropertyChanged.
    /// </summary>
    public class DirInfo : INotifyPropertyChanged
    {
        /// <summary>How a drive is mounted. WEBDAV is the same value as WebDAV, whose name the drive record stores.</summary>
        public enum DirType
        {
            WebDAV = 0,
            WEBDAV = WebDAV,
            NET = 1,
        }

        private string _driveLetter = string.Empty;
        private string _cloudPath = string.Empty;
        private string _driveName = string.Empty;
        private string _driveURL = string.Empty;
        private DirType _driveType = DirType.WebDAV;
        private bool _isChecked;
        private bool _isEnabled = true;
        private DriveMappingSettingUser _userType = DriveMappingSettingUser.Default;
        private string _customerID = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The letter alone, e.g. "X".</summary>
        public string driveLetter { get => _driveLetter; set => Set(ref _driveLetter, value); }

        /// <summary>The cloud folder, with backslashes, e.g. "\Docs".</summary>
        public string cloudPath { get => _cloudPath; set => Set(ref _cloudPath, value); }

        public string driveName { get => _driveName; set => Set(ref _driveName, value); }

        /// <summary>The WebDAV address the proxy serves the drive at.</summary>
        public string driveURL { get => _driveURL; set => Set(ref _driveURL, value); }

        public DirType driveType { get => _driveType; set => Set(ref _driveType, value); }

        /// <summary>Chosen in a list to be mapped.</summary>
        public bool isChecked { get => _isChecked; set => Set(ref _isChecked, value); }

        /// <summary>False while the drive is disconnected.</summary>
        public bool isEnabled { get => _isEnabled; set => Set(ref _isEnabled, value); }

        /// <summary>Which settings entry the drive came from.</summary>
        public DriveMappingSettingUser userType { get => _userType; set => Set(ref _userType, value); }

        public string customerID { get => _customerID; set => Set(ref _customerID, value); }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
