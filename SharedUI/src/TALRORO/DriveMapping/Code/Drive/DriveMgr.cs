using System.Collections.Generic;
using System.Windows;
using TALRORO.DriveMapping.Code.WebDAV;
using System.Linq;
using System;
using TALRORO.DriveMapping.Code.WebDAV.Windows;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Resources;
using ICSharpCode.SharpZipLib.GZip;
using TALRORO.APILibrary;
using Microsoft.Win32;
using System.Xml.Serialization;
using Newtonsoft.Json;
using TALRORO.DriveMapping;
using TALRORO.DriveMapping.Code.Drive.Map;
using Avalonia.Threading;
using TALRORO.DriveMapping.Control;

using Code = TALRORO.DriveMapping.Code;
using TALRORO.Common.WebDAV;
using System.Text.Json;

using TALRORO.WindowsPhoneDataEntities.MOD;
using DirInfo = TALRORO.DriveMapping.Code.WebDAV.DirInfo;

namespace TALRORO.DriveMapping.Code.Drive
{
    internal class DriveMgr
    {
        public MainWindow HostWindow;

        /// <summary>
        /// 驱动器修复：先卸载现有映射、再执行挂载
        /// </summary>
        public bool RepairMappedDrive(DirInfo dir, out string description)
        {
            description = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(dir.driveLetter))
                {
                    description = ResManager.GetResString("NoAvaliableLetterWarnMsg");
                    return false;
                }
                FuncResult<bool> res = dir.Repair();
                if (!res.Result)
                {
                    description = string.IsNullOrWhiteSpace(res.Description) ? string.Format(ResManager.GetResString("DriveRepairFailedMsg"), dir.driveLetter) : res.Description;
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                description = ex.Message;
                return false;
            }
        }

        #region Map

        public void MapDrive(List<DirInfo> lstDrives, Action<AsyncResult<bool>> uiCallback)
        {
            if (HostWindow == null)
                return;

            LogUtil.LogInfo("Start to map drive; ");

            HostWindow.ShowLoading(ResManager.GetResString("MapDriveMapping"), true);

            List<DirInfo> webdavList = new List<DirInfo>();
            AsyncUI.AsyncRun<AsyncResult<bool>>(
                //async func
                delegate ()
                {
                    AsyncResult<bool> asyncResult = new AsyncResult<bool>();
                    try
                    {
                        List<DirInfo> errList = new List<DirInfo>();

                        /* Begin mapping drive*/
                        foreach (DirInfo drive in lstDrives)
                        {
                            LogUtil.LogInfo($"DMT will map {drive.driveLetter} --- {drive.driveName} --- {drive.cloudPath}");

                            Dispatcher.UIThread.Post(() =>
                            {
                                string mappingMessage = "Mapping the " + drive.driveLetter + ": drive ...";
                                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                                    mappingMessage = "Mapping the cloud path '" + drive.cloudPath + "' ...";
                                HostWindow.ChangeLoadingText(mappingMessage);
                            });

                            {
                                AsyncResult<bool> rst = this.BasicMethodOfMapFunc(drive);
                                asyncResult.Description = rst.Description;
                                asyncResult.Result = rst.Result;
                                asyncResult.StatusCode = rst.StatusCode;
                                
                                // If call API method by token succeed
                                if (rst.Result)
                                {
                                    webdavList.Add(drive);
                                }
                                else if (rst.StatusCode > 0)
                                {
                                    break;
                                }
                                else
                                {
                                    errList.Add(drive);
                                    break;
                                }
                            }
                        }

                        //This task is used to upload the WebDAV settings file to the server
                        WebDAVSettingsConfigHelper.UploadConfigToServerAsync();
                    }
                    catch (Exception ex)
                    {
                        asyncResult.Description = ex.Message;
                        LogUtil.LogError(ex?.Message + "---" + ex?.StackTrace);
                    }
                    return asyncResult;
                },
                // con back func
                delegate (AsyncResult<bool> result)
                {
                    if (result.Result)
                    {
                        int mappedTimes = StringUtil.StrToInt(WebDAVConfigHelper.Singleleton.GetValue("MappedTimes"));
                        mappedTimes++;
                        WebDAVConfigHelper.Singleleton.SetValue("MappedTimes", mappedTimes + "");

                    if (result.StatusCode == (int)StatusCodeEnum.WEBDAV_NET_USE_CHECKBOX_MOUNT)
                        {
                            CustomMsgBox.Show(result.Description, HostWindow, "");
                        }
                        else
                        {
                            FileExplorerMgr.RefreshThisPC();
                        }
                        // Record the mapped user
                        WebDAVConfigHelper.Singleleton.SetValue("WebDAVMapped", WebDAVConfigHelper.Singleleton.GetValue("Username"));
                    }
                    else if (result.Description != null)
                    {
                        // If the mapped folder does not exist any more, ask user to remap it.
                        CustomMsgBox.Show(result.Description, HostWindow, "");
                        if (result.StatusCode == (int)StatusCodeEnum.OLD_MAPPED_FOLDER_NEED_REMAPPING)
                        {
                            HostWindow.LogOffCommand();
                        }
                    }

                    if (webdavList.Count > 0)
                    {
                        bool isShowExplorer = false;
                        foreach (var drive in webdavList)
                        {
                            if (isShowExplorer == true)
                                break;
                            isShowExplorer = true;
                            FileExplorerMgr.OpenFolder(drive.driveLetter + ":\\");
                            break;
                        }
                    }
                    uiCallback.Invoke(result);
                    HostWindow.HideLoading();
                }
            );
        }

        private AsyncResult<bool> BasicMethodOfMapFunc(DirInfo di)
        {
            AsyncResult<bool> rst = new AsyncResult<bool>();
            if (string.IsNullOrEmpty(di.cloudPath))
            {
                rst.Result = true;
                rst.StatusCode = (int)StatusCodeEnum.WEBDAV_NET_USE_CHECKBOX_MOUNT;
                rst.Description = ResManager.GetResString("CloudPathEmpty");
                return rst;
            }
            string formattedpath = di.cloudPath;
            string url = formattedpath;
            var ret = Singleton<APIUtil>.Instance.CheckPath(formattedpath);
            if (!ret)
            {
                rst.StatusCode = (int)StatusCodeEnum.PATH_IS_NOT_AVAILABEL_ON_WEBDAV;
                rst.Result = false;
                rst.Description = string.Format(ResManager.GetResString("MapDrivePathInvalid"), di.cloudPath);
                return rst;
            }

            string token = "";
            if (ProxyServer.RegistryMappingToken(formattedpath, ref token))
            {
                url = ProxyServer.GetLocalMappingURL(formattedpath, token);
                di.driveURL = url;
            }
            else
            {
                rst.Result = false;
                rst.StatusCode = (int)StatusCodeEnum.WEBDAV_NET_USE_CHECKBOX_MOUNT;
                rst.Description = ResManager.GetResString("MsgConnectProxyErr");
                return rst;
            }

            LogUtil.LogInfo("Set URl for " + formattedpath);

            string drivename = "";
            if (!string.IsNullOrEmpty(formattedpath) && formattedpath != "/" && formattedpath != "/wellanoshare" && string.IsNullOrEmpty(di.driveName))
            {
                string path = formattedpath;
                while (path.EndsWith("/"))
                    path = path.Substring(0, path.Length - 1);

                int i = path.LastIndexOf("/");
                if (path.Length > 0 && i >= 0)
                {
                    string settingspath = path.Substring(i + 1);
                    di.driveName = settingspath;
                    if (di.driveName.Length > 50)
                        di.driveName = di.driveName.Substring(0, 47) + "...";
                }
            }
            try
            {
                FuncResult<bool> res = di.Map();
                rst.Result = res.Result;
                rst.Description = res.Description;
                LogUtil.LogInfo($"DMT begin map {di.driveLetter}: drive({di.driveName} --- {di.cloudPath}; result: {rst.Result}).");
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("operation was canceled by the user"))
                {
                    rst.StatusCode = (int)StatusCodeEnum.OLD_MAPPED_FOLDER_NEED_REMAPPING;
                }
                rst.Result = false;
                rst.Description = ex.Message;
            }
            if (!rst.Result)
                return rst;
            //update cloudPath
            Action<DirInfo> action = delegate (DirInfo mappedDrive)
            {
                mappedDrive.cloudPath = Uri.UnescapeDataString(formattedpath);
                mappedDrive.driveLetter = di.driveLetter;
                mappedDrive.driveName = di.driveName;
                mappedDrive.driveType = DirInfo.DirType.WebDAV;
                mappedDrive.driveURL = url;
                mappedDrive.isChecked = false;
                mappedDrive.isEnabled = true;
            };

            //Get all stored drive information
            List<DirInfo> lstDrives = XMLHelper.ReadXML("");
            var oldDrive = lstDrives?.FirstOrDefault(va => string.Compare(di.driveLetter ?? "", va.driveLetter, true) == 0);
            if (oldDrive != null)
            {
                action(oldDrive);
            }
            else
            {
                DirInfo newDI = new DirInfo();
                action(newDI);
                lstDrives.Add(newDI);
            }
            //overwrite xml fiel
            XMLHelper.WriteXML(lstDrives);
            LogUtil.LogInfo($"DMT map {di.driveLetter}: drive({di.driveName} --- {di.cloudPath}) successfully.");
            return rst;
        }
        #endregion
    }
}
