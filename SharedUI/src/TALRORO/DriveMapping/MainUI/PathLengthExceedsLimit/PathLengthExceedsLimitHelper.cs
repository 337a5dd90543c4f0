using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Threading;
using DataContract.Command;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.Code.WebDAV.Windows;

namespace TALRORO.DriveMapping.MainUI.PathLengthExceedsLimit
{
    /// <summary>
    /// Handles the proxy's "path too long" notice: finds the local folder that holds the long
    /// names and opens one PathLengthExceedsLimitWindow for it at a time.
    /// </summary>
    public class PathLengthExceedsLimitHelper
    {
        private static readonly PathLengthExceedsLimitHelper _instance = new PathLengthExceedsLimitHelper();
        public static PathLengthExceedsLimitHelper Instance
        {
            get { return _instance; }
        }

        private readonly HashSet<string> _paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new object();
        private LongPathMessage _lastMessage;
        private bool _hasShownWindow;

        private PathLengthExceedsLimitHelper()
        {
        }

        /// <summary>
        /// The cloud path and the local path of the folder a notice is about. The drive is the
        /// mapped one whose URL holds HostWithPort; MapPath is the folder inside that drive.
        /// Both are "" when no mapped drive matches.
        /// </summary>
        public Tuple<string, string> GetCloudPathAndLocalPath(LongPathMessage message)
        {
            string cloudPath = string.Empty;
            string localPath = string.Empty;
            if (message == null)
            {
                return new Tuple<string, string>(cloudPath, localPath);
            }
            try
            {
                DirInfo drive = XMLHelper.ReadXML("").FirstOrDefault(d => !string.IsNullOrEmpty(d.driveURL) && !string.IsNullOrEmpty(message.HostWithPort)
                    && d.driveURL.IndexOf(message.HostWithPort, StringComparison.OrdinalIgnoreCase) >= 0);
                if (drive != null)
                {
                    string mapPath = (message.MapPath ?? string.Empty).Replace('/', '\\').TrimEnd('\\');
                    if (!mapPath.StartsWith("\\"))
                    {
                        mapPath = "\\" + mapPath;
                    }
                    localPath = drive.driveLetter + ":" + mapPath;
                    cloudPath = ProxyServer.ConvertLocalPathToProxyPath(localPath) ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message + "---" + ex.StackTrace);
            }
            return new Tuple<string, string>(cloudPath, localPath);
        }

        /// <summary>
        /// Keeps item as the notice the next window shows and returns its local folder.
        /// </summary>
        public string GetLocalPath(LongPathMessage item)
        {
            _lastMessage = item;
            return GetCloudPathAndLocalPath(item).Item2;
        }

        public bool HasShownWindow()
        {
            return _hasShownWindow;
        }

        public void SetHasShowWindow(bool hasShown)
        {
            _hasShownWindow = hasShown;
        }

        /// <summary>
        /// Brings the folder localPath up in Explorer (Windows) and opens the window for the last
        /// notice, unless a window for this folder is already open. True when a window opens.
        /// </summary>
        public bool IsOpenedPathWithFileExplorer(string localPath)
        {
            if (_lastMessage == null || string.IsNullOrEmpty(localPath))
            {
                return false;
            }
            lock (_lock)
            {
                if (_paths.Contains(localPath))
                {
                    return false;
                }
            }

            if (OperatingSystem.IsWindows() && !FileExplorerMgr.GetOpenedExplorerPaths().Contains(localPath, StringComparer.OrdinalIgnoreCase))
            {
                FileExplorerMgr.OpenFolder(localPath);
            }

            LongPathMessage message = _lastMessage;
            SetHasShowWindow(true);
            Dispatcher.UIThread.Post(() =>
            {
                PathLengthExceedsLimitWindow window = new PathLengthExceedsLimitWindow();
                window.UpdateLongPathMessage(message);
                window.Closed += (s, e) => RemovePath(localPath);
                MainWindow owner = MainWindow._mainW;
                if (owner != null && owner.IsVisible)
                {
                    window.Show(owner);
                }
                else
                {
                    window.Show();
                }
            });
            return true;
        }

        /// <summary>
        /// Marks localPath as handled by an open window.
        /// </summary>
        public void AddPath(string localPath)
        {
            if (string.IsNullOrEmpty(localPath))
            {
                return;
            }
            lock (_lock)
            {
                _paths.Add(localPath);
            }
        }

        public void RemovePath(string localPath)
        {
            if (string.IsNullOrEmpty(localPath))
            {
                return;
            }
            lock (_lock)
            {
                _paths.Remove(localPath);
            }
        }
    }
}
