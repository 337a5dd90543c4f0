/*
 * Pairs a local file path with the local time it was recorded, so callers can tell how long a
 * downloaded file has existed.
 */
using System;

namespace TALRORO.DriveMapping.MainUI.ShellMenu
{
    /// <summary>
    /// 下载文件信息
    /// </summary>
    public class DownloadFileInfo
    {
        /// <summary>
        /// 本地文件路径
        /// </summary>
        private string filePath;
        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        /// <summary>
        /// 下载时间 - 用于追踪存在的时间
        /// </summary>
        private DateTime downloadTime;
        public DateTime DownloadTime
        {
            get { return downloadTime; }
            set { downloadTime = value; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public DownloadFileInfo(string path)
        {
            FilePath = path;
            // The timestamp is taken once, from the local clock, at construction. Comparisons
            // against it should also use local time.
            DownloadTime = DateTime.Now;
        }
    }
}
