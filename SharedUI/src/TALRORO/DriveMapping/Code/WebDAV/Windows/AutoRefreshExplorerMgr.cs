using System;
using System.Collections.Generic;
using System.Linq;
using TALRORO.Common.Util;

namespace TALRORO.DriveMapping.Code.WebDAV.Windows
{
    /// <summary>
    /// Keeps open Explorer windows on the mapped drives current. MainWindow calls, about once a
    /// second: ScanOpenedExplorer (which mapped folders are open), IteratorPaths (refresh each of
    /// them every SynchronizeTime minutes while IsEnableSynchronize is on) and
    /// IteratorRefreshFromProxyDict (refresh the folders the proxy reported as changed).
    /// </summary>
    public class AutoRefreshExplorerMgr
    {
        /// <summary>
        /// Open folders on mapped drives, with the time each was last refreshed.
        /// </summary>
        private readonly Dictionary<string, DateTime> _openedPaths = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Folders the proxy reported as changed, with the time they were reported.
        /// </summary>
        private static readonly Dictionary<string, DateTime> _refreshFromProxyDict = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        private static readonly object _proxyDictLock = new object();

        public AutoRefreshExplorerMgr()
        {
        }

        /// <summary>
        /// Reads which folders the open Explorer windows show and keeps those on mapped drives. A
        /// newly opened folder counts as just refreshed; a closed one is dropped.
        /// </summary>
        public void ScanOpenedExplorer()
        {
            List<string> opened = FileExplorerMgr.GetOpenedExplorerPaths();
            if (opened.Count == 0)
            {
                _openedPaths.Clear();
                return;
            }

            HashSet<string> mappedLetters = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (DirInfo dir in XMLHelper.ReadXML(""))
            {
                if (!string.IsNullOrEmpty(dir.driveLetter))
                {
                    mappedLetters.Add(dir.driveLetter.Substring(0, 1));
                }
            }

            HashSet<string> current = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string path in opened)
            {
                if (path.Length >= 2 && path[1] == ':' && mappedLetters.Contains(path.Substring(0, 1)))
                {
                    current.Add(path);
                }
            }

            foreach (string path in _openedPaths.Keys.Where(p => !current.Contains(p)).ToList())
            {
                _openedPaths.Remove(path);
            }
            foreach (string path in current)
            {
                if (!_openedPaths.ContainsKey(path))
                {
                    _openedPaths[path] = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Refreshes each open mapped folder whose last refresh is SynchronizeTime minutes (10 by
        /// default) or more ago, while IsEnableSynchronize is on.
        /// </summary>
        public void IteratorPaths()
        {
            if (_openedPaths.Count == 0)
            {
                return;
            }
            if (!TALRORO.Common.Util.StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("IsEnableSynchronize"), true))
            {
                return;
            }
            long minutes = TALRORO.Common.Util.StringUtil.StrToLong(WebDAVConfigHelper.Singleleton.GetValue("SynchronizeTime"));
            if (minutes < 1)
            {
                minutes = 10;
            }

            DateTime now = DateTime.Now;
            foreach (string path in _openedPaths.Keys.ToList())
            {
                if ((now - _openedPaths[path]).TotalMinutes >= minutes)
                {
                    LogUtil.LogInfo("Auto refresh explorer: " + path);
                    FileExplorerMgr.RefreshItem(path);
                    _openedPaths[path] = now;
                }
            }
        }

        /// <summary>
        /// Refreshes, once each, the folders queued by FileExplorerMgr.RefreshItemsFromProxy since
        /// the last call.
        /// </summary>
        public static void IteratorRefreshFromProxyDict()
        {
            List<string> paths;
            lock (_proxyDictLock)
            {
                if (_refreshFromProxyDict.Count == 0)
                {
                    return;
                }
                paths = _refreshFromProxyDict.Keys.ToList();
                _refreshFromProxyDict.Clear();
            }
            foreach (string path in paths)
            {
                if (!FileExplorerMgr.RefreshItem(path))
                {
                    LogUtil.LogError("Failed to refresh " + path + " from proxy");
                }
            }
        }

        internal static void AddRefreshFromProxy(IEnumerable<string> paths)
        {
            lock (_proxyDictLock)
            {
                foreach (string path in paths)
                {
                    if (!string.IsNullOrEmpty(path))
                    {
                        _refreshFromProxyDict[path] = DateTime.Now;
                    }
                }
            }
        }

        /// <summary>
        /// Forgets the open folders and the queued ones (the refresh loop has stopped).
        /// </summary>
        public void Reset()
        {
            _openedPaths.Clear();
            lock (_proxyDictLock)
            {
                _refreshFromProxyDict.Clear();
            }
        }
    }
}
