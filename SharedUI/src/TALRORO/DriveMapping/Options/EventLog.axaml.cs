/*
 * Reads the tails of five log files, the service info, error and perf logs and the UI info and
 * error logs, and shows four of them in text boxes on an options panel. It keeps copies of all
 * five for a support email. The constructor calls loadLog, which clears the fields and starts one
 * loader per file. Each loader hands a file read to AsyncUI.AsyncRun, and its second delegate
 * trims the resulting string for display and for sending. btnSendEmail_Click reads whatever those
 * callbacks have stored so far. Other buttons reload the logs, clear the files, or open a log
 * folder, and the checkbox saves the logging setting and starts or stops LogUtil.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.Options;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.ViewModel;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace TALRORO.DriveMapping.Options
{
    public partial class EventLog : OptionControlBase
    {
        int sizeFlag = 128 * 1024;//size for showing log 128k
        int sendSizeLimit = 512 * 1024; //512k size limit for sending email log 
        /// <summary>
        /// These five buffers are reset by loadLog, filled by the loader callbacks, and read only
        /// when the email body is built, so an email sent before the callbacks run gets empty
        /// sections.
        /// </summary>
        string serviceLog = "";
        string serviceErr = "";
        string servicePerf = "";
        string uiLog = "";
        string uiErr = "";
        /// <summary>
        /// Set while loadLog runs and cleared in its finally block, so a reload that starts during
        /// loadLog's own synchronous part is ignored.
        /// </summary>
        bool isloadLoging = false;

        /// <summary>
        /// Logs start loading as soon as the control is built. LogUtil.IsEnabled is set to true
        /// here whatever the checkbox shows; only toggling the checkbox changes it afterwards.
        /// </summary>
        public EventLog() : base()
        {
            InitializeComponent();
            toIntitilizeData = true;
            LogUtil.IsEnabled = true;
            loadLog();
        }

        /// <summary>
        /// Each named control is looked up in the loaded XAML, and a missing name throws
        /// InvalidOperationException, so every one of these fields is non-null once this method
        /// returns.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            gridEventLog = this.FindControl<Grid>("gridEventLog") ?? throw new System.InvalidOperationException("gridEventLog not found.");
            txtInfoLog = this.FindControl<TextBox>("txtInfoLog") ?? throw new System.InvalidOperationException("txtInfoLog not found.");
            txtErrorLog = this.FindControl<TextBox>("txtErrorLog") ?? throw new System.InvalidOperationException("txtErrorLog not found.");
            txtUIInfoLog = this.FindControl<TextBox>("txtUIInfoLog") ?? throw new System.InvalidOperationException("txtUIInfoLog not found.");
            txtUIErrorLog = this.FindControl<TextBox>("txtUIErrorLog") ?? throw new System.InvalidOperationException("txtUIErrorLog not found.");
            chbEventLog = this.FindControl<CheckBox>("chbEventLog") ?? throw new System.InvalidOperationException("chbEventLog not found.");
        }

        /// <summary>
        /// A new instance runs the constructor again, so it reads the logs from disk afresh.
        /// </summary>
        public override OptionControlBase NewInstance()
        {
            return new EventLog();
        }

        protected override void Settings_Loaded(object sender, EventArgs e)
        {
            // The binding is posted to the UI thread, and any exception it raises is swallowed,
            // leaving the grid without a DataContext.
            Dispatcher.UIThread.Post(() =>
            {
                try
                {
                    if (gridEventLog != null)
                        gridEventLog.DataContext = StaticView.vmSettings;
                }
                catch { }
            });
        }
        private void loadLog()
        {
            if (isloadLoging)
                return;
            // The flag must be set before the text boxes are touched so that a second click on
            // Reload does nothing during this pass.
            isloadLoging = true;

            // EventLog text box may not exsit if diplay serice events
            if (txtErrorLog != null) txtErrorLog.Text = "";
            if (txtInfoLog != null) txtInfoLog.Text = "";
            if (txtUIErrorLog != null) txtUIErrorLog.Text = "";
            if (txtUIInfoLog != null) txtUIInfoLog.Text = ""; 
            //clear error log
            servicePerf = "";
            serviceLog = "";
            serviceErr = "";
            uiLog = "";
            uiErr = "";
            try
            {
                // The loading tip stays visible until each loader's callback replaces it with the
                // log text.
                if (txtInfoLog != null) txtInfoLog.Text = GetResString("MsgLoadingTips");
                if (txtErrorLog != null) txtErrorLog.Text = GetResString("MsgLoadingTips");
                if (txtUIErrorLog != null) txtUIErrorLog.Text = GetResString("MsgLoadingTips");
                if (txtUIInfoLog != null) txtUIInfoLog.Text = GetResString("MsgLoadingTips");
                // The five loaders are independent; each one writes only its own text box and
                // buffer.
                loadServiceLog();
                loadServiceErr();
                loadServicePerf();
                loadUILog();
                loadUIErr();
            }
            catch (Exception ex)
            {
                // An exception thrown while the loaders are started is logged and not rethrown, so
                // the panel keeps whatever text it already shows.
                LogUtil.LogError(ex);
            }
            finally
            {
                isloadLoging = false;
            }
        }

        //load log appicatoin leve
        private void loadServiceLog()
        {
            // The first delegate returns the log text, and the second receives that string and
            // fills txtInfoLog and serviceLog; the other four loaders follow this same pattern.
            AsyncUI.AsyncRun<string>(() =>
            {
                string folder = GetLogPath("");
                string sfile = "info.log";
                // getBtyes returns null when the file can't be opened or read, and that becomes an
                // empty array, so the no-info message is shown instead.
                byte[] result = getBtyes(Path.Combine(folder, sfile));
                if (result == null) result = new byte[0];
                // ASCII decoding turns every byte above 127 into '?', so a three-byte UTF-8
                // character comes out as "???", which the Replace calls below remove from the
                // displayed text.
                string strLog = Encoding.ASCII.GetString(result);
                if (string.IsNullOrEmpty(strLog))
                {
                    strLog = GetResString("EventLogNoInfo");
                }
                return strLog;
            }, (result) =>
            {
                long baseLong = result.Length;

                // The string is trimmed only when it is at least twice sizeFlag long: 300,000
                // chars / 131,072 = 2, so the last 131,072 chars are shown, while 200,000 /
                // 131,072 = 1, so all 200,000 are shown.
                int baseInt = Convert.ToInt32(baseLong / sizeFlag);
                if (txtInfoLog != null)
                {
                    if (baseInt > 1)
                    {
                        txtInfoLog.Text = result.Substring(Convert.ToInt32(result.Length - sizeFlag), sizeFlag).Replace("???", "");
                    }
                    else
                        txtInfoLog.Text = result.Replace("???", "");
                }
                // The same rule applies to the email copy: 600,000 / 524,288 = 1, so all 600,000
                // chars are kept, while 1,100,000 / 524,288 = 2, so only the last 524,288 are
                // kept.
                baseInt = Convert.ToInt32(baseLong / sendSizeLimit);
                if (baseInt > 1)
                {
                    serviceLog = result.Substring(Convert.ToInt32(result.Length - sendSizeLimit), sendSizeLimit);
                }
                else
                    serviceLog = result;
            });
        }

        //load log appicatoin leve
        private void loadServiceErr()
        {
            // Same flow as loadServiceLog, applied to the service err.log; an empty file shows the
            // no-error message, and the text goes to txtErrorLog and serviceErr.
            AsyncUI.AsyncRun<string>(() =>
            {
                string folder = GetLogPath("");
                string sfile = "err.log";
                byte[] result = getBtyes(Path.Combine(folder, sfile));
                if (result == null) result = new byte[0];
                string strLog = Encoding.ASCII.GetString(result);
                if (string.IsNullOrEmpty(strLog))
                {
                    strLog = GetResString("EventLogNoError");
                }
                return strLog;
            }, (result) =>
            {
                long baseLong = result.Length;

                int baseInt = Convert.ToInt32(baseLong / sizeFlag);
                if (txtErrorLog != null)
                {
                    if (baseInt > 1)
                    {
                        txtErrorLog.Text = result.Substring(Convert.ToInt32(result.Length - sizeFlag), sizeFlag).Replace("???", "");
                    }
                    else
                        txtErrorLog.Text = result.Replace("???", "");
                }
                baseInt = Convert.ToInt32(baseLong / sendSizeLimit);
                if (baseInt > 1)
                {
                    serviceErr = result.Substring(Convert.ToInt32(result.Length - sendSizeLimit), sendSizeLimit);
                }
                else
                    serviceErr = result;

            });
        }

        //load log appicatoin leve
        private void loadServicePerf()
        {
            // Same read as loadServiceLog, applied to the service perf.log, but no text box shows
            // it; the text is kept only in servicePerf for the email.
            AsyncUI.AsyncRun<string>(() =>
            {
                string folder = GetLogPath("");
                string sfile = "perf.log";
                byte[] result = getBtyes(Path.Combine(folder, sfile));
                if (result == null) result = new byte[0];
                string strLog = Encoding.ASCII.GetString(result);
                if (string.IsNullOrEmpty(strLog))
                {
                    strLog = GetResString("EventLogNoPerf");
                }
                return strLog;
            }, (result) =>
            {
                long baseLong = result.Length;

                int baseInt = Convert.ToInt32(baseLong / sizeFlag);
                if (baseInt > 1)
                {
                    servicePerf = result.Substring(Convert.ToInt32(result.Length - sizeFlag), sizeFlag).Replace("???", "");
                }
                else
                    servicePerf = result.Replace("???", "");

                baseInt = Convert.ToInt32(baseLong / sendSizeLimit);
                if (baseInt > 1)
                {
                    servicePerf = result.Substring(Convert.ToInt32(result.Length - sendSizeLimit), sendSizeLimit);
                }
                else
                    servicePerf = result;
            });
        }

        //load client side log
        private void loadUILog()
        {
            AsyncUI.AsyncRun<string>(() =>
            {
                // Any non-empty argument makes GetLogPath return the UILog folder, so this reads
                // the UI side's info.log rather than the service's.
                string folder = GetLogPath("UILog");
                string sfile = "info.log";
                byte[] result = getBtyes(Path.Combine(folder, sfile));
                if (result == null) result = new byte[0];
                string strLog = Encoding.ASCII.GetString(result);
                if (string.IsNullOrEmpty(strLog))
                {
                    strLog = GetResString("EventLogNoInfo");
                }
                return strLog;
            }, (result) =>
            {
                long baseLong = result.Length;

                int baseInt = Convert.ToInt32(baseLong / sizeFlag);
                if (txtUIInfoLog != null)
                {
                    if (baseInt > 1)
                    {
                        txtUIInfoLog.Text = result.Substring(Convert.ToInt32(result.Length - sizeFlag), sizeFlag).Replace("???", "");
                    }
                    else
                        txtUIInfoLog.Text = result.Replace("???", "");
                }
                baseInt = Convert.ToInt32(baseLong / sendSizeLimit);
                if (baseInt > 1)
                {
                    uiLog = result.Substring(Convert.ToInt32(result.Length - sendSizeLimit), sendSizeLimit);
                }
                else
                    uiLog = result;
            });
        }
        //load client side error
        private void loadUIErr()
        {
            // Same flow as loadUILog, applied to the UI err.log; the text goes to txtUIErrorLog
            // and uiErr.
            AsyncUI.AsyncRun<string>(() =>
            {
                string folder = GetLogPath("UILog");
                string sfile = "err.log";
                byte[] result = getBtyes(Path.Combine(folder, sfile));
                if (result == null) result = new byte[0];
                string strLog = Encoding.ASCII.GetString(result);
                if (string.IsNullOrEmpty(strLog))
                {
                    strLog = GetResString("EventLogNoError");
                }
                return strLog;
            }, (result) =>
            {
                long baseLong = result.Length;

                int baseInt = Convert.ToInt32(baseLong / sizeFlag);
                if (txtUIErrorLog != null)
                {
                    if (baseInt > 1)
                    {
                        txtUIErrorLog.Text = result.Substring(Convert.ToInt32(result.Length - sizeFlag), sizeFlag).Replace("???", "");
                    }
                    else
                        txtUIErrorLog.Text = result.Replace("???", "");
                }
                baseInt = Convert.ToInt32(baseLong / sendSizeLimit);
                if (baseInt > 1)
                {
                    uiErr = result.Substring(Convert.ToInt32(result.Length - sendSizeLimit), sendSizeLimit);
                }
                else
                    uiErr = result;
            });
        }

        /// <summary>
        /// User might still being writing to log file, so user FileAccess.Read to open it
        /// And fetech last 5MB data
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        private byte[] getBtyes(string filepath)
        {
            // The stream is opened inside try so that any open or read failure returns null, and
            // finally closes the stream whether or not reading worked.
            Stream stream = null;

            try
            {//we don't know if the app or UI set the open file shared mode, 
             //so make the sharemode as Read and Write, because the PC will use Write to log
                stream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
                long start = 0;
                long end = stream.Length;
                // Only the last 5 MB is read. For a 6,291,456-byte file, start becomes 1,048,576
                // and the bytes before that are skipped.
                int limitBytes = 5 * 1024 * 1024;
                if (end > limitBytes)
                {
                    start = end - limitBytes;
                    stream.Seek(start, SeekOrigin.Begin);
                    //search the begining point of a log item
                    while (start < end)
                    {
                        int bt = stream.ReadByte();
                        start++;
                        // A line ends in LF: CR LF on Windows, LF alone elsewhere.
                        if (bt == 10)
                            break;
                    }
                }
                // The array is one byte shorter than the span from start to end, so the file's
                // final byte is not read. For an empty file the length is -1, the allocation
                // throws, and the catch returns null.
                byte[] btResult = new byte[end - start - 1];
                stream.Read(btResult, 0, btResult.Length);
                return btResult;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// The folder sits under the machine-wide CommonApplicationData folder. Each level is
        /// created if it is missing, so calling this can create folders even when no log exists
        /// yet.
        /// </summary>
        private string GetLogPath(string cases="")
        {
            string appDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string logPath = Path.Combine(appDir, "WellaNo");
            if (!Directory.Exists(logPath))
                Directory.CreateDirectory(logPath);

            logPath = Path.Combine(logPath, "CloudDrive");
            if (!Directory.Exists(logPath))
                Directory.CreateDirectory(logPath);

            // Only an empty argument selects the service Log folder; any other value, not just
            // "UILog", selects UILog.
            if (string.IsNullOrEmpty(cases))
                logPath = Path.Combine(logPath, "Log");
            else
                logPath = Path.Combine(logPath, "UILog");

            if (!Directory.Exists(logPath))
                Directory.CreateDirectory(logPath);
            return logPath;
        }

        /// <summary>
        /// Saves the enabled setting, then turns LogUtil on and starts it. The state check means
        /// this does nothing if the box is no longer checked when the call arrives.
        /// </summary>
        private void chbEventLog_Checked(object sender, RoutedEventArgs e)
        {
            if (chbEventLog?.IsChecked == true)
            {
                StaticView.vmSettings.SaveData(true);
                LogUtil.IsEnabled = true;
                LogUtil.Start();
            }
        }
        /// <summary>
        /// Both states are routed through this single event; an indeterminate (null) state reaches
        /// the Unchecked handler, whose check for false then does nothing.
        /// </summary>
        private void chbEventLog_IsCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (chbEventLog?.IsChecked == true)
            {
                chbEventLog_Checked(sender, e);
            }
            else
            {
                chbEventLog_Unchecked(sender, e);
            }
        }
        /// <summary>
        /// Mirror of the Checked handler: it saves the disabled setting and stops LogUtil, and only
        /// does so when the box is really unchecked.
        /// </summary>
        private void chbEventLog_Unchecked(object sender, RoutedEventArgs e)
        {
            if (chbEventLog?.IsChecked == false)
            {
                StaticView.vmSettings.SaveData(false);
                LogUtil.IsEnabled = false;
                LogUtil.Stop();
            }
        }

        private void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string email = "support@vendor.example";
                // A non-empty supportEmail setting replaces the default recipient, and a message
                // box tells the user that the logs will go to that address.
                string supportEmail = DictUtil.GetValueWithDefault("supportEmail", "");
                if (!string.IsNullOrEmpty(supportEmail))
                {
                    email = supportEmail;
                    CustomMsgBox.Show("You are in test mode, your logs will send to your test email (" + supportEmail + ")!\rIf you want to quit test mode, just remove the 'supportEmail' in your settings.",
                        _windowBase, "");
                }
                string title;
                // The title prefix depends on whether WebDAVSystem reports a store build, and the
                // configured Username is appended to it.
                if (Singleton<WebDAVSystem>.Instance.IsStoreApp)
                {
                    title = "Cloud Drive Store Edition Event Log  -- ";
                }
                else
                    title = "Cloud Drive Event Log  -- ";
                title += WebDAVConfigHelper.Singleleton.GetValue("Username");
                string strBody = "This is the event log of " + WebDAVConfigHelper.Singleleton.GetValue("Username");
                // The five buffers appear in a fixed order under separator lines; each already
                // holds at most the trimmed copy made by its loader.
                strBody += "\r\n------------------Service Info log-----------------------------\r\n" + serviceLog +
                    "\r\n------------------Service Error log-----------------------------\r\n" + serviceErr +
                    "\r\n------------------Service Perf log-----------------------------\r\n" + servicePerf +
                    "\r\n------------------UI info log---------------------------- -\r\n" + uiLog +
                    "\r\n------------------UI Error log-----------------------------\r\n" + uiErr;
                // The first Replace turns "\r\n\n\r\n" into a single "\r\n", and the second
                // collapses each "\n\n" pair into one "\n", which thins out the blank lines in
                // LF-only logs.
                strBody = strBody.Replace("\r\n\n\r\n", "\r\n").Replace("\n\n", "\n");//mac has n not rn

                SendEmailPage emailPage = new SendEmailPage(email, title, strBody);
                emailPage.WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner;
                // The email page opens as a dialog centered on the owner window. Any exception
                // while building or showing it is logged, not shown to the user.
                emailPage.ShowDialog(_windowBase);
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message + "---" + ex.StackTrace);
            }
        }

        //tbSysLogFolder, tbUILogFolder
        private void tbSysLogFolder_Click(object sender, RoutedEventArgs e)
        {
            // A Tag of "0" opens the UI log folder, and any other Tag opens the service Log
            // folder.
            if (!(sender is Button btn)) return;
            // for Avalonia, open the log folder
            var logDir = btn.Tag?.ToString() == "0" ? GetLogPath("UILog") : GetLogPath();
            // The folder path goes through Uri.LocalPath, and the folder is opened with the shell
            // only if it exists; a failure to launch it is ignored.
            var uri = new Uri(logDir);
            var dirInfo = new DirectoryInfo(uri.LocalPath);
            if (dirInfo.Exists)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(uri.LocalPath) { UseShellExecute = true });
                }
                catch { }
            }
        }
        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            loadLog();
        }
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is deleted unless the user confirms in the message box.
            bool? isOK = CustomMsgBox.ShowYesOrNo(GetResString("MsgClearLogAsk"), _windowBase, "");
            if (isOK.Value)
            {
                string systemLogs = GetLogPath();
                string uiLogs = GetLogPath("UILog");

                try
                {
                    //  For system , delete *.log, if an exception
                    string[] filelist = new string[] { "info.log", "err.log", "fs.log" };
                    // The same three file names are deleted in both folders. File.Delete does
                    // nothing for a missing file, so only an error such as a locked file or
                    // missing permission reaches the catch.
                    foreach (string s in filelist)
                    {
                        File.Delete(Path.Combine(systemLogs, s));
                        File.Delete(Path.Combine(uiLogs, s));
                    }
                }
                catch (Exception)
                {
                    // The fallback passes both folders, quoted, to CMDDelete, which removes each
                    // whole folder rather than single files. A non-empty result is logged.
                    string result = CMDDelete($"\"{systemLogs}\" \"{uiLogs}\"");
                    if (!string.IsNullOrEmpty(result))
                    {
                        LogUtil.LogError(@$"""{systemLogs}"" ""{uiLogs}"" --- {result}");
                    }
                }
                // The text boxes are reset to the empty-log messages whether the delete worked or
                // the fallback failed; the buffers for email are left as they are.
                if (txtInfoLog != null) txtInfoLog.Text = GetResString("EventLogNoInfo");
                if (txtErrorLog != null) txtErrorLog.Text = GetResString("EventLogNoError");
                if (txtUIInfoLog != null) txtUIInfoLog.Text = GetResString("EventLogNoInfo");
                if (txtUIErrorLog != null) txtUIErrorLog.Text = GetResString("EventLogNoError");
            }
        }

        private string CMDDelete(string path)
        {
            // Paths containing cmd.exe special characters are rejected before any process starts,
            // and the message returned here is what gets logged.
            if (path.IndexOfAny(new char[] { '&', '|', '<', '>', '^', '%' }) >= 0)
            {
                return "The path contains unsupported characters";
            }
            Process process = new Process();
            // UseShellExecute must be true for the runas verb to request elevation; if the user
            // refuses the prompt, Start throws and its message is returned.
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.FileName = "cmd.exe";
            process.StartInfo.Arguments = "/c RD /S /Q " + path;
            process.StartInfo.Verb = "runas";//add administrator privilege
            try
            {
                process.Start();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            // The method blocks until cmd exits. Any non-zero exit code is reported as a
            // permission failure, and an empty string means the folders were removed.
            process.WaitForExit();
            int i = process.ExitCode;
            if (i != 0)
            {
                return "You do not have permission to delete the file";
            }
            return "";
        }
    }
}
