using System;
using System.Collections.ObjectModel;

namespace TALRORO.Common.Share
{
    /// <summary>The remote-control program's options, kept in Setting.json (AppDataPath.Setting).</summary>
    public class Setting
    {
        /// <summary>How the access password changes; the values follow the order of the password-type list.</summary>
        public enum RefreshPassword
        {
            NeverChange,
            RefreshDaily,
            RefreshOneByOne,
            RefreshPasswordWithLongTermConnection,
            NoRefresh
        }

        public bool RunAsService { get; set; }
        public bool AutoRun { get; set; }
        public bool PreventSleep { get; set; }
        public bool IsHidePassword { get; set; }
        public bool EachConnectAuthentication { get; set; }
        public bool EnableMic { get; set; } = true;
        public bool EnableSpeaker { get; set; } = true;
        public int MicIndex { get; set; }
        public int SpeakerIndex { get; set; }
        public bool DisableUserInput { get; set; }
        public bool DisableUserInputVisibily { get; set; }
        public bool SupportMaskDelay { get; set; }
        public bool LockScreen { get; set; }
        public RefreshPassword RefreshType { get; set; } = RefreshPassword.NeverChange;
        /// <summary>Encrypted with AppDataPath.EncryptPassword.</summary>
        public string AuthCodePassword { get; set; }
        public DateTime LastCheckRefreshTime { get; set; } = DateTime.MinValue;
        public DateTime LastCheckSessionTime { get; set; } = DateTime.MinValue;
        public int HistoryHWnd { get; set; } = -1;
        public string HistoryHWndType { get; set; }
        public string Email { get; set; }
        public ObservableCollection<RemoteUser> HistoryList { get; set; } = new ObservableCollection<RemoteUser>();
    }

    /// <summary>The device and account values, kept in Config.json (AppDataPath.Conf).</summary>
    public class AppConfig
    {
        public string DeviceName { get; set; } = Environment.MachineName;
        public string UsernameCameraFTP { get; set; }
        /// <summary>Encrypted with AppDataPath.EncryptPassword.</summary>
        public string PasswordCameraFTP { get; set; }
        public string EmailAddress { get; set; }
        public bool IsFirstScreenPermission { get; set; } = true;
        public bool IsFirstMicPermission { get; set; } = true;
        public bool IsFirstAccessibilityPermission { get; set; } = true;
    }
}
