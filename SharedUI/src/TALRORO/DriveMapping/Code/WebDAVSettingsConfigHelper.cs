/*
 * Keeps an in-memory copy of the user's WebDAV drive-mapping settings in step with an INI-style
 * file under ApplicationData, and uploads that file to the cloud. Initilize resolves the path,
 * loads the file and starts a watcher whose events reload it. SetValue updates one key and
 * rewrites the whole file with the watcher paused, so the write does not come back as a reload.
 * ReadConfig parses the file through WebDAVSettings.Parse and flattens its entries into
 * pipe-joined "path:letter:name" strings. UploadConfigToServer_DeletedAsync merges deleted, server
 * and locally stored drives into the user path list, saves changed values and uploads the file to
 * \WellaNoData\WebDAV, creating that folder if needed.
 */
using TALRORO.APILibrary;
using TALRORO.Common.Util;
using TALRORO.Common.WebDAV;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.ViewModel;
using TALRORO.WindowsPhoneDataEntities.MOD;


using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DirInfo = TALRORO.DriveMapping.Code.WebDAV.DirInfo;

namespace TALRORO.DriveMapping.Code
{
    public class WebDAVSettingsConfigHelper : Singleton<WebDAVSettingsConfigHelper>
    {
        /// <summary>
        /// These constants serve both as keys into WebDAVSettingsData and as the names written to
        /// the left of "=" in the file.
        /// </summary>
        public const string DEFAULTPATHSTOMAP = "DefaultPathsToMap";
        public const string MAPDEFAULTDRIVESAUTOMATICALLY = "MapDefaultDrivesAutomatically";
        public const string USERNAME = "Username";
        public const string HISTORY = "MyHistory";
        public const string USERPATHSTOMAP = "UserPathsToMap";
        public const string MAPUSERDRIVESAUTOMATICALLY = "MapUserDrivesAutomatically";
        public const string CONTINUEMAPDEFAULTDRIVES = "ContinueMapDefaultDrives";

        String path;
        FileSystemWatcher fs;
        /// <summary>
        /// Missing keys read as "" here, never null, so the comparisons against "" below work
        /// without null checks.
        /// </summary>
        WebDAVSettingsDic WebDAVSettingsData = new WebDAVSettingsDic();
        /// <summary>
        /// m_Locker serializes file reads and writes between the watcher thread and callers. mLock,
        /// below, serializes whole upload merges.
        /// </summary>
        static object m_Locker = new object();
        /// <summary>
        /// Cache for GetDriveSettings. It is static, so every instance shares it.
        /// </summary>
        static WebDAVSettings _driveSetting = null;
        static String strToken = "";
        static object mLock = new object();


        #region public methods 

        protected override void Initilize()
        {
            // path must be set before ReadConfig, which reads it. The watcher is created
            // afterwards, so the first load does not depend on an event. SaveConfig dereferences
            // fs, so SetValue relies on this method having run.
            var result = InitPath();
            path = result.Item1;

            ReadConfig();
            // Item3 serves as the watcher's filter, so only events for that exact file name in
            // that folder are raised.
            fs = new FileSystemWatcher(result.Item2, result.Item3);
            fs.EnableRaisingEvents = true;
            fs.Changed += new FileSystemEventHandler(Fs_Changed);
            fs.Created += new FileSystemEventHandler(Fs_Changed);
            fs.Renamed += new RenamedEventHandler(Fs_Changed);
            // Deletions are ignored, so the in-memory values stay as they were when the file is
            // removed.
            fs.Deleted += (object sender, FileSystemEventArgs e) =>
              {
              };
        }

        /// <summary>
        /// Item1 is the full path, Item2 the folder and Item3 the file name, for example
        /// ApplicationData\WellaNo\WebDAV\WebDAVSettings.ini. Missing folders are created on every
        /// call.
        /// </summary>
        public static Tuple<string, string, string> InitPath()
        {
            string userPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            string fileName = "WebDAVSettings.ini";

            userPath = System.IO.Path.Combine(userPath, "WellaNo");
            if (!System.IO.Directory.Exists(userPath))
            {
                System.IO.Directory.CreateDirectory(userPath);
            }

            userPath = System.IO.Path.Combine(userPath, "WebDAV");
            if (!System.IO.Directory.Exists(userPath))
            {
                System.IO.Directory.CreateDirectory(userPath);
            }

            return Tuple.Create<string, string, string>(
                System.IO.Path.Combine(userPath, fileName), userPath, fileName
            );
        }

        /// <summary>
        /// One handler serves Changed, Created and Renamed; RenamedEventArgs derives from
        /// FileSystemEventArgs, so it fits RenamedEventHandler. Watcher events arrive on pool
        /// threads, which is why ReadConfig takes the lock.
        /// </summary>
        void Fs_Changed(object sender, FileSystemEventArgs e)
        {
            ReadConfig();
        }

        public string GetValue(string key)
        {
            // Reading a key the file never had adds it with "" and returns "".
            return WebDAVSettingsData[key];
        }

        public void SetValue(string key, string value)
        {
            // Every call rewrites the whole file, so setting four keys writes the file four times.
            WebDAVSettingsData[key] = value;
            SaveConfig();
        }

        #endregion

        #region private methods

        void SaveConfig()
        {
            lock (m_Locker)
            {
                // The watcher is paused so this write does not raise Changed and trigger a reload
                // from the file being written.
                fs.EnableRaisingEvents = false;
                try
                {
                    // Non-empty values are written as they are. Empty ones fall back to defaults:
                    // "False" for both auto-map flags, "True" for ContinueMapDefaultDrives, and ""
                    // for paths and history. For example, an empty MapUserDrivesAutomatically is
                    // written as "MapUserDrivesAutomatically = False".
                    string strDefaultPathsToMap = WebDAVSettingsData[DEFAULTPATHSTOMAP] != "" ? WebDAVSettingsData[DEFAULTPATHSTOMAP] : "";
                    string strMapDefaultDrivesAutomatically = WebDAVSettingsData["MapDefaultDrivesAutomatically"] != "" ? WebDAVSettingsData["MapDefaultDrivesAutomatically"] : "False";
                    string strHistory = WebDAVSettingsData["MyHistory"] != "" ? WebDAVSettingsData["MyHistory"] : "";
                    string strUserPathsToMap = WebDAVSettingsData["UserPathsToMap"] != "" ? WebDAVSettingsData["UserPathsToMap"] : "";
                    string strMapUserDrivesAutomatically = WebDAVSettingsData["MapUserDrivesAutomatically"] != "" ? WebDAVSettingsData["MapUserDrivesAutomatically"] : "False";
                    string strContinueMapDefaultDrives = WebDAVSettingsData["ContinueMapDefaultDrives"] != "" ? WebDAVSettingsData["ContinueMapDefaultDrives"] : "True";

                    // This constructor creates or truncates the file, so all six lines replace its
                    // previous contents.
                    StreamWriter sw = new StreamWriter(path);
                    sw.WriteLine("{0} = {1}", DEFAULTPATHSTOMAP, strDefaultPathsToMap);
                    sw.WriteLine("{0} = {1}", MAPDEFAULTDRIVESAUTOMATICALLY, strMapDefaultDrivesAutomatically);
                    // The blank line separates the default-drive pair from the user keys.
                    sw.WriteLine("");
                    sw.WriteLine("{0} = {1}", HISTORY, strHistory);
                    sw.WriteLine("{0} = {1}", USERPATHSTOMAP, strUserPathsToMap);
                    sw.WriteLine("{0} = {1}", MAPUSERDRIVESAUTOMATICALLY, strMapUserDrivesAutomatically);
                    sw.WriteLine("{0} = {1}", CONTINUEMAPDEFAULTDRIVES, strContinueMapDefaultDrives);

                    sw.Close();
                }
                catch (Exception ex)
                {
                    LogUtil.LogError(ex);
                    WriteLogTmp(ex.Message + " " + ex.StackTrace + " SaveConfig");
                }
                // Runs whether or not the write failed, so the watcher is re-enabled in both
                // cases, still inside the lock.
                WriteLogTmp(path + " SaveConfig");
                fs.EnableRaisingEvents = true;
            }
        }

        void WriteLogTmp(String err)
        {
        }

        void ReadConfig()
        {
            lock (m_Locker)
            {
                // A missing file, or a zero-length one (the early return below), leaves the
                // dictionary unchanged.
                if (File.Exists(path))
                {
                    try
                    {
                        // FileShare.ReadWrite allows the open while another handle is writing.
                        // This local fs hides the watcher field of the same name.
                        using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            if (fs.Length == 0)
                                return;
                            string result = "";
                            // These are the values stored when no entry matches a branch. A file
                            // with no default entries therefore sets MapDefaultDrivesAutomatically
                            // to "false", and the other keys to "".
                            string autoMapDrives_Default = "false";
                            string history = "";
                            string pathsToMap_User = "";
                            string autoMapDrivesU_default = "";
                            string autoMapDrives_Default_Continue = "";

                            StreamReader sr = new StreamReader(fs);
                            String config = sr.ReadToEnd();
                            sr.Close();

                            WebDAVSettings ws = new WebDAVSettings();
                            ws.Parse(config);

                            // Default, UserAndTerminalServiceUsers and TerminalServiceUsers
                            // entries go to the default list, User entries to the user list, and
                            // other types are skipped. The default auto-map flag ends up as the
                            // last matching entry's value.
                            foreach (WebDAVSettings setting in ws.DefaultPathsToMap)
                            {
                                if (setting.UserType == DriveMappingSettingUser.Default || setting.UserType == DriveMappingSettingUser.UserAndTerminalServiceUsers
                                    || setting.UserType == DriveMappingSettingUser.TerminalServiceUsers)
                                {
                                    if (!string.IsNullOrEmpty(result)) result += "|";
                                    // For example, RemotePath \a\b, letter Z and name Docs give
                                    // "\a\b:Z:Docs". A second entry is appended after "|".
                                    result += string.Format("{0}:{1}:{2}", setting.RemotePath, setting.Drive_Letter, setting.DriveName);
                                    autoMapDrives_Default = setting.MapDefaultDrivesAutomatically.ToString();
                                }

                                else if (setting.UserType == DriveMappingSettingUser.User)
                                {
                                    // An entry with exactly one user contributes that name only
                                    // while history is still empty. An entry with several users
                                    // appends each name followed by a comma, so users u1 and u2
                                    // give "u1,u2,".
                                    for (int i = 0; i < setting.User.Count(); i++)
                                    {
                                        if (setting.User.Count() == 1)
                                        {
                                            if (string.IsNullOrEmpty(history)) history += setting.User[i];
                                        }
                                        else
                                        {
                                            history += (setting.User[i] + ",");
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(pathsToMap_User)) pathsToMap_User += "|";
                                    pathsToMap_User += string.Format("{0}:{1}:{2}", setting.RemotePath, setting.Drive_Letter, setting.DriveName);
                                    // Any User entry sets the user auto-map flag to "False" and
                                    // the continue flag to "True". With none, both stay "".
                                    autoMapDrivesU_default = "False";
                                    autoMapDrives_Default_Continue = "True";
                                }

                            }
                            // All six keys are overwritten together, replacing any earlier values
                            // in memory.
                            WebDAVSettingsData[DEFAULTPATHSTOMAP] = result;
                            WebDAVSettingsData[MAPDEFAULTDRIVESAUTOMATICALLY] = autoMapDrives_Default;
                            WebDAVSettingsData[HISTORY] = history;
                            WebDAVSettingsData[USERPATHSTOMAP] = pathsToMap_User;
                            WebDAVSettingsData[MAPUSERDRIVESAUTOMATICALLY] = autoMapDrivesU_default;
                            WebDAVSettingsData[CONTINUEMAPDEFAULTDRIVES] = autoMapDrives_Default_Continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogUtil.LogError(ex);
                        WriteLogTmp(ex.Message + " " + ex.StackTrace + " Reading");
                    }
                }
                WriteLogTmp(path + " Reading");
            }
        }

        public async static void UploadConfigToServerAsync()
        {
            // The async modifier has no await, so this runs synchronously on the caller's thread
            // until the upload is handed to AsyncUI.
            UploadConfigToServer_DeletedAsync(new List<DirInfo>());
        }

        public async static void UploadConfigToServer_DeletedAsync(List<DirInfo> DeletedDriveList)
        {
            lock (mLock)
            {
                // With no signed-in customer, nothing is merged or uploaded.
                if (WebDAVSystem.Instance.CurrentCustomer == null)
                    return;

                try
                {
                    bool isUpdate = false;
                    string strDefaultPathsToMap = "";
                    // History is replaced by the current customer's lowercased user name, not by
                    // the names parsed from the file.
                    string strHistory = WebDAVSystem.Instance.CurrentCustomer.Username.ToString().ToLower();
                    string strUserPathsToMap = "";
                    bool autoMapDrive = false;

                    // Gets the server drives not already in the view model's list, and whether any
                    // of them asks for automatic mapping.
                    List<DirInfo> newDriveslist = RefreshHistoryFromServer(out autoMapDrive);
                    List<string> driveStrList = new List<string>();
                    List<string> cloudPathList = new List<string>();
                    bool ismodified = false;

                    LogUtil.LogInfo(string.Format("Start to refresh path list at {0}", DateTime.Now));
                    // Deleted drives seed driveStrList with "path|letter" keys, so server or local
                    // drives with the same path and letter are skipped below. Each new key marks
                    // the list as modified.
                    foreach (var item in DeletedDriveList)
                    {
                        // FormatPath followed by turning '/' into '\' normalizes paths, so the
                        // same path written with either slash style yields the same key.
                        string curcloudPath = StringUtil.FormatPath(item.cloudPath).Replace('/', '\\');
                        string driveInfo = string.Format("{0}|{1}", curcloudPath, item.driveLetter);
                        if (!driveStrList.Contains(driveInfo))
                        {
                            driveStrList.Add(driveInfo);
                            ismodified = true;
                        }
                    }

                    Dictionary<string, string> dictDirList = new Dictionary<string, string>();
                    // Every new server drive is recorded in driveStrList and cloudPathList, but
                    // only User-type drives enter dictDirList, keyed by letter. A later drive with
                    // the same letter replaces an earlier one.
                    foreach (var item in newDriveslist)
                    {
                        string curcloudPath = StringUtil.FormatPath(item.cloudPath).Replace('/', '\\');
                        string driveInfo = string.Format("{0}|{1}", curcloudPath, item.driveLetter);
                        if (!driveStrList.Contains(driveInfo))
                        {                            
                            if (item.userType == DriveMappingSettingUser.User)
                            {
                                if (!string.IsNullOrEmpty(strUserPathsToMap)) strUserPathsToMap += "|";
                                string savedString = string.Format("{0}:{1}:{2}", curcloudPath, item.driveLetter, item.driveName);
                                dictDirList[item.driveLetter] = savedString;
                            }

                            driveStrList.Add(driveInfo);
                            cloudPathList.Add(curcloudPath);
                        }
                    }

                    // Locally stored drives are merged after the server ones. Any drive whose
                    // "path|letter" key was already seen is skipped.
                    var oldDriveslist = XMLHelper.ReadXML("");
                    foreach (var item in oldDriveslist)
                    {
                        string curcloudPath = StringUtil.FormatPath(item.cloudPath).Replace('/', '\\');
                        string driveInfo = string.Format("{0}|{1}", curcloudPath, item.driveLetter);
                        string savedDriveInfo = string.Format("{0}:{1}:{2}", curcloudPath, item.driveLetter, item.driveName);
                        if (!driveStrList.Contains(driveInfo))
                        {
                            // The local drive takes over its letter, replacing the server drive
                            // stored under it.
                            if (dictDirList.ContainsKey(item.driveLetter))
                            {
                                dictDirList[item.driveLetter] = savedDriveInfo;
                                driveStrList.Add(driveInfo);
                                ismodified = true;
                            }
                            else if (cloudPathList.Contains(curcloudPath))
                            {
                                List<string> keys = new List<string>();
                                foreach (var item1 in dictDirList)
                                {
                                    if (item1.Value.IndexOf(curcloudPath + ":") >= 0)
                                    {
                                        keys.Add(item1.Key);
                                    }
                                }
                                foreach (var item2 in keys)
                                {
                                    if (dictDirList.ContainsKey(item2))
                                    {
                                        dictDirList.Remove(item2);
                                    }
                                }

                                dictDirList[item.driveLetter] = savedDriveInfo;
                                driveStrList.Add(driveInfo);
                                ismodified = true;
                            }
                            else
                            {
                                // A drive with an unseen letter and path is added as new, and its
                                // path is recorded for later matches.
                                dictDirList[item.driveLetter] = savedDriveInfo;
                                driveStrList.Add(driveInfo);
                                cloudPathList.Add(curcloudPath);
                                ismodified = true;
                            }
                        }
                    }

                    Action<string, string, string> action = (driveLetter, cloudPath, savedString) =>
                    {
                        List<string> keys = new List<string>();
                        foreach (var item1 in dictDirList)
                        {
                            if (item1.Value.IndexOf(cloudPath + ":") >= 0)
                            {
                                keys.Add(item1.Key);
                            }
                        }
                        foreach (var item2 in keys)
                        {
                            if (dictDirList.ContainsKey(item2))
                            {
                                dictDirList.Remove(item2);
                            }
                        }

                        dictDirList[driveLetter] = savedString;
                    };

                    strUserPathsToMap = "";
                    // Values are joined with "|" in the dictionary's enumeration order. Two
                    // entries give, for example, "\a:Z:n|\b:Y:m".
                    for (int i = 0; i < dictDirList.Count; i++)
                    {
                        if (i > 0) strUserPathsToMap += "|";
                        strUserPathsToMap += dictDirList.ElementAt(i).Value;
                    }

                    var oldstrHistory = WebDAVSettingsConfigHelper.Instance.GetValue(HISTORY);
                    var oldstrUserPathsToMap = WebDAVSettingsConfigHelper.Instance.GetValue(USERPATHSTOMAP);

                    // Comparisons ignore case, so a difference only in letter case triggers an
                    // upload only when ismodified is already set.
                    if (ismodified || string.Compare(strUserPathsToMap, oldstrUserPathsToMap, true) != 0  ||
                        string.Compare(strHistory, oldstrHistory, true) != 0)
                    {
                        isUpdate = true;
                    }

                    if (isUpdate)
                    {
                        // The caller's list is emptied in place once an update is decided.
                        DeletedDriveList.Clear();

                        if (!string.IsNullOrEmpty(strDefaultPathsToMap)) strDefaultPathsToMap = StringUtil.FormatPath(strDefaultPathsToMap).Replace('/', '\\');
                        if (!string.IsNullOrEmpty(strUserPathsToMap)) strUserPathsToMap = StringUtil.FormatPath(strUserPathsToMap).Replace('/', '\\');


                        // Default paths are stored as "" and the default auto-map flag takes the
                        // server value. Each SetValue rewrites the file, so the file on disk is
                        // current before it is opened for upload.
                        WebDAVSettingsConfigHelper.Instance.SetValue(DEFAULTPATHSTOMAP, strDefaultPathsToMap);
                        WebDAVSettingsConfigHelper.Instance.SetValue(MAPDEFAULTDRIVESAUTOMATICALLY, autoMapDrive.ToString());
                        WebDAVSettingsConfigHelper.Instance.SetValue(HISTORY, strHistory);
                        WebDAVSettingsConfigHelper.Instance.SetValue(USERPATHSTOMAP, strUserPathsToMap);


                        string file = InitPath().Item1;

                        List<UploadFileInfo> files = new List<UploadFileInfo>();
                        UploadFileInfo uploadFile = new UploadFileInfo();
                        FileInfo fileInfo = new FileInfo(file);

                        uploadFile.FileName = fileInfo.Name;
                        uploadFile.FilePath = file;
                        // The stream is opened here and closed only in the completion handler
                        // below. FileShare.ReadWrite lets SaveConfig still write the file
                        // meanwhile.
                        FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        uploadFile.FileStreamReader = fs;
                        uploadFile.Filesize = fs.Length;
                        files.Add(uploadFile);

                        Action<ProgressInfo> funcProgress = (ProgressInfo p) => { };

                        // AsyncRun receives the work, which checks the folder and uploads, and a
                        // handler that is given the work's result.
                        AsyncUI.AsyncRun<FuncResult<Int64>>(() =>
                        {
                            FuncResult<Int64> res = null;

                            // Makes sure \WellaNoData\WebDAV exists before uploading. A null
                            // folder result is reported as a failure with no description.
                            var folderRes = GetCloudFolderDetail();
                            if (folderRes != null && folderRes.Result)
                            {
                                LogUtil.LogInfo("Begin to upload WebDAVSettings.ini");
                                res = APIUtil.Instance.APIUploadFile("\\WellaNoData\\WebDAV", files, funcProgress, true, 0);
                            }
                            else
                            {
                                res = new FuncResult<long>() { Result = false };
                                if (folderRes != null)
                                {
                                    res.Description = folderRes.Description;
                                }
                            }

                            return res;
                        }, (FuncResult<Int64> res) =>
                        {
                            // The stream is closed whatever the outcome.
                            fs.Close();
                            fs = null;

                            if (!res.Result)
                            {
                                LogUtil.LogError("Failed to upload the webdav setting file, descr=" + res.Description);
                            }
                            else
                            {
                                LogUtil.LogInfo("Successful to upload WebDAVSettings.ini");
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.LogError(ex.Message + "--" + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Fetches the server settings and returns one DirInfo for each entry whose normalized
        /// cloud path is not yet in the view model's ServerDriveList. autoMapDrive becomes true if
        /// any returned entry has MapDefaultDrivesAutomatically set. On an exception the error is
        /// logged and the drives collected so far are returned.
        /// </summary>
        private static List<DirInfo> RefreshHistoryFromServer(out bool autoMapDrive)
        {
            autoMapDrive = false;
            List<DirInfo> dirs = new List<DirInfo>();
            try
            {
                AsyncResult<WebDAVSettings> result = new AsyncResult<WebDAVSettings>();


                WebDAVSettings wds = APIUtil.Instance.GetSettings();
                result.Result = wds;

                // Null settings or an empty list return an empty list, with autoMapDrive false.
                if (result.Result != null && result.Result.DefaultPathsToMap != null && result.Result.DefaultPathsToMap.Count > 0)
                {
                    var userName = TALRORO.Common.Util.WebDAVConfigHelper.Singleleton.GetValue(USERNAME);
                    var subGroupName = WebDAVSystem.Instance.CurrentCustomer.SubGroupNameBelongsTo;

                    foreach (WebDAVSettings set in result.Result.DefaultPathsToMap)
                    {
                        DirInfo dir = new DirInfo();
                        dir.driveLetter = set.Drive_Letter.ToString();
                        dir.driveName = set.DriveName;
                        dir.cloudPath = StringUtil.FormatPath(set.RemotePath).Replace("/", "\\");
                        dir.userType = set.UserType;

                        // A count of zero means no listed drive has this cloud path yet.
                        if (MainWindowViewModel.GetInstance.ServerDriveList.Count(va => va.cloudPath == dir.cloudPath) <= 0)
                        {

                            if (set.MapDefaultDrivesAutomatically)
                            {
                                autoMapDrive = true;
                            }
                            dirs.Add(dir);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message + "---" + ex.Source);
            }


            return dirs;
        }

        /// <summary>
        /// Returns the API result for \WellaNoData\GroupWebDAV unchanged.
        /// </summary>
        private FuncResult<ObjItemBase> GetCloudGroupWebDAVFolderDetail()
        {
            string cloudUpPath = "\\WellaNoData\\GroupWebDAV";
            var res = APIUtil.Instance.APIGetFolderDetail(cloudUpPath, 0);

            return res;
        }

        private static FuncResult<ObjItemBase> GetCloudFolderDetail()
        {
            string cloudUpPath = "\\WellaNoData\\WebDAV";
            var res = APIUtil.Instance.APIGetFolderDetail(cloudUpPath, 0);
            // A non-null failed lookup triggers folder creation, and the lookup result then
            // carries the creation's outcome and description. A null lookup result is returned as
            // null.
            if (res != null && !res.Result)
            {
                var res1 = CreateFolderOnCloud();
                res.Description = res1?.Description;
                res.Result = res1 != null && res1.Result;
            }

            return res;
        }

        private static FuncResult<bool> CreateFolderOnCloud()
        {
            string parentfolder = "\\WellaNoData";
            var res = APIUtil.Instance.APICreateFolder(parentfolder, "WebDAV", 0);
            return res;
        }

        public static WebDAVSettings GetDriveSettings(bool refresh)
        {
            // The cached value is reused unless refresh is true or nothing is cached. A null from
            // GetSettings is cached as null, so the next call fetches again.
            if (!refresh && _driveSetting != null)
            {
                return _driveSetting;
            }
            var wds = APIUtil.Instance.GetSettings();
            _driveSetting = wds;
            return _driveSetting;
        }

        #endregion
    }
}
