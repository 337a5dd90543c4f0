using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace TALRORO.Common.Share
{
    /// <summary>One entry of the connection history (Setting.HistoryList). The IsVisible* and IsOnline values only steer the list and are not saved.</summary>
    public class RemoteUser : INotifyPropertyChanged
    {
        private string _remoteAuthCode;
        private string _remotePassword;
        private string _pcName;
        private string _remoteName;
        private string _tipStr;
        private string _status;
        private bool _isOnline;
        private bool _isVisibleDisplayName = true;
        private bool _isVisibleRemoteName;
        private bool _isVisiblePassword;

        public event PropertyChangedEventHandler PropertyChanged;

        public string RemoteAuthCode { get => _remoteAuthCode; set => Set(ref _remoteAuthCode, value); }
        /// <summary>Encrypted with AppDataPath.EncryptPassword.</summary>
        public string RemotePassword { get => _remotePassword; set => Set(ref _remotePassword, value); }
        public string PcName { get => _pcName; set => Set(ref _pcName, value); }
        public string RemoteName { get => _remoteName; set => Set(ref _remoteName, value); }
        public string TipStr { get => _tipStr; set => Set(ref _tipStr, value); }
        public string Status { get => _status; set => Set(ref _status, value); }
        public DateTime LastSaveTime { get; set; }

        [JsonIgnore]
        public bool IsOnline { get => _isOnline; set => Set(ref _isOnline, value); }
        [JsonIgnore]
        public bool IsVisibleDisplayName { get => _isVisibleDisplayName; set => Set(ref _isVisibleDisplayName, value); }
        [JsonIgnore]
        public bool IsVisibleRemoteName { get => _isVisibleRemoteName; set => Set(ref _isVisibleRemoteName, value); }
        [JsonIgnore]
        public bool IsVisiblePassword { get => _isVisiblePassword; set => Set(ref _isVisiblePassword, value); }

        /// <summary>Callers pass the online text when the device answered and an empty status otherwise.</summary>
        public void UpdateOnlineStatus(string status)
        {
            Status = status;
            IsOnline = !string.IsNullOrEmpty(status);
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
