/*
 * Acts as one shared facade over the platform window manager for permission checks, opening the
 * related settings, and sleep and screen-lock control. The Check methods return the manager's
 * answers directly. Most Open methods also clear the matching first-time flag in the shared
 * configuration and save it at once. The sleep and display methods forward straight to the manager
 * with no extra state.
 */
using Avalonia;
using PlatformAbstraction;
using TALRORO.Common.Share;

namespace BusinessLogic.Utils
{
    public class CheckPermission
    {
        private static CheckPermission m_Instacne = null;
        private static object m_SyncLock = new object();

        /// <summary>
        /// Double-checked locking so concurrent first callers share a single instance.
        /// </summary>
        public static CheckPermission Instance
        {
            get
            {
                if (m_Instacne == null)
                {
                    lock (m_SyncLock)
                    {
                        if (m_Instacne == null)
                        {
                            m_Instacne = new CheckPermission();
                        }
                    }
                }
                return m_Instacne;
            }
        }

        /// <summary>
        /// Obtained once when the singleton is created; every method below goes through it.
        /// </summary>
        private AppWindowManager appWinManager = AppWindowManager.GetInstance();

        public bool CheckScreenAndAudioPermission()
        {
            return appWinManager.HasScreenRecordingPermission();
        }

        /// <summary>
        /// After opening the setting, clears IsFirstScreenPermission and saves the configuration so
        /// the first screen-permission prompt counts as done.
        /// </summary>
        public void OpenScreenAndAudioSetting()
        {
            //需要重启生效 请告诉用户
            appWinManager.OpenScreenRecording();

            AppDataPath.Instance.Conf.IsFirstScreenPermission = false;
            AppDataPath.Instance.SaveConfig();
        }

        /// <summary>
        /// Same flag update as OpenScreenAndAudioSetting, but through the manager's system
        /// screen-recording call.
        /// </summary>
        public void OpenSystemScreenRecording()
        {
            appWinManager.OpenSystemScreenRecording();

            AppDataPath.Instance.Conf.IsFirstScreenPermission = false;
            AppDataPath.Instance.SaveConfig();
        }

        /// <returns> -1：Not Support   0：NotDetermined  1：Restricted 2：Denied  3：Authorized</returns>
        public int CheckMicPermission()
        {
            return appWinManager.HasMicrophonePermission();
        }

        /// <summary>
        /// Returns true only if Desktop, Documents and Downloads under the profile path from
        /// FilesIcon are all accessible; one denied folder makes the result false.
        /// </summary>
        public bool CheckFilesFolders()
        {
            //windows
            FilesIcon filesIcon = FilesIcon.GetInstance();
            string mac_user = filesIcon.GetWindowsUserProfile();

            string deskDir = System.IO.Path.Combine(mac_user, "Desktop");
            bool isDesk = appWinManager.CanAccessPath(deskDir);

            string docDir = System.IO.Path.Combine(mac_user, "Documents");
            bool isDoc = appWinManager.CanAccessPath(docDir);

            string downloadDir = System.IO.Path.Combine(mac_user, "Downloads");
            bool isDownload = appWinManager.CanAccessPath(downloadDir);

            return (isDesk && isDoc && isDownload);
        }

        public void OpenMicSetting()
        {
            appWinManager.OpenMicrophone();

            AppDataPath.Instance.Conf.IsFirstMicPermission = false;
            AppDataPath.Instance.SaveConfig();
        }

        /// <summary>
        /// Requests microphone access instead of opening a settings page, yet clears
        /// IsFirstMicPermission just as OpenMicSetting does.
        /// </summary>
        public void OpenSystemMicSetting()
        {
            appWinManager.RequestMicrophonePermission();

            AppDataPath.Instance.Conf.IsFirstMicPermission = false;
            AppDataPath.Instance.SaveConfig();
        }

        /// <summary>
        /// Unlike the other Open methods, leaves the configuration untouched.
        /// </summary>
        public void OpenFilesFoldersSetting()
        {
            appWinManager.OpenFilesAndFolderSetting();
        }

        public bool CheckRemotePermission()
        {
            return appWinManager.IsAccessibilityGranted();
        }

        public void OpenRemoteSetting()
        {
            appWinManager.OpenAccessibilitySettings();

            AppDataPath.Instance.Conf.IsFirstAccessibilityPermission = false;
            AppDataPath.Instance.SaveConfig();
        }

        /// <summary>
        /// Makes the same two calls as OpenRemoteSetting.
        /// </summary>
        public void OpenSystemAccessibility()
        {
            appWinManager.OpenAccessibilitySettings();

            AppDataPath.Instance.Conf.IsFirstAccessibilityPermission = false;
            AppDataPath.Instance.SaveConfig();
        }

        /// <summary>
        /// Each Prevent method has a matching Allow method that forwards to the manager's
        /// counterpart.
        /// </summary>
        public void PreventSleep()
        {
            appWinManager.PreventSleep();
        }

        public void AllowSleep()
        {
            appWinManager.AllowSleep();
        }

        public void PreventDisplaySleep()
        {
            appWinManager.PreventDisplaySleep();
        }

        public void AllowDisplaySleep()
        {
            appWinManager.AllowDisplaySleep();
        }

        public bool CheckIsScreenLocked()
        {
            return appWinManager.IsScreenLocked();
        }

        /// <summary>
        /// Forwards the display id to IsDisplaySleeping, so true means that display is reported as
        /// sleeping.
        /// </summary>
        public bool CheckIsScreenDisplay(int id)
        {
            return appWinManager.IsDisplaySleeping(id);
        }
    }
}
