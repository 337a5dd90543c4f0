/*
 * Collects a support comment, emails it to a support address with environment details, then copies
 * proxy logs, UI logs, database files and map settings into an "Upload" folder under the cache
 * root and uploads each copy to a time-stamped server folder. The send click switches to the
 * upload view and calls UploadFiles, which sends the email and then runs copying and uploading on
 * a thread-pool thread. That thread fills uploadFileList and totalSize before it builds the
 * Progress object, and it uploads files one at a time, blocking in APIUpload. Progress callbacks
 * and final messages reach the UI only through Dispatcher posts. The copy loop, the upload loop
 * and the network wait all stop when uploadCancellationSource is cancelled from the close or
 * cancel-upload buttons.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Avalonia.Input;
using WebDAVProxyCore.Util;
using TALRORO.Common;
using TALRORO.Common.APIUtil;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.WindowsPhoneDataEntities.MOD;
using WindowBase = TALRORO.DriveMapping.Code.WindowBase;

namespace TALRORO.DriveMapping.Control
{
    public partial class SendEmailPage : WindowBase
    {
        /// <summary>
        /// Recipient address handed to SendEmailToServer, fixed at construction.
        /// </summary>
        string _supportemail;
        /// <summary>
        /// _body is replaced, not appended to, when the email is built: the environment lines and
        /// the user comment are put in front of it.
        /// </summary>
        string _subject, _body;

        /// <summary>
        /// Destination paths of copied files, in copy order; CopyFiles adds to it and the upload
        /// loop reads it, both on the worker thread.
        /// </summary>
        List<string> uploadFileList;
        /// <summary>
        /// A default CancellationToken can never be cancelled, so only Cancel on the linked source
        /// below ends a copy or upload.
        /// </summary>
        CancellationToken uploadCancellation;
        CancellationTokenSource uploadCancellationSource;
        /// <summary>
        /// Sum of the byte lengths of every copied file; it is the denominator of the total
        /// progress bar and the total for Progress.
        /// </summary>
        Int64 totalSize = 0;
        /// <summary>
        /// Bytes of files whose upload has finished; the current file's DoneSize is added to it for
        /// the total figures.
        /// </summary>
        long totalDoneSize = 0;
        /// <summary>
        /// Created only after copying, so it sees the final totalSize; it supplies the speed and
        /// remaining-time text.
        /// </summary>
        Progress progress;
        /// <summary>
        /// Holds the outcome of the latest upload attempt.
        /// </summary>
        bool bSendSuccessfully = false;
        
        
        /// <summary>
        /// Binds the named controls, keeps the email fields, and leaves the send button disabled
        /// until the description holds non-blank text.
        /// </summary>
        public SendEmailPage(string supportemail, string subject, string body)
        {
            InitializeComponent();
            _enableMin = false;
            _supportemail = supportemail;
            _subject = subject;
            _body = body;

            this.txtDescription = this.FindControl<TextBox>("txtDescription");
            btnSendEmail = this.FindControl<Button>(nameof(btnSendEmail));
            fileProgressBar = this.FindControl<ProgressBar>(nameof(fileProgressBar));
            totalProgressBar=this.FindControl<ProgressBar>(nameof(totalProgressBar));
            TransferRateTextBlock = this.FindControl<TextBlock>(nameof(TransferRateTextBlock));
            TotalSizeTextBlock = this.FindControl<TextBlock>(nameof(TotalSizeTextBlock));
            timeLeftTextBlock = this.FindControl<TextBlock>(nameof(timeLeftTextBlock));
            txtDescription.Focus();
            btnSendEmail.Foreground = Avalonia.Media.Brushes.LightGray;
            btnSendEmail.IsEnabled = false;
            uploadFileList = new List<string>();
            // The linked source gives the one token that every loop here checks and that both
            // cancel paths cancel.
            uploadCancellation = new CancellationToken();
            uploadCancellationSource = CancellationTokenSource.CreateLinkedTokenSource(uploadCancellation);
            
            
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Shows the window modelessly only when it has no Owner; with an owner set, the call does
        /// nothing.
        /// </summary>
        public void ShowDialog()
        {
            if (this.Owner == null)
                this.Show();
        }
        /// <summary>
        /// In the form view this closes the window. In the upload view it only requests
        /// cancellation, and the worker closes the window once its loops exit.
        /// </summary>
        public void closeButtonEvent()
        {
            if(this.eventContentUI.IsVisible)
                this.Close();
            else if(this.eventUploadUI.IsVisible)
            {
                // Once cancellation has been requested, further clicks change nothing.
                if(uploadCancellationSource.Token.IsCancellationRequested)
                {
                    return;
                }
                else
                    uploadCancellationSource.Cancel();
                
            }
        }

        #region Event

        /// <summary>
        /// The upload view has to be visible before the work starts, because closeButtonEvent
        /// chooses between closing and cancelling by that visibility.
        /// </summary>
        private void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {  
            SwitchUI(true);
            

            UploadFiles();


        }
        /// <summary>
        /// Sends the email with the user comment while a loading indicator is shown. It closes the
        /// window on success, and also on a failure whose description is empty; a failure with a
        /// description only shows that description.
        /// </summary>
        private void SendEamilWithLog()
        {
            try
            {
                HideLoading();
                ShowLoading("Please wait");
                btnSendEmail.IsEnabled = false;
                // "\r" separates the lines, and a doubled "\r" leaves a blank line before the user
                // comment and before the earlier body.
                _body = "Environment: " + APIConfigBase.UserAgent
                    + "\rFramework version: " + TALRORO.APILibrary.APIConfig.XDotNetVersion
                    + "\r\rUser Comments: " + txtDescription.Text + "\r\r" + _body;
                // The second delegate receives the FuncResult that the first one returns.
                AsyncUI.AsyncRun(
                    () =>
                    {
                        return Singleton<APIUtil>.Instance.SendEmailToServer(_supportemail, _subject, _body);
                    },
                    result =>
                    {
                        HideLoading();
                        btnSendEmail.IsEnabled = true;
                        // The send counts as successful only when both the call flag and the
                        // returned value are true.
                        if (result.Result && result.ObjValue)
                        {
                            string msg = WindowBase.GetResString("MsgSenEmailSuccess");
                            CustomMsgBox.Show(msg, MainWindow._mainW);
                            this.Close();
                        }
                        else
                        {
                            string msg = result.Description;
                            if (!string.IsNullOrEmpty(msg))
                                CustomMsgBox.Show(msg, MainWindow._mainW);
                            else 
                            {
                                msg = WindowBase.GetResString("MsgSenEmailSuccess");
                                CustomMsgBox.Show(msg, MainWindow._mainW);
                                this.Close();
                            }    
                        }            
                    }

                );
               
            }
            catch (System.Exception ex)
            {
                // Only exceptions raised while building or scheduling the request land here, and
                // they are logged.
                LogUtil.LogError(ex.Message + "---" + ex.StackTrace);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Has the same effect as the close button in the upload view: it requests cancellation,
        /// and the window stays open until the worker posts its closing message.
        /// </summary>
        private void btnCancelUpload_Click(object sender, RoutedEventArgs e)
        {
            if(uploadCancellationSource.Token.IsCancellationRequested)
            {
                return;
            }
            else
                uploadCancellationSource.Cancel();
            
        }
      
        private void txtDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Null text counts as empty, and Trim keeps a whitespace-only description from
            // enabling the send button.
            if ((this.txtDescription.Text ?? string.Empty).Trim().Length == 0)
            {
                btnSendEmail.Foreground = Avalonia.Media.Brushes.LightGray;
                btnSendEmail.IsEnabled = false;

            }
            else
            {
                btnSendEmail.Foreground = Avalonia.Media.Brushes.Black;
                btnSendEmail.IsEnabled = true;
            }
        }

        private void cbxLogFiles_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void cbxLogFiles_IsCheckedChanged(object? sender, RoutedEventArgs e)
        {
            // A null checkbox makes the comparison false, so it takes the unchecked branch.
            if (logFilesCheckBox?.IsChecked == true)
            {
                cbxLogFiles_Checked(sender, e);
            }
            else
            {
                cbxLogFiless_Unchecked(sender, e);
            }
        }

        private void cbxLogFiless_Unchecked(object sender, RoutedEventArgs e)
        {
        }
        #endregion
        #region function

        /// <summary>
        /// at first, show the content ; after press the ok button, show uploadUI
        /// </summary>
        void SwitchUI(bool bUpload)
        {
            // The grids are looked up on every call and stored in the generated fields before use.
            eventContentUI = this.FindControl<Grid>("eventContentUI");
            eventUploadUI = this.FindControl<Grid>("eventUploadUI");
            
            if (bUpload)
            {
                this.eventContentUI.IsVisible = false;
                this.eventUploadUI.IsVisible = true;
                return;
            }
            this.eventContentUI.IsVisible = true;
            this.eventUploadUI.IsVisible = false;
            return;
        }
        /// <summary>
        /// Deletes only the files directly inside parentPath and leaves subfolders alone. The first
        /// failure ends the loop and is logged, so files after it remain.
        /// </summary>
        void DeleteFiles(string parentPath)
        {
            try
            {
                DirectoryInfo d = new DirectoryInfo(parentPath);
                FileInfo[] Files = d.GetFiles(); 
                foreach (FileInfo file in Files)
                {
                    file.Delete();
                }
                return;
            }
            catch(Exception ex)
            {
                LogUtil.LogError(ex.Message + ex.StackTrace);
            }

        }

        /// <summary>
        /// Shows the combined size of the Log and DB folders under the cache root and of the UI log
        /// root on the checkbox label. Unlike the copy step, it prefers a configured CachePathRoot
        /// and uses the default cache root only when that setting is empty.
        /// </summary>
        private void CalculatLogFileSize()
        {
            logFilesCheckBox.IsChecked = true;

            String cacheRoot = WebDAVConfigHelper.Singleleton.GetValue("CachePathRoot");
            if (String.IsNullOrEmpty(cacheRoot))
                cacheRoot = TALRORO.Common.WebDAV.WebDAVCacheDir.GetCacheRootPath();
            
            string logFilesPath = Path.Combine(cacheRoot, "Log");
            
            System.IO.DirectoryInfo logFilesPathFiles = new System.IO.DirectoryInfo(logFilesPath);
            // This local totalSize hides the field, so the label size never changes the upload
            // total.
            Int64 totalSize = DirSize(logFilesPathFiles);

            String dbFilesPath = Path.Combine(cacheRoot, "DB");
            totalSize += DirSize(new DirectoryInfo(dbFilesPath));

            string uiFilesPath = LogUtil.GetLogRoot();
            totalSize += DirSize(new DirectoryInfo(uiFilesPath));

            string msg1 = WindowBase.GetResString("SupportLogFilesSize");
            logFilesCheckBox.Content = string.Format(msg1, StringUtil.FormatSize(totalSize, "B"));
        }
        /// <summary>
        /// Adds up the file lengths recursively. For example, files of 10 and 20 bytes plus a
        /// subfolder holding a 5-byte file give 35.
        /// </summary>
        private Int64 DirSize(DirectoryInfo d)
        {
            Int64 Size = 0;
            // Add file sizes.
            FileInfo[] fis = d.GetFiles();
            foreach (FileInfo fi in fis)
            {
                Size += fi.Length;
            }
            // Add subdirectory sizes.
            DirectoryInfo[] dis = d.GetDirectories();
            foreach (DirectoryInfo di in dis)
            {
                Size += DirSize(di);
            }
            return (Size);
        }


        /// <summary>
        /// Rebuilds the staging folder for one send. It first empties the top level of the folder,
        /// then copies each source in turn. The prefixes keep same-named files from the proxy log
        /// folder and the UI log folder from overwriting each other.
        /// </summary>
        private void CopyLogFilesToUploadFolder()
        {

            string cacheRoot = TALRORO.Common.WebDAV.WebDAVCacheDir.GetCacheRootPath();
            if (!Directory.Exists(cacheRoot))
            {
                // Without a cache root nothing is copied, so uploadFileList and totalSize stay as
                // they were.
                LogUtil.LogError("SendEmailPage, Cache folder is empty");
                return;
            }

            //Create Upload folder in User's Cache root folder
            string uploadPath = Path.Combine(cacheRoot, "Upload");
            if (!Directory.Exists(uploadPath))
                Directory.CreateDirectory(uploadPath);

            this.DeleteFiles(uploadPath);
            string logFilesPath = Path.Combine(cacheRoot, "Log");
            this.CopyFiles(logFilesPath, uploadPath, "proxy_");
            string uiLogFilesPath = LogUtil.GetLogRoot();
            this.CopyFiles(uiLogFilesPath, uploadPath, "UI_");
            string dbPath = Path.Combine(cacheRoot, "DB");
            this.CopyFiles(dbPath, uploadPath);
            // Here "MapSetting" works both as a filter in CopyFiles and as the name prefix, so
            // "x.reg" becomes "MapSettingx.reg".
            this.CopyFiles(cacheRoot, uploadPath, "MapSetting");

        }
        /// <summary>
        /// Copies only the top-level files of parentFolder. A missing folder is logged and skipped,
        /// so the remaining sources are still copied.
        /// </summary>
        private void CopyFiles(string parentFolder, string uploadPath, string namePrefix = "")
        {
            if (!Directory.Exists(parentFolder))
            {
                LogUtil.LogError("SendEmailPage, CopyFiles(); parentFolder=" + parentFolder + " does not exist.");
                return;
            }
            String[] logFiles = Directory.GetFiles(parentFolder);
            this.CopyFiles(logFiles, uploadPath, namePrefix);

        }
        /// <summary>
        /// For each file it checks for cancellation, applies the MapSetting filter, copies the file
        /// with retries, and records any destination that exists afterwards. A destination left by
        /// an attempt that failed part way is recorded with its partial length.
        /// </summary>
        private void CopyFiles(string[] fileArray, string uploadPath, string namePrefix = "")
        {
            try
            {
                foreach (string filePath in fileArray)
                {
                    if (uploadCancellationSource.Token.IsCancellationRequested)
                        break;

                    // The comparison ignores case. Under the MapSetting prefix, only files ending
                    // in ".bin.ini" or ".reg" are copied.
                    if (String.Compare(namePrefix, "MapSetting", true) == 0 && !filePath.EndsWith(".bin.ini") && !filePath.EndsWith(".reg"))
                        continue;

                    string destinationPath = Path.Combine(uploadPath, namePrefix+ Path.GetFileName(filePath));
                    // currentOffset carries the bytes already copied, so a retry resumes there.
                    // For example, a failure after the first 4 MiB chunk makes the next attempt
                    // start at 4194304.
                    int currentOffset = 0;
                    // Up to 30 attempts, one second apart, give a locked or busy source file time
                    // to become readable.
                    for (int i = 0; i < 30; i++)
                    {
                        if(ReadAndSaveFile(filePath, destinationPath, currentOffset, out currentOffset))
                            break;
                        Thread.Sleep(1000);
                    }

                    if (File.Exists(destinationPath))
                    {
                        Int64 fileSize = new FileInfo(destinationPath).Length;
                        // The field keeps growing across calls, because nothing here sets it back
                        // to zero.
                        this.totalSize += fileSize;
                        uploadFileList.Add(destinationPath);
                    }
                }


            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message + ", " + ex.StackTrace);
            }

        }

        /// <summary>
        /// Writes one chunk at the given offset and returns false after logging any I/O error.
        /// OpenOrCreate does not truncate the file, which is why the staging folder is emptied
        /// before copying starts.
        /// </summary>
        private bool WriteFile(string destinationPath, byte[] bytes, int bytesLength, int offset)
        {
            FileStream destinationStream = null;

            bool bSucc = true;
            try
            {
                destinationStream = new FileStream(destinationPath,
                       FileMode.OpenOrCreate, FileAccess.Write);
                destinationStream.Seek(offset, SeekOrigin.Begin);
                destinationStream.Write(bytes, 0, bytesLength);
                // The return inside try still runs the finally block, which closes the stream.
                return true;
                
            }
            catch (Exception ex)
            {
                LogUtil.LogError($"{destinationPath}:{ex.Message}, {ex.StackTrace}");
                bSucc = false;
            }
            finally
            {
                if(destinationStream!=null)
                {
                    destinationStream.Close();
                    destinationStream.Dispose();
                }
                
            }
            return bSucc;
        }

        /// <summary>
        /// Copies filePath from inputOffset to the end in 4 MiB chunks, writing each chunk at the
        /// same offset in the destination. outOffset is set in finally, so the caller gets the
        /// resume point even after a failure. For example, a 10 MiB file is copied as chunks of 4,
        /// 4 and 2 MiB, and outOffset ends at 10485760.
        /// </summary>
        private bool ReadAndSaveFile(string filePath, string destinationPath, int inputOffset, out int outOffset )
        {
            System.IO.Stream fileStream = null;
            int offset=inputOffset;
            bool bSuc = true;
            int bufferSize = 4 *1024*1024;
            try
            {
                // Sharing Read, Write and Delete lets the file be read while another writer still
                // holds it open, as log files may be.
                fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
                // The length is taken once at open, so bytes appended later are not copied; a
                // zero-byte Read ends the loop early if the file shrank.
                long totalLength = fileStream.Length;
                if (offset > 0)
                    totalLength -= offset;
                while(totalLength>0)
                {
                    byte[] fsBytes = new byte[bufferSize];
                    fileStream.Seek(offset, SeekOrigin.Begin);
                    int bytesCount = fileStream.Read(fsBytes, 0, fsBytes.Length);
                    if (bytesCount == 0)
                        break;

                    this.WriteFile(destinationPath, fsBytes, bytesCount, offset);
                    offset += bytesCount;
                    totalLength -= bytesCount;
                }

            }

            catch (Exception ex)
            {
                LogUtil.LogError($"{filePath}:{ex.Message}, {ex.StackTrace}");
                // A failed attempt sleeps here and again in the caller, about two seconds in all.
                Thread.Sleep(1000);
                bSuc = false;

            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                }
                outOffset = offset;
            }
            return bSuc;
        }
        

        /// <summary>
        /// Marshals one progress report onto the UI thread. The file bar uses the current file's
        /// fraction, and the total bar uses (totalDoneSize + DoneSize) / totalSize. For example,
        /// 100 bytes finished plus 50 of the current file out of 200 gives 75.
        /// </summary>
        private void progressbarAction(ProgressInfo p)
        {
            Dispatcher.UIThread.Post(() =>
            {
                // Progress.Increase feeds the speed and remaining-time estimates, which is why it
                // happens before they are read.
                progress.Increase(p.DoneThisTime);
                this.fileProgressBar.Value = p.Precent * 100;
                try
                {
                    // The division is done in double, so a totalSize of zero gives NaN or infinity
                    // rather than an exception; other failures are ignored by the empty catch.
                    float perF = (float)((totalDoneSize + p.DoneSize) * 1.0 / totalSize);
                    totalProgressBar.Value = perF * 100;

                    long estimatedSeconds = progress.GetRemainingTime();
                    // Estimates of int.MaxValue or more leave the previous time text in place.
                    if (estimatedSeconds < int.MaxValue)
                    {
                        string realTimeLeft = StringUtil.FormatedTime(estimatedSeconds);
                        // Zero is shown as one second, so the label never reads 00:00:00 while a
                        // transfer is still reported.
                        if (realTimeLeft == "00:00:00")
                            realTimeLeft = "00:00:01";
                        timeLeftTextBlock.Text = realTimeLeft;
                    }
                    TransferRateTextBlock.Text = progress.GetSpeed();
                    TotalSizeTextBlock.Text = StringUtil.FormatSize(totalDoneSize + p.DoneSize, "B")
                                     + " / " + StringUtil.FormatSize(totalSize, "B");

                }
                catch
                {
                }

            });
        }
        #region API

        /// <summary>
        /// Uploads the first entry of files to the server folder parentpath and blocks the calling
        /// thread until ActionCallback delivers the result. It is called only from the worker
        /// thread, which keeps the wait off the UI.
        /// </summary>
        public FuncResult<long> APIUpload(string parentpath, List<UploadFileInfo> files, Action<ProgressInfo> funcProgress,
             bool isOverwrite)
        {
           UploadFileInfo fileInfo = files[0];

            string productName = "macOS CloudDrive";
            productName = "Windows CloudDrive";
            // The URL takes its offset and compression flag from files[0] only.
            string url = GetDropboxURL("YOUR_DROPBOX_ID", "YOUR_UNIQUE_ID",
                productName, parentpath, fileInfo.Offset, fileInfo.FileContentCompressed,
                isOverwrite);

            FuncResult<long> result = null;
            // The event turns the callback-based request into a synchronous call that returns its
            // FuncResult.
            ManualResetEvent mre = new ManualResetEvent(false);
            var uploadTask = new APILibrary.API.APIUpload(parentpath, files, funcProgress, isOverwrite);
            uploadTask.ActionCallback += exeResult =>
            {
                result = exeResult;
                mre.Set();
            };
            // Passing the shared token lets a cancel click reach the request in progress.
            uploadTask.ReqCancellation = uploadCancellationSource.Token;
            uploadTask.SetUploadAPIURL(url);
            uploadTask.SendRequestToServer();
            mre.WaitOne();
            return result;
        }

        /// <summary>
        /// Builds the upload query string and prefixes it with WellaNoSystem.Instance.UrlBase. The
        /// t parameter takes the current tick count, so it changes between calls. For example,
        /// offset 0 with overwrite true and no compression ends in
        /// "&amp;offset=0&amp;overwrite=true".
        /// </summary>
        public string GetDropboxURL(string dropboxID, string uniqueID, string productName
        , string cloudParentPath, long offset, bool bFileContentCompressed, bool isOverwrite)
        {
            string sApi = APILibrary.API.APIURLsPool.API_Uploadtodropbox
                + "?sesID=" + TALRORO.Common.Util.Singleton<DriveMapping.Code.WebDAVSystem>.Instance.SessionID
                + "&dropboxID=" + dropboxID + "&Name=" + productName + "&Subfolder=" + cloudParentPath + "&uniqueID=" + uniqueID
                + "&t=" + DateTime.Now.Ticks.ToString() + "&AutoCreateParentFolder=true"
                ;
            sApi += "&offset=" + offset.ToString();

            // compress and overwrite are added only when true; false leaves the parameter out.
            if (bFileContentCompressed)
                sApi += "&compress=true";
            if (isOverwrite)
                sApi += "&overwrite=" + isOverwrite.ToString().ToLower();
            return WellaNoSystem.Instance.UrlBase + sApi;
        }
        #endregion
        /// <summary>
        /// Names the server folder "&lt;user name&gt; &lt;version&gt; &lt;yyyy-MM-dd HH-mm-ss&gt;".
        /// It emails the support address with that path and then starts the worker. The email and
        /// the upload run independently, and a failed email is only logged.
        /// </summary>
        void UploadFiles()
        {
            string username = WebDAVConfigHelper.Singleleton.GetValue("Username");
            // Uses the entry assembly's version, or the executing assembly's when there is no
            // entry assembly.
            System.Version version = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version
                        ?? System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string ver = version.ToString();

            string uploadParentPath = username + ' ' + ver + ' ' +  DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
            string productName = "macOS CloudDrive";
            productName = "Windows CloudDrive";
            // The folder path in the email, joined with a backslash, tells the recipient where the
            // uploaded files are stored.
            string logPath = "LogPath: " + productName + "\\" + uploadParentPath;

            _body = "Environment: " + APIConfigBase.UserAgent
                    + "\rFramework version: " + TALRORO.APILibrary.APIConfig.XDotNetVersion
                    + "\r\rUser Comments: " + txtDescription.Text + "\r\r" + logPath;

            AsyncUI.AsyncRun(
                () =>
                {
                    return Singleton<APIUtil>.Instance.SendEmailToServer(_supportemail, _subject, _body);
                },
                result =>
                {
                    if (!(result.Result && result.ObjValue))
                        LogUtil.LogError("SendEmailPage, failed to send email. " + result.Description);
                }
            );

            this.UploadPathTextBlock = this.FindControl<TextBlock>("UploadPathTextBlock");
            this.fileSizeTextBlock = this.FindControl<TextBlock>("fileSizeTextBlock");

            // Copying and blocking uploads run on a thread-pool thread so the window stays
            // responsive. Every control update from this thread is posted to the UI thread.
            ThreadPool.QueueUserWorkItem(obj =>
            {
                try
                {
                    this.CopyLogFilesToUploadFolder();
                    this.bSendSuccessfully = true;
                    // This runs after copying because Progress needs the final totalSize.
                    this.progress = new Progress(this.totalSize);
                    foreach (string filePath in uploadFileList)
                    {
                        if (uploadCancellationSource.Token.IsCancellationRequested)
                        {
                            break;
                        }
                        List<UploadFileInfo> files = new List<UploadFileInfo>();
                        UploadFileInfo fileInfo = new UploadFileInfo();
                        FileInfo fileIno = new FileInfo(filePath);
                        fileInfo.FileName = fileIno.Name;
                        fileInfo.FilePath = filePath;

                        // ReadWrite sharing allows the file to be read even while another handle
                        // still has it open for writing.
                        FileStream fs = new FileStream(filePath,
                       FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        fileInfo.FileStreamReader = fs;
                        fileInfo.Filesize = fs.Length;
                        fileInfo.FileContentCompressed = false;
                        fileInfo.CreateTime = fileIno.CreationTime.ToUniversalTime();
                        fileInfo.ModifyTime = fileIno.LastWriteTime.ToUniversalTime();

                        files.Add(fileInfo);

                        Dispatcher.UIThread.Post(() =>
                        {
                            this.UploadPathTextBlock.Text = GetTrimmedPath(UploadPathTextBlock.Bounds.Width, filePath, UploadPathTextBlock.FontSize);
                            this.fileSizeTextBlock.Text = StringUtil.FormatSize(fs.Length, "B");

                        });
                        Action<ProgressInfo> progressAction = proInfo =>
                        {
                            progressbarAction(proInfo);
                        };
                        // Each file gets up to five attempts. Success or cancellation moves the
                        // loop on to the next file, or ends it.
                        int times = 5;
                        for (int i = 0; i < times; i++)
                        {
                            var resultt = this.APIUpload(uploadParentPath, files, progressAction, true);
                            bool bResult = resultt.Result;
                            if (bResult)
                            {
                                bSendSuccessfully = true;
                                // If the callbacks reported fewer bytes than the file holds,
                                // Progress is topped up to totalDoneSize. For example, 90 bytes
                                // reported for a 100-byte file adds 10.
                                totalDoneSize += fs.Length;
                                if (this.progress.Done >= this.totalDoneSize)
                                    break;
                                this.progress.Increase(totalDoneSize - progress.Done);
                                break;
                            }
                            else
                            {
                                bSendSuccessfully = false;
                                if (String.IsNullOrEmpty(resultt.Description))
                                    LogUtil.LogError($"{i + 1} retries to upload {filePath} to server." );
                                else  LogUtil.LogError($"{i + 1} retries to upload {filePath} to server. Error:{resultt.Description}");
                            }
                            bool bFirst = false;
                            bool bRequestTry = true;
                            // Runs only after a failed attempt, because success breaks out above.
                            // While the network test fails, it shows the network message once,
                            // polls every second and stops on cancellation.
                            while (!NetworkTest.TestNetworkConnected())
                            {
                                if (bRequestTry)
                                {
                                    LogUtil.LogError("Failed to upload " + filePath + " to server, network problem.");
                                    bRequestTry = false;
                                    Dispatcher.UIThread.Post(() =>
                                    {
                                        UploadPathTextBlock.Text = WindowBase.GetResString("MsgCheckNetWorkProgress");
                                        fileSizeTextBlock.Text = "";
                                    });
                                }
                                Thread.Sleep(1000);
                                if (uploadCancellationSource.Token.IsCancellationRequested)
                                {
                                    break;    
                                }
                                    
                                bFirst = true;
                            }
                            // bFirst records that an outage happened, so the file name and size
                            // are shown again before the retry.
                            if(bFirst==true)
                            {
                                if(!uploadCancellationSource.Token.IsCancellationRequested)
                                    Dispatcher.UIThread.Post(() =>
                                    {
                                        this.UploadPathTextBlock.Text = GetTrimmedPath(UploadPathTextBlock.Bounds.Width, filePath, UploadPathTextBlock.FontSize);
                                        this.fileSizeTextBlock.Text = StringUtil.FormatSize(files[0].FileStreamReader.Length, "B");
                                    });
                                    
                            }
                            // Without an outage, a one-second pause comes before the next attempt.
                            if(!bFirst)
                            {
                                Thread.Sleep(1000);
                            }
                            // The stream is rewound so that a retry sends the file from its start.
                            files[0].FileStreamReader.Seek(0, SeekOrigin.Begin);
                            if (uploadCancellationSource.Token.IsCancellationRequested)
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogUtil.LogError(e.Message + " -- " + e.StackTrace);
                }


                // Runs after success, failure, cancellation or an exception alike: it shows the
                // same message and closes the window.
                Dispatcher.UIThread.Post(() =>
                {
                    string msg = WindowBase.GetResString("MsgSenEmailSuccess");
                    CustomMsgBox.Show(msg, MainWindow._mainW);
                    this.Close();
                });
            });
        }

        /// <summary>
        /// Estimates pixel width as characters × fontSize × 0.6, adding the 4-character "...\" when
        /// bFolder is false. For example, "abc.txt" at size 12 is 11 × 7.2 = 79.2, truncated to 79.
        /// </summary>
        private int MeasureString(string candidate, bool bFolder, double fontSize)
        {
            string measureString = candidate;
            if (!bFolder)
                measureString = "...\\" + measureString;
            
            return (int)(measureString.Length * fontSize * 0.6);
        }
        /// <summary>
        /// Shortens the folder part so that "folder...\name" fits within width − 10. A first pass
        /// guesses how many folder characters fit from the average character width, then a loop
        /// cuts 5 characters (or 1 once fewer than 5 remain) until the estimate fits. The path
        /// comes back unchanged when nothing was cut.
        /// </summary>
        private string GetTrimmedPath(double width, string path, double fontSize)
        {
            string fileName = Path.GetFileName(path);
            string folderPath = Path.GetDirectoryName(path)??string.Empty;
            bool bTrimmed = false;
            int fileNameLength = this.MeasureString(fileName, false, fontSize) + 1;
            int folderLength = this.MeasureString(folderPath, true, fontSize) + 1;
            int labelMaxWidth = (int)width-10;
            // For example, width 200 at size 10 gives a limit of 190. The name "a.log" measures
            // 55, and a 40-character folder measures 241, about 6 per character, so (135 / 6) − 1
            // = 21 characters are kept. The loop then measures 30 × 6 = 180 < 190 and stops.
            if (fileNameLength < labelMaxWidth && folderPath.Length > 0)
            {
                int leftWidth = labelMaxWidth - fileNameLength;
                // Both Math.Max guards prevent division by zero for an empty folder or a very
                // short measured width.
                int tryToFitCharactersCount = leftWidth / (Math.Max(1, folderLength / Math.Max(1, folderPath.Length))) - 1;

                if (tryToFitCharactersCount > 0)
                {
                    if (tryToFitCharactersCount <= folderPath.Length)
                    {
                        folderPath = folderPath.Substring(0, tryToFitCharactersCount);
                        bTrimmed = true;
                    }
                }
            }
 
            try
            {
                bool shouldRestart = false;
                do
                {
                    string result = $"{folderPath}...\\{fileName}";
                    shouldRestart = this.MeasureString(result, true, fontSize) >= width-10;
                    if (shouldRestart)
                    {
                        bTrimmed = true;
                        int trimPerIteration = 5;
                        if (folderPath.Length < trimPerIteration)
                            trimPerIteration = 1;
                        // An empty folder ends the loop with "...\" plus the name, even if that
                        // still does not fit.
                        if (folderPath.Length == 0)
                            return "...\\" + fileName;
                        folderPath = folderPath.Substring(0, Math.Max(0, folderPath.Length - trimPerIteration));
                        if (folderPath.Length == 0)
                            return "...\\" + fileName;

                    }
                } while (shouldRestart);
                if (bTrimmed == false)
                    return path;

                return $"{folderPath}...\\{fileName}";
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message);
            }
            return path;
        }

        #endregion
    }
}
