/*
 * Shows four log texts (app info, app error, service info, service error) in tabs, reads them on a
 * background task whenever the control loads, and writes them to text blocks through the UI
 * dispatcher. Load keeps the texts in four fields and shows NoInfo for empty results.
 * changeFilePath is shared by Load, DeleteLocalLogFiles and tab changes: it picks a path for the
 * selected tab and OS and shows that path and its size only when the file exists. Other members
 * delete log files, open files or folders through the shell, and pass email-sending progress and
 * results to two callbacks.
 */
using Avalonia.Controls;
using TALRORO.Common.Util;
using Avalonia.Controls.Primitives;
using Avalonia.Threading;
using Avalonia.Interactivity;
using System;
using Avalonia.Controls.ApplicationLifetimes;

using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia.Platform;

using BusinessLogic.Email;
using SharedUI.Resource;
using Avalonia.Media;

namespace SharedUI
{
    public partial class EventLogUserControl : UserControl
    {
        /// <summary>
        /// Last texts read by Load, used only inside its UI update; Clear resets them to null.
        /// </summary>
        private string info = null;
        private string error = null;
        private string serviceInfo = null;
        private string serviceError = null;

        /// <summary>
        /// Called with true when sending starts and with false when ActionCallback arrives.
        /// </summary>
        public Action<bool>? ShowProgress;

        /// <summary>
        /// Gets the result flag and message passed on by ActionCallback, after ShowProgress(false).
        /// </summary>
        public Action<bool, string>? SendEmailResult;

        public EventLogUserControl()
        {
            InitializeComponent();

            // Load runs on every Loaded event, so the logs are read each time the control is
            // attached, not at construction.
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object? sender, RoutedEventArgs e)
        {
            Load();
        }

        public void Reload()
        {
            // Invoke finishes setting the placeholders before Load starts its background read, and
            // they stay visible until that read completes.
            Avalonia.Threading.Dispatcher.UIThread.Invoke(() => {

                tbInfoLog.Text = AppResource.Loading;
                tbErrorLog.Text = AppResource.Loading;
                tbServiceInfoLog.Text = AppResource.Loading;
                tbServiceErrorLog.Text = AppResource.Loading;
            });

            Load();
        }

        public void Load()
        {
            // The four reads run one after another on a pool thread. The second argument is 0 for
            // the info files and 1 for the error files, and GetLogFile/GetServiceLogFile are given
            // 0 and 2 to match.
            Task.Run(async () =>
            {
                info = await TALRORO.Common.Util.EventLog.GetLogTextAsync(TALRORO.Common.Util.LogUtil.GetLogFile(0), 0);
                error = await TALRORO.Common.Util.EventLog.GetLogTextAsync(TALRORO.Common.Util.LogUtil.GetLogFile(2), 1);

                serviceInfo = await TALRORO.Common.Util.EventLog.GetLogTextAsync(TALRORO.Common.Util.LogUtil.GetServiceLogFile(0), 0);
                serviceError = await TALRORO.Common.Util.EventLog.GetLogTextAsync(TALRORO.Common.Util.LogUtil.GetServiceLogFile(2), 1);

                // Results are marshalled to the UI thread. changeFilePath runs last because it
                // reads tcLog.SelectedIndex, a UI property.
                Avalonia.Threading.Dispatcher.UIThread.Invoke(() => {

                    tbInfoLog.Text = string.IsNullOrEmpty(info) ? AppResource.NoInfo : info;
                    tbErrorLog.Text = string.IsNullOrEmpty(error) ? AppResource.NoInfo : error;
                    tbServiceInfoLog.Text = string.IsNullOrEmpty(serviceInfo) ? AppResource.NoInfo : serviceInfo;
                    tbServiceErrorLog.Text = string.IsNullOrEmpty(serviceError) ? AppResource.NoInfo : serviceError;

                    changeFilePath();
                });
            });
        }

        /// <summary>
        /// Runs synchronously on the calling thread. If the root folder is missing it logs and
        /// returns without changing the UI.
        /// </summary>
        public void DeleteLocalLogFiles()
        {
            // common folder
            string cacheFolder = TALRORO.Common.Util.LogUtil.GetLogRoot();

            if (!Directory.Exists(cacheFolder))
            {
                LogUtil.LogError("SendEmailPage, Cache folder is empty");
                return;
            }
            // The root pass removes files whose names contain "info", "err" or "Service".
            this.deleteFiles(cacheFolder);

            // Only Windows keeps service logs in a Service subfolder. Elsewhere they sit in the
            // root, and names such as EVROVIAService.log are caught by the root pass.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string path = Path.Combine(cacheFolder, "Service");
                this.deleteFiles(path);
            }

            // Text blocks are set to NoInfo directly instead of being reloaded; changeFilePath
            // then hides the path panel for any file that no longer exists.
            Avalonia.Threading.Dispatcher.UIThread.Invoke(() => {

                // ui
                tbInfoLog.Text = AppResource.NoInfo;
                tbErrorLog.Text = AppResource.NoInfo;
                tbServiceInfoLog.Text = AppResource.NoInfo;
                tbServiceErrorLog.Text = AppResource.NoInfo;

                changeFilePath();
            });
        }

        /// <summary>
        /// Deletes only top-level files in parentPath, never subfolders. The name test is
        /// case-sensitive: "Info.log" is kept, while "EVROVIAService.log" matches "Service". The
        /// first exception (missing folder, locked file) ends the loop and is logged, so the files
        /// after it remain.
        /// </summary>
        private void deleteFiles(string parentPath)
        {
            try
            {
                var di = new DirectoryInfo(parentPath);
                var files = di.GetFiles();
                foreach (var file in files)
                {
                    if (file.Name.Contains("info") || file.Name.Contains("err") || file.Name.Contains("Service"))
                    {
                        file.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Blanks the texts to null rather than NoInfo and leaves the path panel as it was.
        /// </summary>
        public void Clear()
        {
            info = null;
            error = null;
            serviceInfo = null;
            serviceError = null;

            Avalonia.Threading.Dispatcher.UIThread.Invoke(() => {
                tbInfoLog.Text = null;
                tbErrorLog.Text = null;
                tbServiceInfoLog.Text = null;
                tbServiceErrorLog.Text = null;
            });
        }

        private void OnTabSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            // Guards against the handler running before tcLog has been assigned.
            if (this.tcLog == null)
            {
                return;
            }

            changeFilePath();
        }

        private void FileViewClick(object sender, RoutedEventArgs e)
        {
            // Opens the file in the shell's default app. When the panel is hidden, tbPath still
            // holds the last path shown; a missing file is only logged.
            if (File.Exists(tbPath.Text))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = tbPath.Text,
                    UseShellExecute = true
                });
            }
            else
            {
                LogUtil.LogError("File not found: " + tbPath.Text);
            }
        }

        private void changeFilePath()
        {
            // Tabs 0–3 map to app info, app error, service info and service error. Any other
            // index, such as -1 with nothing selected, leaves the panel as it is.
            int tabIndex = this.tcLog.SelectedIndex;

            switch (tabIndex)
            {
                case 0:
                    {
                        // Path.Combine adds a separator if the root lacks one, unlike the plain
                        // concatenation used for tabs 2 and 3.
                        string filePath = Path.Combine(TALRORO.Common.Util.LogUtil.GetLogRoot(), "info.log");
                        if (File.Exists(filePath))
                        {
                            this.spFilePath.IsVisible = true;
                            tbPath.Text = filePath;
                            tbSize.Text = getFileSize(filePath);
                        }
                        else
                        {
                            this.spFilePath.IsVisible = false;
                        }
                    }
                    break;
                case 1:
                    {
                        string filePath = Path.Combine(TALRORO.Common.Util.LogUtil.GetLogRoot(), "err.log");
                        if (File.Exists(filePath))
                        {
                            this.spFilePath.IsVisible = true;
                            tbPath.Text = filePath;
                            tbSize.Text = getFileSize(filePath);
                        }
                        else
                        {
                            this.spFilePath.IsVisible = false;
                        }
                    }
                    break;
                case 2:
                    {
                        string filePath = "";
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            // Plain concatenation: on Windows this reaches the Service subfolder
                            // only if the root ends with a separator.
                            filePath = TALRORO.Common.Util.LogUtil.GetLogRoot() + "Service\\info.log";
                        }
                        else
                        {
                            filePath = TALRORO.Common.Util.LogUtil.GetLogRoot() + "/EVROVIAService.log";
                        }
                        if (File.Exists(filePath))
                        {
                            this.spFilePath.IsVisible = true;
                            tbPath.Text = filePath;
                            tbSize.Text = getFileSize(filePath);
                        }
                        else
                        {
                            this.spFilePath.IsVisible = false;
                        }
                    }
                    break;
                case 3:
                    {
                        string filePath = "";
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            filePath = TALRORO.Common.Util.LogUtil.GetLogRoot() + "Service\\err.log";
                        }
                        else
                        {
                            // On non-Windows, tab 3 shows the root err.log, the same file as tab
                            // 1.
                            filePath = TALRORO.Common.Util.LogUtil.GetLogRoot() + "/err.log";
                        }
                        if (File.Exists(filePath))
                        {
                            this.spFilePath.IsVisible = true;
                            tbPath.Text = filePath;
                            tbSize.Text = getFileSize(filePath);
                        }
                        else
                        {
                            this.spFilePath.IsVisible = false;
                        }
                    }
                    break;
            }
        }

        private string getFileSize(string path)
        {
            FileInfo info = new FileInfo(path);
            // Rounds up to whole KB: 0 bytes gives 0 KB, 1 byte gives 1 KB, 1025 bytes gives 2 KB.
            int fileSize = (int)Math.Ceiling(info.Length / 1024d); // KB 단위
            string fileSizeStr = fileSize.ToString() + " KB";

            return fileSizeStr;
        }

        private void LogClick(object sender, RoutedEventArgs e)
        {
            // Opens the log root in the system file browser; nothing happens if it is null, empty
            // or missing.
            string logFolder = TALRORO.Common.Util.LogUtil.GetLogRoot();
            if (!string.IsNullOrEmpty(logFolder) && Directory.Exists(logFolder))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = logFolder,
                    UseShellExecute = true
                });
            }
        }

        private void ServiceLogClick(object sender, RoutedEventArgs e)
        {
            string logFolder = "";
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Same concatenation as the service tabs: the root needs a trailing separator to
                // reach the subfolder.
                logFolder = TALRORO.Common.Util.LogUtil.GetLogRoot() + "Service";
            }
            else
            {
                logFolder = TALRORO.Common.Util.LogUtil.GetLogRoot();
            }

            if (!string.IsNullOrEmpty(logFolder) && Directory.Exists(logFolder))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = logFolder,
                    UseShellExecute = true
                });
            }
        }



        /// <summary>
        /// Send the recent log to developer.
        /// </summary>
        /// <param name="msg"></param>
        public void StartSendEmail(string msg)
        {
            // With no auth code, nothing happens: no progress is shown and neither callback is
            // invoked.
            if (!string.IsNullOrEmpty(OBTARIO.SharedUI.App.AuthCode))
            {
                this.ShowProgress?.Invoke(true);

                // ActionCallback is passed as the completion handler, so progress is hidden and
                // the result reported when SendEmail calls back.
                SendEmail.Instance.SendEmails(msg, OBTARIO.SharedUI.App.AuthCode, this.ActionCallback);
            }
        }
        
        public void StopSendEmail()
        {
            // ShowProgress is not reset here; progress hides only if ActionCallback runs.
            SendEmail.Instance.StopSendLog();
        }

        private void ActionCallback(bool result, string message)
        {
            // Progress is hidden before the result is reported, so a result handler sees the
            // spinner already off.
            this.ShowProgress?.Invoke(false);
            this.SendEmailResult?.Invoke(result, message);
        }
    }
}
