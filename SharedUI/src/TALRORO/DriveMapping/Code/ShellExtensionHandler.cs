/*
 * Turns a shell context-menu command into an action on the mapped cloud drive. The command is a
 * type code plus a text payload, taken either from a COPYDATASTRUCT-shaped message or from
 * separate arguments. StartProcess picks a handler by the type code. The handlers lock or unlock
 * files, open sharing and publishing web pages through an auto-logon URL, create quick links and
 * file drop boxes, and open the search, preview, share, publish, create-folder and rename windows.
 * Most handlers first map the selected local path to its cloud path through
 * NeedReopenFileNotificationHelper. They then do server or database work inside AsyncUI.AsyncRun
 * and report results in message boxes, copying links to the clipboard. Successful shares and
 * publishes are also written to the local share database, which the publish-URL builders later
 * search.
 */
using Avalonia.Controls;
using TALRORO.APILibrary;
using TALRORO.APILibrary.API;
using TALRORO.Common.Util;
using TALRORO.Common.Util.LongFile;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.Code.WebDAV.Windows;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.MainUI.Search;
using TALRORO.DriveMapping.MainUI.ShellMenu;
using TALRORO.WindowsPhoneDataEntities.MOD;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using WebDAV.SQLiteClient;
using WebDAVProxyCore.Data;
using WebDAVProxyCore.Util;
using LogUtil = TALRORO.Common.Util.LogUtil;
using Utility = WebDAVProxyCore.Util.Utility;


namespace TALRORO.DriveMapping.Code
{
    /// <summary>
    /// Each instance holds one command's type code and payload, and StartProcess runs it; the
    /// search window field is the only other state kept between calls.
    /// </summary>
    public class ShellExtensionHandler
    {
        /// <summary>
        /// Payload text of the command; most handlers read its first '|'-separated field as a local
        /// path. It starts empty, so if decoding fails the handlers that test IsNullOrEmpty return
        /// without acting.
        /// </summary>
        private string strCommandData = "";
        /// <summary>
        /// Type code that StartProcess compares against the COPYDATASTRUCT_TYPE_OF_DATA values; 0
        /// until a constructor or the setter assigns it.
        /// </summary>
        private int dataType = 0;
        /// <summary>
        /// Search window that is created on the first search command and reused by later ones on
        /// the same instance, so repeated searches bring back one window instead of opening new
        /// ones.
        /// </summary>
        private SearchWindow _searchWindow;
        /// <summary>
        /// StartProcess reads the backing field at call time, so setting this before the call
        /// changes which handler runs.
        /// </summary>
        public int DataType
        {
            get { return dataType; }
            set { dataType = value; }
        }

        /// <summary>
        /// Replaces the payload the handlers parse; as with DataType, it only matters if set before
        /// StartProcess.
        /// </summary>
        public string CommandData
        {
            get
            {
                return strCommandData;
            }
            set
            {
                strCommandData = value;
            }
        }

        public event EventHandler<EventArgs> eventChanged;

        /// <summary>
        /// Copies cbData bytes from the unmanaged memory at lpData into a managed array, then
        /// decodes them as the command text. If copying or decoding throws, the error is logged and
        /// the payload stays empty, which leaves most handlers with nothing to do.
        /// </summary>
        public ShellExtensionHandler(TALRORO.Common.Util.Win32APIUtil.COPYDATASTRUCT_CODEC cds)
        {
            // The type is read before the try block, so it is kept even when the payload cannot be
            // copied or decoded.
            dataType = (int)cds.dwData;
            try
            {
                byte[] managedArray = new byte[cds.cbData];
                // Marshal.Copy reads exactly cbData bytes starting at the pointer; the managed
                // array has the same length.
                Marshal.Copy(cds.lpData, managedArray, 0, cds.cbData);
                // Encoding.Unicode is UTF-16 little-endian, two bytes per character; the decode
                // covers the buffer except its final byte.
                string str = System.Text.Encoding.Unicode.GetString(managedArray, 0, cds.cbData - 1);
                strCommandData = str;
                LogUtil.LogInfo($"[Shell Menu] - CommandData:{strCommandData}, dataType:{dataType}");
            }
            catch (Exception ex) { LogUtil.LogError(ex); }
        }

        /// <summary>
        /// A command given as its type and text, as the command line "ShellExtensionMenu
        /// &lt;type&gt; &lt;data&gt;" passes it.
        /// </summary>
        public ShellExtensionHandler(int dataType, string commandData)
        {
            this.dataType = dataType;
            // A null payload becomes an empty string, so the IsNullOrEmpty checks and the
            // Substring and Split calls in the handlers get a real string.
            strCommandData = commandData ?? "";
            LogUtil.LogInfo($"[Shell Menu] - CommandData:{strCommandData}, dataType:{dataType}");
        }

        /// <summary>
        /// Runs one handler, chosen by testing dataType against the command codes in the order
        /// written; the first match wins. From publicFileWithOthers onward each branch also needs a
        /// non-empty payload, so an empty payload for those codes falls through to the final
        /// branch, where it is only logged. Earlier codes pass an empty payload on, and their
        /// handlers return early on it, except search, which still shows the window.
        /// </summary>
        public void StartProcess()
        {
            if (this.dataType == (int)TALRORO.Common.Util.COPYDATASTRUCT_TYPE_OF_DATA.lockCommand)
            {
                LogUtil.LogInfo("[Shell Menu] - Lock:" + strCommandData);
                // Lock, unlock and unlock-by-other all read the payload as "localPath|..." fields
                // and end in APILockUnlock, which asks the user for confirmation before any server
                // call.
                this.LockFile();
            }
            else if (this.dataType == (int)TALRORO.Common.Util.COPYDATASTRUCT_TYPE_OF_DATA.unlockOwner)
            {
                LogUtil.LogInfo("[Shell Menu] - UnlockOwner:" + strCommandData);
                this.UnLockFile();
            }
            else if (this.dataType == (int)TALRORO.Common.Util.COPYDATASTRUCT_TYPE_OF_DATA.unlockByOther)
            {
                LogUtil.LogInfo("[Shell Menu] - UnlockByOther:" + strCommandData);
                this.UnLockFileByOther();
            }
            else if (this.dataType == (int)TALRORO.Common.Util.COPYDATASTRUCT_TYPE_OF_DATA.sharecommand)
            {
                LogUtil.LogInfo("[Shell Menu] - SharePath:" + strCommandData);
                this.SharePath();
            }
            else if (this.dataType == (int)TALRORO.Common.Util.COPYDATASTRUCT_TYPE_OF_DATA.publishcommand)
            {
                LogUtil.LogInfo("[Shell Menu] - PublishPath:" + strCommandData);
                this.PublishPath();
            }
            else if (this.dataType == (int)TALRORO.Common.Util.COPYDATASTRUCT_TYPE_OF_DATA.lockListCommand)
            {
                LogUtil.LogInfo("[Shell Menu] - LockList:" + strCommandData);
                this.ManageLockList();
            }
            else if (this.dataType == (int)TALRORO.Common.Util.COPYDATASTRUCT_TYPE_OF_DATA.publishListCommand)
            {
                LogUtil.LogInfo("[Shell Menu] - ManagePublishes:" + strCommandData);
                // The list-management commands ignore the payload's content but still need it to
                // be non-empty; each opens one fixed web page through APIRunBrowser.
                ManagePublishes();
            }
            else if (this.dataType == (int)TALRORO.Common.Util.COPYDATASTRUCT_TYPE_OF_DATA.shareListCommand)
            {
                LogUtil.LogInfo("[Shell Menu] - ManageShares:" + strCommandData);
                this.ManageShares();
            }
            else if (this.dataType == (int)TALRORO.Common.Util.COPYDATASTRUCT_TYPE_OF_DATA.dropboxListCommand)
            {
                LogUtil.LogInfo("[Shell Menu] - ManageDropBoxes:" + strCommandData);
                this.ManageDropBoxes();
            }
            else if (this.dataType == (int)TALRORO.Common.Util.COPYDATASTRUCT_TYPE_OF_DATA.dropboxFileDropPageCommand)
            {
                LogUtil.LogInfo("[Shell Menu] - ManageFileDropBoxs:" + strCommandData);
                this.ManageFileDropBoxs();
            }
            else if (this.dataType == (int)COPYDATASTRUCT_TYPE_OF_DATA.search)
            {
                LogUtil.LogInfo("[Shell Menu] - Search:" + strCommandData);
                // The payload is passed even when empty; ShowSearchWindow then just shows the
                // window without setting a search path.
                this.ShowSearchWindow(this.strCommandData);
            }
            else if (this.dataType == (int)COPYDATASTRUCT_TYPE_OF_DATA.publicFileWithOthers && !string.IsNullOrEmpty(strCommandData))
            {
                LogUtil.LogInfo("[Shell Menu] - PublishFileWithOthers:" + strCommandData);
                // Publish, copy-publish-URL and plain share payloads start with a two-character
                // folder flag such as "1|" or "0|", followed by the local path.
                this.ShowPublishFileWindow(strCommandData);
            }
            else if (this.dataType == (int)COPYDATASTRUCT_TYPE_OF_DATA.copyPublicURLs && !string.IsNullOrEmpty(strCommandData))
            {
                LogUtil.LogInfo("[Shell Menu] - CopyPublishURLs:" + strCommandData);
                this.ShowPublishURLWindow(strCommandData);
            }
            else if (this.dataType == (int)COPYDATASTRUCT_TYPE_OF_DATA.SharingFileWithOthers && !string.IsNullOrEmpty(strCommandData))
            {
                LogUtil.LogInfo("[Shell Menu] - ShareFileWithOthers:" + strCommandData);
                this.ShowShareFileWindow(strCommandData);
            }
            else if (this.dataType == (int)COPYDATASTRUCT_TYPE_OF_DATA.EditingSharingFileOrFolder && !string.IsNullOrEmpty(strCommandData))
            {
                LogUtil.LogInfo("[Shell Menu] - EditExistingShare:" + strCommandData);
                // Editing an existing share opens the share-selection window first; choosing to
                // add from there leads on to ShowShareFileWindow with the same payload.
                this.ShowSelectShareWindow(strCommandData);
            }
            else if (this.dataType == (int)COPYDATASTRUCT_TYPE_OF_DATA.resharingPathWithOthers && !string.IsNullOrEmpty(strCommandData))
            {
                LogUtil.LogInfo("[Shell Menu] - ResharePathWithOthers:" + strCommandData);
                // Resharing reuses the share window with bReshare true, which makes it parse the
                // four-field "flag|number|shareID|path" payload instead of the two-character
                // prefix form.
                this.ShowShareFileWindow(strCommandData, true);
            }
            else if (this.dataType == (int)COPYDATASTRUCT_TYPE_OF_DATA.editingResharingPath && !string.IsNullOrEmpty(strCommandData))
            {
                LogUtil.LogInfo("[Shell Menu] - EditResharePath:" + strCommandData);
                this.ShowSelectShareWindow(strCommandData, true);
            }
            else if (this.dataType == (int)COPYDATASTRUCT_TYPE_OF_DATA.createQuickShareLink && !string.IsNullOrEmpty(strCommandData))
            {
                LogUtil.LogInfo("[Shell Menu] - CreateQuickShareLink:" + strCommandData);
                // Creating and editing a quick link both go to GetALink; it receives the type code
                // and branches on it after fetching the item's details.
                this.GetALink(this.dataType, strCommandData);
            }
            else if (this.dataType == (int)COPYDATASTRUCT_TYPE_OF_DATA.editingQuickshareLink && !string.IsNullOrEmpty(strCommandData))
            {
                LogUtil.LogInfo("[Shell Menu] - EditQuickShareLink:" + strCommandData);
                this.GetALink(this.dataType, strCommandData);
            }
            else if (this.dataType == (int)COPYDATASTRUCT_TYPE_OF_DATA.getFileDropBox && !string.IsNullOrEmpty(strCommandData))
            {
                LogUtil.LogInfo("[Shell Menu] - GetFileDropBox:" + strCommandData);
                // Both drop-box codes go to the same method; the payload's third field, not the
                // type code, decides whether a drop box is created on the server or an existing
                // link is reused.
                GetFileDropBox(strCommandData);
            }
            else if (this.dataType == (int)COPYDATASTRUCT_TYPE_OF_DATA.editingFileDropBox && !string.IsNullOrEmpty(strCommandData))
            {
                LogUtil.LogInfo("[Shell Menu] - EditFileDropBox:" + strCommandData);
                GetFileDropBox(strCommandData);
            }
            else if (this.dataType == (int)COPYDATASTRUCT_TYPE_OF_DATA.previewFile && !string.IsNullOrEmpty(strCommandData))
            {
                // Preview is the one non-empty branch that writes no log line before delegating to
                // the main window.
                ShowPreviewWithShellMenu(strCommandData);
             }
            else if (this.dataType == (int)TALRORO.Common.Util.COPYDATASTRUCT_TYPE_OF_DATA.createFolder && !string.IsNullOrEmpty(strCommandData))
            {
                LogUtil.LogInfo("[Shell Menu] - CreateFolder:" + strCommandData);
                ShowCreateFolderWindow(strCommandData);
            }
            else if (this.dataType == (int)TALRORO.Common.Util.COPYDATASTRUCT_TYPE_OF_DATA.renameItem && !string.IsNullOrEmpty(strCommandData))
            {
                LogUtil.LogInfo("[Shell Menu] - Rename:" + strCommandData);
                ShowRenameWindow(strCommandData);
            }
            else
            {
                // Unknown codes and empty payloads for the codes that need one end here, with only
                // a log entry and no message to the user.
                LogUtil.LogInfo("[Shell Menu] - Unknow:" + strCommandData);
            }
        }

        /// <summary>
        /// Forwards the path to the main window through the static MainWindow._mainW; an empty path
        /// returns before touching it.
        /// </summary>
        private void ShowPreviewWithShellMenu(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            MainWindow._mainW.ShowPreviewWithShellMenu(path);
        }

        // Context for the create-folder and rename menus: cloud path, original cloud path
        // and folder detection, resolved on a background task.
        private class CreateRenameContextInfo
        {
            /// <summary>
            /// Cloud path of the selected local item, keeping the letter case the conversion
            /// returns.
            /// </summary>
            public string CloudPath = "";
            /// <summary>
            /// The server's original-name form of CloudPath, or CloudPath itself when the
            /// ORIGINALNAME query returns nothing.
            /// </summary>
            public string OriginalCloudPath = "";
            /// <summary>
            /// Set only when the caller asks for folder detection; otherwise it stays false.
            /// </summary>
            public bool bFolder;
            /// <summary>
            /// A non-empty value tells the UI callback to show it and stop; the other fields may be
            /// only partly filled.
            /// </summary>
            public string Error = "";
        }

        /// <summary>
        /// Reports failure through the Error field rather than by throwing, so the UI callback
        /// checks a single value. The steps stop at the first failure: no logged-on customer, no
        /// cloud path for the local path, or an exception from the remote call, whose message
        /// becomes the error.
        /// </summary>
        private CreateRenameContextInfo ResolveCreateRenameContextInfo(string localPath, bool bCheckFolder)
        {
            CreateRenameContextInfo info = new CreateRenameContextInfo();
            try
            {
                if (Singleton<WebDAVSystem>.Instance.CurrentCustomer == null)
                {
                    info.Error = "Not logged on.";
                    return info;
                }

                // This uses the case-keeping conversion, while the lock, share and link handlers
                // use the Resolved conversion.
                info.CloudPath = NeedReopenFileNotificationHelper.reopenNotification.ConvertLocalPathtToServerPathKeepCase(localPath);
                if (string.IsNullOrEmpty(info.CloudPath))
                {
                    info.Error = "Cannot find the cloud path of " + localPath;
                    return info;
                }

                if (bCheckFolder)
                {
                    // Folder detection uses only the local file system; a path that does not exist
                    // locally counts as a file.
                    info.bFolder = Directory.Exists(localPath);
                }

                // The remote method takes one string: the cloud path and the customer ID joined by
                // '|'. For example, cloud path P and customer 42 give "P|42".
                string param = info.CloudPath + "|" + Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID.ToString();
                string originalName = ProxyServer.ExecRemoteMethod("ORIGINALNAME", param);
                LogUtil.LogInfo($"[Shell Menu] - ORIGINALNAME \"{info.CloudPath}\" -> \"{originalName}\"");
                // An empty answer falls back to the converted path, so OriginalCloudPath is empty
                // only if CloudPath is.
                info.OriginalCloudPath = string.IsNullOrEmpty(originalName) ? info.CloudPath : originalName;
            }
            catch (Exception ex)
            {
                // The exception's message is what the user sees in the message box.
                info.Error = ex.Message;
                LogUtil.LogError(ex.Message);
            }
            return info;
        }

        // Create a folder from the shell menu (IPC DataType 23): resolve the cloud path on a
        // background task, open the create window, then create the folder on a background task.
        public void ShowCreateFolderWindow(string localPath)
        {
            // The resolver's result is handed to the second delegate, which opens the window; the
            // create itself runs later in a separate AsyncRun started from the window's Closed
            // handler.
            AsyncUI.AsyncRun(
                () => ResolveCreateRenameContextInfo(localPath, false),
                (ctx) =>
                {
                    if (!string.IsNullOrEmpty(ctx.Error))
                    {
                        CustomMsgBox.ShowTopMostWithoutOwner(ctx.Error);
                        return;
                    }

                    string originalCloudPath = ctx.OriginalCloudPath;
                    string localParent = localPath;
                    // Directory.Exists is false both for a file and for a path missing on disk,
                    // and both cases take the parent-folder branch.
                    if (!Directory.Exists(localPath))
                    {
                        // A file was selected: create the folder beside it, in its parent folder.
                        originalCloudPath = WebDAVProxyCore.Util.Utility.GetParentPathNormalized(originalCloudPath);
                        try
                        {
                            DirectoryInfo parentInfo = Directory.GetParent(localPath);
                            // Directory.GetParent returns null for a root such as "C:\", so in
                            // that case the selected path itself stays the target folder.
                            localParent = parentInfo != null ? parentInfo.FullName : localPath;
                        }
                        catch (Exception) { localParent = localPath; }
                    }
                    // The folder that receives the new folder is captured here for the explorer
                    // refresh after creation.
                    string refreshLocalPath = localParent;

                    // The window gets the cloud path of the folder that will receive the new
                    // folder, which is the parent when a file was selected.
                    CreateFolderWindow createFolderWindow = new CreateFolderWindow(originalCloudPath);
                    // All the work happens when the window closes; bCreate tells a confirmed close
                    // from a cancel, and a cancel returns without any file-system change.
                    createFolderWindow.Closed += (s, args) =>
                    {
                        if (!createFolderWindow.bCreate)
                        {
                            return;
                        }

                        string newName = createFolderWindow.NewName;
                        // The null-conditional call skips the loading indicator when no main
                        // window exists; the completion callback hides it again in both outcomes.
                        MainWindow._mainW?.ShowLoadingWithoutOwner($"Creating the folder \"{newName}\" ...");
                        AsyncUI.AsyncRun(
                            () =>
                            {
                                // The result starts as success, and only an exception from the
                                // create call turns it into a failure carrying the exception's
                                // message.
                                FuncResult<bool> result = new FuncResult<bool>();
                                result.Result = true;
                                try
                                {
                                    // The new folder path is localParent and newName joined by
                                    // the system's separator. For example, "C:\M\Docs" and "New"
                                    // give "C:\M\Docs\New". An exception's message becomes the
                                    // text shown to the user.
                                    LongDirectory.CreateDirectory(Path.Combine(localParent, newName));
                                }
                                catch (Exception ex)
                                {
                                    result.Result = false;
                                    result.Description = ex.Message;
                                }
                                return result;
                            },
                            (FuncResult<bool> ret) =>
                            {
                                // The loading indicator is hidden before any message box, so it
                                // does not stay up behind the result.
                                MainWindow._mainW?.HideLoadinggWithoutOwner();
                                if (ret != null && ret.Result)
                                {
                                    CustomMsgBox.ShowTopMostWithoutOwner($"The folder \"{newName}\" has been created successfully.");
                                    // Refresh the parent folder in the open explorer windows.
                                    LogUtil.LogInfo("UI refresh explorer:" + refreshLocalPath + " by create folder menu");
                                    // The targeted refresh of the parent folder can fail without
                                    // stopping anything; the failure is logged, and the refresh of
                                    // all open explorers still runs.
                                    if (!FileExplorerMgr.RefreshItem(refreshLocalPath))
                                    {
                                        LogUtil.LogError("Failed to refresh " + refreshLocalPath + " by create folder menu");
                                    }
                                    FileExplorerMgr.RefreshAllOpenedExplorer();
                                }
                                else
                                {
                                    // Shows the exception's message when there is one, otherwise a
                                    // generic text naming the folder.
                                    string errorMsg = (ret != null && !string.IsNullOrEmpty(ret.Description))
                                        ? ret.Description
                                        : $"Failed to create the folder \"{newName}\".";
                                    CustomMsgBox.ShowTopMostWithoutOwner(errorMsg);
                                }
                            });
                    };
                    createFolderWindow.ShowTopMost();
                });
        }

        // Rename an item from the shell menu (IPC DataType 24): resolve the cloud path on a
        // background task, open the rename window, then move the local item on a background task.
        public void ShowRenameWindow(string localPath)
        {
            AsyncUI.AsyncRun(
                () => ResolveCreateRenameContextInfo(localPath, true),
                (ctx) =>
                {
                    if (!string.IsNullOrEmpty(ctx.Error))
                    {
                        CustomMsgBox.ShowTopMostWithoutOwner(ctx.Error);
                        return;
                    }

                    string originalCloudPath = ctx.OriginalCloudPath;
                    // The window gets the parent and the last name taken from the original cloud
                    // path, so it shows the server's form of the current name.
                    string currentParent = WebDAVProxyCore.Util.Utility.GetParentPathNormalized(originalCloudPath);
                    string currentName = WebDAVProxyCore.Util.Utility.GetThisName(originalCloudPath);
                    // The local parent from the same helper is both where the renamed item is
                    // placed and the folder refreshed afterwards.
                    string localParent = WebDAVProxyCore.Util.Utility.GetParentPathNormalized(localPath);
                    string localCurrentName = WebDAVProxyCore.Util.Utility.GetThisName(localPath);

                    RenameWindow renameWindow = new RenameWindow(currentParent, currentName, ctx.bFolder);
                    // As with create, nothing is moved unless the window closes with bCreate set.
                    renameWindow.Closed += (s, args) =>
                    {
                        if (!renameWindow.bCreate)
                        {
                            return;
                        }

                        string newName = renameWindow.NewName;
                        string renameLocalParent = "";
                        try
                        {
                            DirectoryInfo _di = Directory.GetParent(localPath);
                            renameLocalParent = _di.FullName;
                        }
                        catch (Exception) { }

                        MainWindow._mainW?.ShowLoadingWithoutOwner($"Renaming to \"{newName}\" ...");
                        AsyncUI.AsyncRun(
                            () =>
                            {
                                string oldLocalPath = localPath;
                                // The new local path joins the local parent and the typed name
                                // with the system separator, so a rename keeps the item in the
                                // same folder.
                                string newLocalPath = Path.Combine(localParent, newName);
                                FuncResult<bool> result = new FuncResult<bool>();
                                result.Result = true;
                                try
                                {
                                    // bFolder came from Directory.Exists in the resolver, so the
                                    // directory mover is used only for items that were local
                                    // folders at that moment.
                                    if (ctx.bFolder)
                                    {
                                        LongDirectory.Move(oldLocalPath, newLocalPath);
                                    }
                                    else
                                    {
                                        // The rename is a local move through the long-path file
                                        // helper; there is no server rename call in this flow.
                                        LongFile.Move(oldLocalPath, newLocalPath);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    result.Result = false;
                                    result.Description = ex.Message;
                                }
                                return result;
                            },
                            (FuncResult<bool> ret) =>
                            {
                                MainWindow._mainW?.HideLoadinggWithoutOwner();
                                // On success the message uses the original cloud name as the old
                                // name and the typed text as the new one.
                                if (ret != null && ret.Result)
                                {
                                    CustomMsgBox.ShowTopMostWithoutOwner($"\"{currentName}\" has been renamed to \"{newName}\" successfully.");
                                    // Refresh the parent folder in the open explorer windows.
                                    LogUtil.LogInfo("UI refresh explorer:" + localParent + " by rename menu");
                                    // The parent folder is refreshed first and then all open
                                    // explorers; a failed targeted refresh is only logged.
                                    if (!FileExplorerMgr.RefreshItem(localParent))
                                    {
                                        LogUtil.LogError("Failed to refresh " + localParent + " by rename menu");
                                    }
                                    FileExplorerMgr.RefreshAllOpenedExplorer();
                                }
                                else
                                {
                                    string errorMsg = (ret != null && !string.IsNullOrEmpty(ret.Description))
                                        ? ret.Description
                                        : $"Failed to rename \"{currentName}\".";
                                    CustomMsgBox.ShowTopMostWithoutOwner(errorMsg);
                                }
                            });
                    };
                    renameWindow.ShowTopMost();
                });
        }

        /// <summary>
        /// Turns the callback-based APIRenameFolder request into a blocking call. The callback
        /// stores the result and signals the event, and the calling thread waits on that event
        /// before returning the stored result.
        /// </summary>
        private static FuncResult<bool> APIRenameFolderSync(string folderPath, string newName)
        {
            TALRORO.WindowsPhoneDataEntities.MOD.ObjItemBase objItemBase = new TALRORO.WindowsPhoneDataEntities.MOD.ObjItemBase();
            objItemBase.ObjPath = folderPath;
            objItemBase.ObjName = newName;

            FuncResult<bool> fRet = new FuncResult<bool>();
            // The event starts unsignaled, so WaitOne blocks until the callback calls Set.
            ManualResetEvent manualResetEvent = new ManualResetEvent(false);
            APIBase<bool> apiRenameFolder = new APIRenameFolder(objItemBase, newName);
            apiRenameFolder.ActionCallback = (frt) =>
            {
                fRet = frt;
                manualResetEvent.Set();
            };
            apiRenameFolder.SendRequestToServer();
            manualResetEvent.WaitOne();
            return fRet;
        }

        /// <summary>
        /// Same blocking pattern as the folder rename, using APINewEditFile; the item's ModifyTime
        /// is set to the current local time before the request is sent.
        /// </summary>
        private static FuncResult<bool> APIEditFileSync(string filePath, string newName)
        {
            TALRORO.WindowsPhoneDataEntities.MOD.ObjItemBase objItemBase = new TALRORO.WindowsPhoneDataEntities.MOD.ObjItemBase();
            objItemBase.ObjPath = filePath;
            objItemBase.ObjName = newName;
            objItemBase.ModifyTime = DateTime.Now;

            FuncResult<bool> fRet = new FuncResult<bool>();
            ManualResetEvent manualResetEvent = new ManualResetEvent(false);
            APIBase<bool> editFile = new APINewEditFile(objItemBase, newName, "true");
            editFile.ActionCallback = (frt) =>
            {
                fRet = frt;
                manualResetEvent.Set();
            };
            editFile.SendRequestToServer();
            manualResetEvent.WaitOne();
            return fRet;
        }

        //lock local file
        public void LockFile()
        {
            // Only the first '|'-separated field, the local path, is used. Any exception while
            // mapping paths or building the message is logged and ends the command before the user
            // is asked anything.
            if (string.IsNullOrEmpty(strCommandData))
            {
                return;
            }

            string filePath = "";
            string parentPath = "";

            string cloudFilePath = "";
            string strMsg = "";
            try
            {
                string[] strArray = StringUtil.StrToStrArray(strCommandData, "|");
                filePath = strArray[0];
                // The local path is mapped to its cloud path first, because the long-path restore
                // needs both paths.
                cloudFilePath = NeedReopenFileNotificationHelper.reopenNotification.ConvertLocalPathToServerPathResolved(filePath);
                // A non-empty result from RestoreShortLocalPathToLongPath replaces the payload
                // path; an empty result keeps the path as received.
                string fixedPath = NeedReopenFileNotificationHelper.reopenNotification.RestoreShortLocalPathToLongPath(filePath, cloudFilePath);
                if (!string.IsNullOrEmpty(fixedPath))
                {
                    filePath = fixedPath;
                }
                // Directory.GetParent returns null for a root path, so .FullName throws there and
                // the catch ends the command.
                parentPath = Directory.GetParent(filePath).FullName;
                //lock file

                string lockMsg = ResManager.GetResString("LockFile");

                // The resource string's {0} gets the file name from the cloud path;
                // Path.GetFileName takes the text after the last '\' or '/'.
                strMsg = string.Format(lockMsg, Path.GetFileName(cloudFilePath));
            }
            catch (Exception err)
            {
                LogUtil.LogError(err.Message);
                return;
            }
            // The confirmation prompt, the server call and the local database update all happen in
            // APILockUnlock.
            APILockUnlock("lock", parentPath, cloudFilePath, strMsg);
        }

        public void UnLockFile()
        {
            if (string.IsNullOrEmpty(strCommandData))
            {
                return;
            }

            string filePath = "";
            string parentPath = "";

            string cloudFilePath = "";
            string lockBy = "";
            string strMsg = "";
            try
            {
                string[] strArray = StringUtil.StrToStrArray(strCommandData, "|");
                filePath = strArray[0];
                cloudFilePath = NeedReopenFileNotificationHelper.reopenNotification.ConvertLocalPathToServerPathResolved(filePath);
                string fixedPath = NeedReopenFileNotificationHelper.reopenNotification.RestoreShortLocalPathToLongPath(filePath, cloudFilePath);
                if (!string.IsNullOrEmpty(fixedPath))
                {
                    filePath = fixedPath;
                }

                parentPath = Directory.GetParent(filePath).FullName;

                // Reading the second field throws when the payload has only one field, which ends
                // the command in the catch before any prompt.
                lockBy = strArray[1];

                string unlockMsg = ResManager.GetResString("UnLockFile");

                strMsg = string.Format(unlockMsg, Path.GetFileName(cloudFilePath));
            }
            catch (Exception err)
            {
                LogUtil.LogError(err.Message);
                return;
            }

            APILockUnlock("unlock", parentPath, cloudFilePath, strMsg);
        }

        public void UnLockFileByOther()
        {
            if (string.IsNullOrEmpty(strCommandData))
            {
                return;
            }

            string filePath = "";
            string parentPath = "";

            string cloudFilePath = "";
            string lockBy = "";
            string strMsg = "";
            try
            {
                string[] strArray = StringUtil.StrToStrArray(strCommandData, "|");
                filePath = strArray[0];
                cloudFilePath = NeedReopenFileNotificationHelper.reopenNotification.ConvertLocalPathToServerPathResolved(filePath);
                string fixedPath = NeedReopenFileNotificationHelper.reopenNotification.RestoreShortLocalPathToLongPath(filePath, cloudFilePath);
                if (!string.IsNullOrEmpty(fixedPath))
                {
                    filePath = fixedPath;
                }
                parentPath = Directory.GetParent(filePath).FullName;
                lockBy = strArray[1];

                string reUnlockMsg = ResManager.GetResString("UnlockOtherUser");

                // The resource string gets the file name as {0} and the lock holder's name as {1},
                // {2} and {3}, so it may use any of those slots.
                strMsg = string.Format(reUnlockMsg, Path.GetFileName(cloudFilePath), lockBy, lockBy, lockBy);
            }
            catch (Exception err)
            {
                LogUtil.LogError(err.Message);
                return;
            }

            APILockUnlock("unlock", parentPath, cloudFilePath, strMsg);
        }

        /// <summary>
        /// Shared by lock and both kinds of unlock. It asks a yes/no question with strMsg and does
        /// nothing on "no". On "yes" it runs the lock API call inside AsyncRun and then updates the
        /// local lock table and the explorer from the result. lockAction is compared without regard
        /// to case, so "lock" and "unlock" pick the database step.
        /// </summary>
        public void APILockUnlock(string lockAction, string localParentPath, string cloudFilePath, string strMsg)
        {
            CustomMsgBox.ShowHyperlinkMessageWithYesOrNo(strMsg, null, false, "", "", 0, (ret) =>
            {
                if (!ret)
                {
                    return;
                }

                AsyncUI.AsyncRun<FuncResult<LockItemInfo>>(
                () =>
                {
                    // The lock API call is synchronous and runs inside AsyncRun's work delegate;
                    // the fixed arguments are passed unchanged for both actions.
                    FuncResult<LockItemInfo> lockRet = Singleton<APIUtil>.Instance.APIEditLockUnlockFile(lockAction, cloudFilePath, "W", "E", 30, "", "", 0);
                    return lockRet;
                }, (lockRet) =>
                {
                    if (!lockRet.Result)
                    {
                        // Only failure status 29 removes this path's lock record for the current
                        // customer; other failures leave the local table as it was.
                        if (lockRet.status == 29)
                        {
                            //Lock Error, then delete from database
                            LockCloudFileDBHelper.Instance.DeletePath(cloudFilePath, Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
                        }
                        // The server's description is shown only when it is non-empty, so a
                        // failure without one ends silently.
                        if (!string.IsNullOrEmpty(lockRet.Description))
                        {
                            CustomMsgBox.Show(lockRet.Description, MainWindow._mainW, "");
                        }
                    }
                    else
                    {
                        //update local database first
                        if (lockAction.Equals("lock", StringComparison.OrdinalIgnoreCase))
                        {
                            // A successful lock is recorded locally from the server's reply:
                            // owner, holder, lock time and expiry, with the cloud path as the key.
                            LockFileInfo lockInfo = new LockFileInfo();
                            lockInfo.CusID = Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID;
                            lockInfo.LockOwner = lockRet.ObjValue.ObjOwner;
                            lockInfo.LockBy = lockRet.ObjValue.ObjLockedBy;
                            lockInfo.ServerPath = cloudFilePath;
                            lockInfo.LockTime = lockRet.ObjValue.ObjLockTime;
                            lockInfo.ExpirationTime = lockRet.ObjValue.ObjExpirationTime;
                            //dircetory path
                            string directoryPath = WebDAVProxyCore.Util.Utility.GetParentPathNormalized(cloudFilePath).Replace("/", "\\").ToLower();
                            //generate hash
                            int pid = directoryPath.GetHashCode();
                            lockInfo.ParentID = pid;

                            LockCloudFileDBHelper.Instance.Insert(lockInfo);
                        }
                        else if (lockAction.Equals("unlock", StringComparison.OrdinalIgnoreCase))
                        {
                            LogUtil.LogInfo("Manually unlock " + cloudFilePath);
                            // A successful unlock removes the local record for this path and
                            // customer.
                            LockCloudFileDBHelper.Instance.DeletePath(cloudFilePath, Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
                        }

                        //send refresh explorer window
                        TALRORO.Common.Util.LogUtil.LogInfo("UI refresh explorer:" + localParentPath + " by lock menu");
                        // After either successful action, the local parent folder is refreshed; a
                        // failed refresh is only logged.
                        if (!FileExplorerMgr.RefreshItem(localParentPath))
                        {
                            TALRORO.Common.Util.LogUtil.LogError("Failed to refresh " + localParentPath + " by lock menu");
                        }

                        //send unlock to proxy
                        if (string.Compare(lockAction, "unlock", true) == 0)
                        {
                            TALRORO.Common.Util.LogUtil.LogInfo("send unlock message to proxy:" + cloudFilePath);
                            ProxyServer.ExecRemoteMethod("LOCKACTION", cloudFilePath);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Opens the web page for setting share permissions on the selected item's cloud path.
        /// Path-mapping errors are logged and end the command without opening anything.
        /// </summary>
        public void SharePath()
        {
            if (string.IsNullOrEmpty(strCommandData))
            {
                return;
            }

            string filePath = "";
            string parentPath = "";

            string cloudFilePath = "";
            try
            {
                string[] strArray = StringUtil.StrToStrArray(strCommandData, "|");
                filePath = strArray[0];
                cloudFilePath = NeedReopenFileNotificationHelper.reopenNotification.ConvertLocalPathToServerPathResolved(filePath);
                string fixedPath = NeedReopenFileNotificationHelper.reopenNotification.RestoreShortLocalPathToLongPath(filePath, cloudFilePath);
                if (!string.IsNullOrEmpty(fixedPath))
                {
                    filePath = fixedPath;
                }
                parentPath = Directory.GetParent(filePath).FullName;
            }
            catch (Exception err)
            {
                LogUtil.LogError(err.Message);
                return;
            }
            // EscapeDataString percent-encodes the whole cloud path, for example "\Docs\a b.txt"
            // becomes "%5CDocs%5Ca%20b.txt", so it survives as one query value.
            string str = string.Format("/sharing/setpermission.aspx?action=load&path={0}", Uri.EscapeDataString(cloudFilePath));
            APIRunBrowser(str);
        }

        /// <summary>
        /// Same flow as SharePath; the only difference is the publish=true flag in the page
        /// request.
        /// </summary>
        public void PublishPath()
        {
            if (string.IsNullOrEmpty(strCommandData))
            {
                return;
            }

            string filePath = "";
            string parentPath = "";
            string cloudFilePath = "";
            try
            {
                string[] strArray = StringUtil.StrToStrArray(strCommandData, "|");
                filePath = strArray[0];
                cloudFilePath = NeedReopenFileNotificationHelper.reopenNotification.ConvertLocalPathToServerPathResolved(filePath);
                string fixedPath = NeedReopenFileNotificationHelper.reopenNotification.RestoreShortLocalPathToLongPath(filePath, cloudFilePath);
                if (!string.IsNullOrEmpty(fixedPath))
                {
                    filePath = fixedPath;
                }
                parentPath = Directory.GetParent(filePath).FullName;
            }
            catch (Exception err)
            {
                LogUtil.LogError(err.Message);
                return;
            }
            string str = string.Format("/sharing/setpermission.aspx?action=load&publish=true&path={0}", Uri.EscapeDataString(cloudFilePath));
            APIRunBrowser(str);
        }

        /// <summary>
        /// The payload must be non-empty even though the page is fixed; an empty payload returns
        /// without opening anything.
        /// </summary>
        public void ManageLockList()
        {
            if (string.IsNullOrEmpty(strCommandData))
            {
                return;
            }

            string str = "/file/locklist.aspx";

            APIRunBrowser(str);
        }

        public void ManageShares()
        {
            if (string.IsNullOrEmpty(strCommandData))
            {
                return;
            }

            string str = "/sharing/ShareList.aspx";

            APIRunBrowser(str);
        }

        public void ManagePublishes()
        {
            if (string.IsNullOrEmpty(strCommandData))
            {
                return;
            }

            string str = "/sharing/PublishList.aspx?action=load";

            APIRunBrowser(str);
        }

        public void ManageDropBoxes()
        {
            if (string.IsNullOrEmpty(strCommandData))
            {
                return;
            }

            string str = "/DropBox/DropboxList.aspx";

            APIRunBrowser(str);
        }

        public void ManageFileDropBoxs()
        {
            if (string.IsNullOrEmpty(strCommandData))
            {
                return;
            }

            string str = "/DropBox/DropboxList.aspx?action=load";

            APIRunBrowser(str);
        }

        /// <summary>
        /// The work delegate only returns true, so all the work happens in the completion delegate.
        /// It builds an auto-logon URL around the requested page and opens it with the default
        /// handler. Without a stored SessionID nothing opens and the user sees no message.
        /// </summary>
        public void APIRunBrowser(string url)
        {
            AsyncUI.AsyncRun<bool>(
                () =>
                {
                    return true;
                }, (res) =>
                {
                    LogUtil.LogInfo("Received copydata:SharePath 01");
                    string sessionID = WebDAVConfigHelper.Singleleton.GetValue("SessionID");
                    if (!string.IsNullOrEmpty(sessionID))
                    {
                        string apiHost = APIUtil.api_host;
                        // In the reseller build a non-empty APIHost from the configuration
                        // replaces the built-in host; an empty value keeps the built-in one.
                        if (Config.IsResellerVersion)
                        {
                            apiHost = WebDAVConfigHelper.Singleleton.GetValue("APIHost");
                            if (string.IsNullOrEmpty(apiHost))
                            {
                                apiHost = APIUtil.api_host;
                            }
                        }
                        string gotoURL = apiHost + url;
                        // The target page is escaped as a whole, while the session ID goes in as
                        // stored. With host H, page "/file/locklist.aspx" and session S the result
                        // is "H/api/secure/autologon.aspx?sesID=S&gotoURL=" followed by
                        // "H%2Ffile%2Flocklist.aspx".
                        string logonURL = string.Format(apiHost + "/api/secure/autologon.aspx?sesID={0}&gotoURL={1}", sessionID, Uri.EscapeDataString(gotoURL));
                        // UseShellExecute must be true for Process.Start to open a URL with the
                        // system's default handler on .NET Core.
                        Process.Start(new ProcessStartInfo(logonURL) { UseShellExecute = true });
                        LogUtil.LogInfo("Received copydata:SharePath 02");
                    }
                });
        }

        /// <summary>
        /// The payload is "flag|localPath|shortURL", split into at most three parts, so '|'
        /// characters inside the URL stay in the third field. With fewer than three fields the
        /// error is logged and processing goes on with an empty path. An empty third field creates
        /// a drop box on the server; a non-empty one is copied and shown as an existing link.
        /// </summary>
        public void GetFileDropBox(string data)
        {
            bool bFolder = true; //default share a folder
            
            string filePath = "", cloudSourcePath="", path;


            string shortenURL = "";
            try
            {
                String[] strArray = data.Split(new char[] { '|' }, 3);
                if (strArray.Length >= 3)
                {
                    if (strArray[0].CompareTo("0") == 0)
                    {
                        // 1 folder
                        // 0 file
                        bFolder = false;
                    }
                    filePath = strArray[1];
                    shortenURL = strArray[2];
                }
                else
                {
                    LogUtil.LogError("GetFileDropBox invalid data: " + data);
                }

                // The local path is mapped to its cloud path before the long-path restore, which
                // needs both values.
                cloudSourcePath = NeedReopenFileNotificationHelper.reopenNotification.ConvertLocalPathToServerPathResolved(filePath);
                var fixedPath = NeedReopenFileNotificationHelper.reopenNotification.RestoreShortLocalPathToLongPath(filePath, cloudSourcePath);
                if (!string.IsNullOrEmpty(fixedPath))
                {
                    filePath = fixedPath;
                }
                path = cloudSourcePath;

                if (string.IsNullOrEmpty(shortenURL))
                {
                    // The drop box is created inside the work delegate; the completion delegate
                    // then syncs the local drop-box list for the parent folder and shows the new
                    // link.
                    AsyncUI.AsyncRun<FuncResult<string>>(
                        () =>
                        {
                            APIUtil apiUtil = new APIUtil();
                            FuncResult<string> createRet = apiUtil.CreateFileDropBox(path);
                            return createRet;
                        },
                        (createRet) =>
                        {
                            if(createRet.Result)
                            {
                                APIUtil apiUtil = new APIUtil();
                                // The server's drop-box list is fetched for the parent folder of
                                // the new drop box, not for the drop box itself.
                                string _parentPath = WebDAVProxyCore.Util.Utility.GetParentPath(path);
                                FuncResult<List<DropBoxPathInfo>> result_ =apiUtil.GetDropBoxPathList(_parentPath, Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);                                  
                                if (result_.Result)
                                {
                                    var dropboxlist = result_.ObjValue;
                                    if (dropboxlist != null)
                                    {
                                        var originaldropboxlist = DropBoxContentMenuDBHelper.dropBoxInstance.GetDropboxList(_parentPath, Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
                                        // If there are no local entries, every server entry is
                                        // inserted. Otherwise DropboxListComparer is used to diff
                                        // both ways: server-only entries are inserted and
                                        // local-only entries deleted. For example, local {A, B}
                                        // and server {B, C} insert C and delete A.
                                        if (originaldropboxlist == null || 
                                            (originaldropboxlist!=null && originaldropboxlist.Count==0))
                                        {
                                            if (dropboxlist.Count > 0)
                                            {
                                                LogUtil.LogInfo($"GetDropBoxPathList:{_parentPath}, inert new items");
                                            }
                                            foreach (var x in dropboxlist)
                                            {
                                                DropBoxContentMenuDBHelper.dropBoxInstance.Insert(x);
                                            }
                                        }
                                        else
                                        {
                                            //dropboxlist includes originaldropboxlist
                                            List<DropBoxPathInfo> newdropboxlist = dropboxlist.Except(originaldropboxlist, new DropboxListComparer()).ToList();
                                            //when remove an item , originaldropboxlist includes dropboxlist
                                            List<DropBoxPathInfo> deletedropboxlist = originaldropboxlist.Except(dropboxlist, new DropboxListComparer()).ToList();
                                            if (newdropboxlist.Count > 0)
                                            {
                                                LogUtil.LogInfo($"GetDropBoxPathList:{_parentPath}, add new items");
                                            }
                                            foreach (var x in newdropboxlist)
                                            {
                                                DropBoxContentMenuDBHelper.dropBoxInstance.Insert(x);
                                            }
                                            if (deletedropboxlist.Count > 0)
                                            {
                                                LogUtil.LogInfo($"APIGetDropBoxPathList:{_parentPath}, delete some items");
                                            }
                                            foreach (var x in deletedropboxlist)
                                            {
                                                DropBoxContentMenuDBHelper.dropBoxInstance.DeletePath(x.DropBoxPath, x.CusID);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A failed list fetch is only logged; the new link is still
                                    // copied and shown.
                                    LogUtil.LogError($"GetDropBoxPathList:{result_.status}, {result_.Description}");
                                }


                                MainWindow._mainW.HideLoadinggWithoutOwner();
                                // The link is copied and shown only when the server returned one;
                                // a successful create without a link only hides the loading
                                // indicator.
                                if (createRet.ObjValue != null)
                                {
                                    TextCopy.ClipboardService.SetText(createRet.ObjValue);
                                    //copy the quick share link, shortenURL
                                    ShowExtensionMenusMessageBox(createRet.ObjValue, COPYDATASTRUCT_TYPE_OF_DATA.getFileDropBox, filePath);
                                }
                            }
                            else
                            {
                                MainWindow._mainW.HideLoadinggWithoutOwner();
                                CustomMsgBox.Show(createRet.Description, MainWindow._mainW, "");
                            }
                        });
                }
                else
                {
                    //copy the quick share link
                    TextCopy.ClipboardService.SetText(shortenURL);
                    ShowExtensionMenusMessageBox(shortenURL, COPYDATASTRUCT_TYPE_OF_DATA.editingFileDropBox, filePath);
                }
            }
            catch (Exception ex)
            {
                // Any exception hides the loading indicator and is logged, with no message to the
                // user.
                MainWindow._mainW.HideLoadinggWithoutOwner();
                LogUtil.LogError(ex);
            }
        }
        //bFolder = true, folder share
        //bFolder = false, file share
        public void GetALink(int dateType, string data)
        {
            // The payload is "flag|number|shareID|localPath", split into at most four parts so the
            // path may contain '|'. A first field of "0" means a file; anything else keeps the
            // folder default. With fewer than four fields the error is logged and the path stays
            // empty.
            bool bFolder = true; //default share a folder
            int iFolder = 1;
            
            string filePath = "", cloudSourcePath="";

            double dEmail = 4;
            try
            {
                String[] strArray = data.Split(new char[] { '|' }, 4);
                if(strArray.Length >=4)
                {
                    if (strArray[0].CompareTo("0") == 0)
                    {
                        // 1 folder
                        // 0 file
                        iFolder = 0;
                        bFolder = false;
                    }
                    double.TryParse(strArray[1], out dEmail);
                    long.TryParse(strArray[2], out var dShareID);
                    filePath = strArray[3];
                }
                else
                {
                    LogUtil.LogError("GetALink invalid data: " + data);
                }


                cloudSourcePath = NeedReopenFileNotificationHelper.reopenNotification.ConvertLocalPathToServerPathResolved(filePath);
                var fixedPath = NeedReopenFileNotificationHelper.reopenNotification.RestoreShortLocalPathToLongPath(filePath, cloudSourcePath);
                if (!string.IsNullOrEmpty(fixedPath))
                {
                    filePath = fixedPath;
                }
                

                string titleFilePath = filePath;
                try
                {
                    // Paths of 150 characters or more are shortened for the loading text to their
                    // first and last 70 characters around "...". A 200-character path becomes 143
                    // characters; shorter paths are shown whole.
                    if (filePath.Length >= 150)
                    {
                        titleFilePath = filePath.Substring(0, 70) + "..." + filePath.Substring(filePath.Length - 70, 70);
                    }
                }
                catch (Exception ex) { LogUtil.LogError(ex); }
                if (bFolder)
                {
                    string loadingMessage = $"Sharing the folder \"{titleFilePath}\"...";
                    MainWindow._mainW.ShowLoadingWithoutOwner(loadingMessage);
                }
                else
                {
                    MainWindow._mainW.ShowLoadingWithoutOwner($"Sharing the file \"{titleFilePath}\"...");
                }
                // The folder or file details are looked up inside the work delegate, trying the
                // local database first and then the server; null means neither had the item.
                AsyncUI.AsyncRun<ObjItemBase>(
                () =>
                {
                    ObjItemBase res;
                    if (bFolder)
                    {
                        res = GetFolderDetail(cloudSourcePath, true);
                    }
                    else
                    {
                        res = GetFileDetail(cloudSourcePath, true);
                    }
                    return res;
                }, (res) =>
                {
                    APIUtil apiUtil;
                    FuncResult<ShareListDetail> createShareLink;
                    // For a new quick link, missing details open GetALinkWindow instead of calling
                    // the server. Found details lead to CreateALink with the URL-encoded cloud
                    // path.
                    if (dateType == (int)COPYDATASTRUCT_TYPE_OF_DATA.createQuickShareLink)
                    {
                        if (res == null)
                        {
                            MainWindow._mainW.HideLoadinggWithoutOwner();
                            ShowGetALinkWindow(cloudSourcePath, bFolder); //create new
                            return;
                        }
                        apiUtil = new APIUtil();
                        createShareLink = null;
                        createShareLink = apiUtil.CreateALink(Utility.EncodingURLPath(cloudSourcePath));
                        if (createShareLink.Result && createShareLink.ObjValue != null)
                        {
                            // On success the local share table is refreshed from the server before
                            // the link is copied and shown, so the table includes the new link.
                            DBShareFileWriterHelper.InstanceShareFileWriter.RefreshShareList(Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);

                            MainWindow._mainW.HideLoadinggWithoutOwner();

                            TextCopy.ClipboardService.SetText(createShareLink.ObjValue.ShareURL);
                            ShowExtensionMenusMessageBox(createShareLink.ObjValue.ShareURL, COPYDATASTRUCT_TYPE_OF_DATA.createQuickShareLink, filePath);
                        }
                        else
                        {
                            MainWindow._mainW.HideLoadinggWithoutOwner();
                            CustomMsgBox.Show(createShareLink.Description, MainWindow._mainW, "");
                            // A failed create shows the server's description and logs the cloud
                            // path and status.
                            LogUtil.LogError($"GetALink - cloudPath:{cloudSourcePath}, status:{createShareLink.status}, description:{createShareLink.Description}");
                        }
                    }
                    else  //dateType == (int)COPYDATASTRUCT_TYPE_OF_DATA.editingQuickshareLink
                    {
                        MainWindow._mainW.HideLoadinggWithoutOwner();

                        // The edit branch rebuilds a two-character-prefix payload from the folder
                        // flag and the local path. For example, a file "C:\M\a.txt" gives
                        // "0|C:\M\a.txt", which ShowSelectShareWindow parses back.
                        string dataStr = $"{iFolder}|{filePath}";
                        ShowSelectShareWindow(dataStr);
                    }
                });
            }
            catch (Exception ex)
            {
                MainWindow._mainW.HideLoadinggWithoutOwner();
                LogUtil.LogError(ex);
            }
        }
        /// <summary>
        /// Shows the link box above other windows; the type code and local path go to the box
        /// unchanged.
        /// </summary>
        public void ShowExtensionMenusMessageBox(string url, COPYDATASTRUCT_TYPE_OF_DATA type, string path)
        {
            ExtensionMenusMessageBox window = new ExtensionMenusMessageBox(url, type, path);
            window.ShowTopMost();
        }
        public void ShowGetALinkWindow(string path, bool bFolder)
        {
            GetALinkWindow window = new GetALinkWindow(path, bFolder);
            window.ShowTopMost();
        }

        /// <summary>
        /// Reads one of two payload forms. The reshare form has four fields like GetALink's, and
        /// its shareID goes to the window. The plain form is a two-character flag prefix followed
        /// by the path, for example "1|C:\M\Docs" gives a folder at "C:\M\Docs". A payload shorter
        /// than two characters throws in Substring; that is logged, and the method continues with
        /// an empty path.
        /// </summary>
        public void ShowSelectShareWindow(string data, bool bReshare = false)
        {
            bool bFolder = true; //default share a folder
            string filePath = "", cloudSourcePath;

            double dEmail = 0;
            long dReshareShareID = 0;
            try
            {
                if(bReshare)
                {
                    String[] strArray = data.Split(new char[] { '|' }, 4);
                    if (strArray.Length >= 4)
                    {
                        if (strArray[0].CompareTo("0") == 0)
                        {
                            // 1 folder
                            // 0 file
                            bFolder = false;
                        }
                        double.TryParse(strArray[1], out dEmail);
                        long.TryParse(strArray[2], out dReshareShareID);
                        filePath = strArray[3];
                    }
                    else
                    {
                        LogUtil.LogError("ShowSelectShareWindow bReshare invalid data: " + data);
                    }
                }
                else
                {
                    string firstStr = data.Substring(0, 2);
                    filePath = data.Substring(2);

                    String[] strArray = firstStr.Split('|');
                    foreach (var s in strArray)
                    {
                        // Splitting "0|" gives "0" and an empty string, so only a "0" part marks a
                        // file; "1|" or any other prefix keeps the folder default.
                        if (!string.IsNullOrEmpty(s) && s.CompareTo("0") == 0)
                        {
                            // 1 folder
                            // 0 file
                            bFolder = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }

            // The cloud path is computed even when parsing failed, in which case an empty local
            // path is converted.
            cloudSourcePath = NeedReopenFileNotificationHelper.reopenNotification.ConvertLocalPathToServerPathResolved(filePath);


            SelectShareWindow selectShareWindow = new SelectShareWindow(cloudSourcePath, bReshare, dReshareShareID);
            // A close with bAdd set passes the unchanged original payload to ShowShareFileWindow,
            // which parses it the same way again.
            selectShareWindow.Closed += (s, args) =>
            {
                if (selectShareWindow.bAdd)
                {
                    ShowShareFileWindow(data, bReshare);
                }
            };
            selectShareWindow.ShowTopMost();
        }

        /// <summary>
        /// Parses the same two payload forms as ShowSelectShareWindow and opens the share window
        /// for the item's cloud path. On a confirmed close it creates the share inside AsyncRun,
        /// stores the returned record locally, and offers to copy the share URL.
        /// </summary>
        public void ShowShareFileWindow(string data, bool bReshare = false)
        {
            bool bFolder = true; //default share a folder

            string filePath = "";

            // This starts at 7 and only the reshare form replaces it with a parsed value; a parsed
            // 0 is turned into 5 below before it reaches the window.
            double dEmail = 7;
            try
            {
                if (bReshare)
                {
                    String[] strArray = data.Split(new char[] { '|' }, 4);
                    if (strArray.Length >= 4)
                    {
                        if (strArray[0].CompareTo("0") == 0)
                        {
                            // 1 folder
                            // 0 file
                            bFolder = false;
                        }
                        double.TryParse(strArray[1], out dEmail);
                        long.TryParse(strArray[2], out var dReshareShareID);
                        filePath = strArray[3];
                    }
                    else
                    {
                        LogUtil.LogError("ShowShareFileWindow bReshare invalid data: " + data);
                    }
                }
                else
                {
                    string firstStr = data.Substring(0, 2);
                    filePath = data.Substring(2);

                    String[] strArray = firstStr.Split('|');
                    foreach (var s in strArray)
                    {
                        if (!string.IsNullOrEmpty(s) && s.CompareTo("0") == 0)
                        {
                            // 1 folder
                            // 0 file
                            bFolder = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }

            // From here filePath holds the cloud path, which is what the window and
            // SharePathFunction receive.
            filePath = NeedReopenFileNotificationHelper.reopenNotification.ConvertLocalPathToServerPathResolved(filePath);
            if (dEmail == 0)
            {
                dEmail = 5;
            }

            ShareFolderWindow getALinkWindow = new ShareFolderWindow(filePath, bFolder, bReshare, dEmail);
            getALinkWindow.Closed += (s, args) =>
            {
                // The share is created only if the window closed with bCreate; its shareListDetail
                // carries the user's settings.
                if (getALinkWindow.bCreate)
                {
                    ShareListDetail shareListDetail = getALinkWindow.shareListDetail;

                    MainWindow._mainW?.ShowLoading($"Sharing the folder \"{shareListDetail.ShareName}\" ...");
                    AsyncUI.AsyncRun(
                        () =>
                        {
                            // SharePathFunction runs inside the work delegate with the reshare
                            // flag, and it URL-encodes several text fields of shareListDetail in
                            // place.
                            FuncResult<int> res = SharePathFunction(shareListDetail, filePath, bReshare);
                            return res;
                        }, (res) =>
                        {
                            // Status 0 means success, and ObjValue then holds the new share's ID,
                            // which is stored on the detail before the local record is built.
                            if (res.status == 0)
                            {
                                shareListDetail.ShareID = (long)res.ObjValue;

                                ShareFileInfo shareFileInfo = ConvertToShareFileInfo(shareListDetail, bReshare);
                                DBShareFileWriterHelper.InstanceShareFileWriter.Insert(shareFileInfo);

                                string msg = "The Share has been saved and can be accessed at the following URL:\n\r";
                                // The URL depends on whether the share has a password; see
                                // GetShareURL.
                                string shareURL = GetShareURL(shareListDetail.ShareID, shareListDetail.SharePassword);
                                msg += shareURL;

                                MainWindow._mainW?.HideLoading();

                                // ShowYesOrNo returns true for the first button, "Copy URL", which
                                // puts the URL on the clipboard and confirms it.
                                var result = CustomMsgBox.ShowYesOrNo(msg, MainWindow._mainW, "Copy URL", "Close");
                                if (result == true)
                                {
                                    TextCopy.ClipboardService.SetText(shareURL);
                                    CustomMsgBox.Show("The Share URL was copied successfully. You can paste it into your other applications.", MainWindow._mainW, "");
                                }
                            }
                            else
                            {
                                if (res.status != 0)
                                {
                                    MainWindow._mainW?.HideLoading();
                                    CustomMsgBox.Show(res.Description, MainWindow._mainW, "");
                                }
                                else
                                {
                                    MainWindow._mainW?.HideLoading();
                                }
                            }
                        });
                }
            };
            getALinkWindow.ShowTopMost();
        }

        /// <summary>
        /// Builds a share URL from the API host, the share ID and an optional password; an empty
        /// host gives an empty string. Without a password, host H and ID 123 give "H/folder/p123".
        /// With password P they give "H/sharing/ShareLogon.aspx?key=123/P", with the password
        /// inserted as is.
        /// </summary>
        public string GetShareURL(long shareID, string strPassword, bool bQuick = false)
        {
            string shareURL = string.Empty;


            string apihost = APIUtil.api_host;
            if (string.IsNullOrEmpty(apihost))
            {
                return shareURL;
            }

            if (string.IsNullOrEmpty(strPassword))
            {
                string strURLPattern = "";
                if (string.IsNullOrEmpty(strURLPattern))
                {
                    shareURL = $"{apihost}/folder/p{shareID}";
                }
                else
                {
                    try
                    {
                        shareURL = string.Format(strURLPattern, apihost, shareID);
                    }
                    catch (FormatException)
                    {
                        shareURL = $"{apihost}/folder/p{shareID}";
                    }
                }
            }
            else
            {
                shareURL = $"{apihost}/sharing/ShareLogon.aspx?key={shareID}/{strPassword}";
            }
            return shareURL;
        }
        /// <summary>
        /// Reads the two-character flag prefix and the path as the share window does, converts the
        /// path to its cloud form, and shows the publish-URL window; ShowTopMost follows Show so
        /// the window comes up in front.
        /// </summary>
        public void ShowPublishURLWindow(string data)
        {
            bool bFolder = true; //default share a folder
            string filePath = "";
            try
            {
                string firstStr = data.Substring(0, 2);
                filePath = data.Substring(2);

                String[] strArray = firstStr.Split('|');
                foreach (var s in strArray)
                {
                    if (!string.IsNullOrEmpty(s) && s.CompareTo("0") == 0)
                    {
                        // 1 folder
                        // 0 file
                        bFolder = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }


            string cloudFilePath = NeedReopenFileNotificationHelper.reopenNotification.ConvertLocalPathToServerPathResolved(filePath);


            ShowPublishURLWindow window = new ShowPublishURLWindow(cloudFilePath,  bFolder);
            window.Show();
            window.ShowTopMost();
        }
        /// <summary>
        /// Parses the flag prefix and path, then opens the publish window for the cloud path. On a
        /// confirmed close it calls SharePathFunction inside AsyncRun, stores the resulting record
        /// locally, and shows the publish message with the static URL.
        /// </summary>
        public void ShowPublishFileWindow(string data)
        {
            bool bFolder = true; //default share a folder

            string filePath = "";

            string oldPath = "";

            try
            {
                string firstStr = data.Substring(0, 2);
                oldPath = data.Substring(2);

                String[] strArray = firstStr.Split('|');
                foreach (var s in strArray)
                {
                    if (!string.IsNullOrEmpty(s) && s.CompareTo("0") == 0)
                    {
                        // 1 folder
                        // 0 file
                        bFolder = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }

            // oldPath is reused to hold the cloud path, which both the window and
            // SharePathFunction receive.
            oldPath = NeedReopenFileNotificationHelper.reopenNotification.ConvertLocalPathToServerPathResolved(oldPath);
            PublishFolderWindow publishFolderWindow = new PublishFolderWindow(oldPath, bFolder);
            publishFolderWindow.Closed += (s, args) =>
            {
                if (publishFolderWindow.bCreate)
                {
                    ShareListDetail shareListDetail = publishFolderWindow.shareListDetail;

                    string msg = $"Publish folder \"{shareListDetail.ShareName}\" ...";
                    if (!bFolder)
                    {
                        msg = $"Publish file \"{shareListDetail.ShareName}\" ...";
                    }
                    MainWindow._mainW?.ShowLoading(msg);
                    AsyncUI.AsyncRun(
                        () =>
                        {
                            FuncResult<int> res = SharePathFunction(shareListDetail, oldPath);
                            return res;
                        }, (res) =>
                        {
                            // The loading indicator is hidden before the outcome is checked, so
                            // both the success message and the error box appear without it.
                            MainWindow._mainW?.HideLoading();
                            if (res.status == 0)
                            {
                                shareListDetail.ShareID = (long)res.ObjValue;

                                ShareFileInfo fsi = ConvertToShareFileInfo(shareListDetail);
                                DBShareFileWriterHelper.InstanceShareFileWriter.Insert(fsi);
                                // SharePathFunction URL-encoded ShareName in place, so it is
                                // decoded here for the message; ConvertToShareFileInfo had already
                                // decoded its own copy.
                                shareListDetail.ShareName = WebDAVProxyCore.Util.Utility.DecodingURLPath(shareListDetail.ShareName);

                                // The publicFileWithOthers type makes GetPublishRegualrURL use
                                // this share name as the URL suffix instead of one found by
                                // searching the local share table.
                                ShowPublishMessage(shareListDetail, bFolder, COPYDATASTRUCT_TYPE_OF_DATA.publicFileWithOthers);
                            }
                            else
                            {
                                if (res.status != 0)
                                {
                                    CustomMsgBox.Show(res.Description, MainWindow._mainW, "");
                                }
                            }
                        });
                }
            };
            publishFolderWindow.Show();
            publishFolderWindow.ShowTopMost();
        }

        /// <summary>
        /// Builds the static URL in one of two ways: by IDs when bSafe is set, otherwise by names.
        /// It then explains the URL in a yes/no box whose first button copies it. Folders also get
        /// the pattern for URLs of their contents, which is the static URL followed by
        /// "/FOLDERNAME[/FILENAME]".
        /// </summary>
        public void ShowPublishMessage(ShareListDetail shareListDetail, bool bFolder, COPYDATASTRUCT_TYPE_OF_DATA type, bool bSafe=false)
        {
            string publishURL = "";

            if(bSafe)
            {
                publishURL = GetPublishSafeURL(shareListDetail.ObjPath, bFolder);
            }
            else
            {
                publishURL = GetPublishRegualrURL(Singleton<WebDAVSystem>.Instance.CurrentCustomer.Username, shareListDetail.ObjPath, bFolder, type, shareListDetail.ShareName);
            }

            string subPublishURLFormat = publishURL + "/FOLDERNAME[/FILENAME]";

            string folderOrFile = "folder";
            if (!bFolder)
            {
                folderOrFile = "file";
            }
            string msg = $"The {folderOrFile} \"{shareListDetail.ShareName}\" has been published successfully!\n\r";
            msg += "The static URL is: \r";
            msg += publishURL;

            if (bFolder)
            {
                msg += "\n\rThe static URLs for files and folders in this folder:\r";
                msg += subPublishURLFormat;
                msg += "\n\rTo copy the static URLs, right-click published files (or folders) and select \"Copy Publish URLs\". Anyone with the URLs can access the published content without logging in.";
            }
            else
            {
                msg += "\n\rAnyone with the static URL can access the file without logging in.";
            }
            string ok = "File Published Successfully";
            if (bFolder)
            {
                ok = "Folder Published Successfully";
            }

            // The first button, "Copy the Static URL", returns true; the 150 is passed to the
            // message box unchanged.
            var result = CustomMsgBox.ShowYesOrNo(msg, MainWindow._mainW, "Copy the Static URL", "Close", 150);
            if (result == true)
            {
                TextCopy.ClipboardService.SetText(publishURL);
                CustomMsgBox.Show("The Publish URL was copied successfully. You can paste it into your other applications.", MainWindow._mainW, "");
            }
        }

        /// <summary>
        /// Searches the local share list for ALL_MEMBERS shares that FindPathNoCaseModern matches
        /// against the path. An exact match uses the share name, and a deeper path adds the
        /// sub-path to it; later matches overwrite earlier ones. For user "u" and share name "Pub"
        /// on exactly the shared path, the result is "H/file/df.aspx/publish/u/Pub". With no match
        /// and another type it ends at ".../publish/u".
        /// </summary>
        public string GetPublishRegualrURL(string userName, string path, bool bFolder, COPYDATASTRUCT_TYPE_OF_DATA type, string shareName)
        {
            string publishURL = "";

            List<ShareFileInfo> list = DBShareFileWriterHelper.InstanceShareFileWriter.GetShareList(Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
            foreach (ShareFileInfo fInfo in list)
            {
                if (string.Compare(fInfo.Users, "ALL_MEMBERS", true) == 0 &&
                    DBShareFileWriterHelper.InstanceShareFileWriter.FindPathNoCaseModern(path, fInfo.ObjPath) == true)
                {
                    if (string.Compare(path, fInfo.ObjPath, true) == 0)
                    {
                        publishURL = fInfo.ShareName;
                    }
                    else
                    {
                        publishURL = Utility.CombinePath(fInfo.ShareName, Utility.SubPath(path, fInfo.ObjPath));
                    }
                    // Backslashes from the share table or from CombinePath become '/' so the
                    // suffix fits into the URL path.
                    publishURL = publishURL.Replace("\\", "/");
                }
            }
            // For publicFileWithOthers the passed share name replaces whatever the search found.
            if (type == COPYDATASTRUCT_TYPE_OF_DATA.publicFileWithOthers)
            { 
                publishURL = shareName;
            }
            if (!string.IsNullOrEmpty(publishURL))
            {
                // A leading '/' is added only to a non-empty suffix, so an empty one leaves the
                // user name last in the URL.
                if (!publishURL.StartsWith("/"))
                {
                    publishURL = "/" + publishURL;
                }
            }
            string publishurl = $"{APIUtil.api_host}/file/df.aspx/publish/{userName}{publishURL}";

            return publishurl;
        }

        /// <summary>
        /// Builds an ID-based URL from the ALL_MEMBERS share that covers the path. The loop keeps
        /// the last matching share's ID but stops at an exact match, and the ID stays 0 when
        /// nothing matches. If the needed details cannot be found, the result is an empty string.
        /// </summary>
        public string GetPublishSafeURL(string path, bool bFolder)
        {
            string publishURL = "";

            string apihost = APIUtil.api_host;
            long shareID = 0, objID = 0;

            List<ShareFileInfo> list = DBShareFileWriterHelper.InstanceShareFileWriter.GetShareList(Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
            bool bFindRootPath = false;

            foreach (ShareFileInfo fInfo in list)
            {
                if (string.Compare(fInfo.Users, "ALL_MEMBERS", true) == 0 &&
                    DBShareFileWriterHelper.InstanceShareFileWriter.FindPathNoCaseModern(path, fInfo.ObjPath) == true)
                {
                    shareID = fInfo.ShareID;
                    if (string.Compare(path, fInfo.ObjPath, true) == 0)
                    {
                        bFindRootPath = true;
                        break;
                    }
                }
            }

            if (bFolder)
            {
                if (bFindRootPath)
                {
                    // A folder that is itself the shared root gets "H/folder/p12.aspx" for share
                    // 12.
                    string ss = $"{apihost}/folder/p{shareID}.aspx";
                    publishURL = ss;
                }
                else
                {
                    ObjItemBase objItemBase = GetFolderDetail(path);
                    if (objItemBase != null)
                    {
                        objID = objItemBase.ObjID;
                        // A folder below the share root also needs its own object ID, so share 12
                        // and object 345 give "H/folder/p12/0345.aspx".
                        string ss = $"{apihost}/folder/p{shareID}/0{objID}.aspx";
                        publishURL = ss;
                    }
                }
            }
            else
            {
                ObjItemBase objItemBase = GetFileDetail(path);
                if (objItemBase != null)
                {
                    objID = (long)objItemBase.ObjID;
                    string ExtName = $"{objID}{Path.GetExtension(objItemBase.ObjName)}";
                    // For a file named "a.pdf" with object ID 345 in share 12, the name becomes
                    // "345.pdf" and the URL "H/file/df.aspx/shareID12/fileID345/345.pdf".
                    string ss = $"{apihost}/file/df.aspx/shareID{shareID}/fileID{objID}/{ExtName}";
                    publishURL = ss;
                }
            }

            return publishURL;
        }

        /// <summary>
        /// Looks the cloud path up in the local database for the current customer and returns any
        /// hit. On a miss it asks the server, logs the status of a failed reply and returns null. A
        /// logged-on customer is needed, because CurrentCustomer is read first.
        /// </summary>
        public ObjItemBase GetFolderDetail(string path, bool bCheckFolderID = false)
        {
            DBUtil dButil = new DBUtil(Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
            FuncResult<ObjItemBase> result = dButil.GetObjItemByPathSync(path);
            if (result != null && result.Result && result.ObjValue != null)
            {
                if (bCheckFolderID)
                {
                    long folderID = result.ObjValue.ObjID;
                    return result.ObjValue;
                }
                else
                {
                    return result.ObjValue;
                }
            }
            
            //reload from the server
            APIUtil apiUtil = new APIUtil();
            // The server is asked only when the local database has no usable entry.
            FuncResult<ObjItemBase> result1 = apiUtil.GetFolderDetail(path);
            if (result1 != null && result1.Result)
            {
                return result1.ObjValue;
            }
            else
            {
                if (result1 != null)
                {
                    LogUtil.LogError($"GetFolderDetail - {path}, status:{result1.status}");
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup order as GetFolderDetail. When bCheckFileID is set, a cached item whose
        /// ObjID is 0 or less is passed over and the server is asked instead.
        /// </summary>
        public ObjItemBase GetFileDetail(string path, bool bCheckFileID = false)
        {
            DBUtil dButil = new DBUtil(Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
            FuncResult<ObjItemBase> res = dButil.GetObjItemByPathSync(path);

            if ( res != null &&  res.Result && res.ObjValue!=null)
            {
                if (bCheckFileID)
                {
                    if (res.ObjValue.ObjID > 0)
                        return res.ObjValue;
                }
                else
                {
                    return res.ObjValue;
                }
            }
            
            //reload from the server
            APIUtil apiUtil = new APIUtil();
            // A failed server reply logs the path and status and gives null, which callers treat
            // as "the item does not exist".
            FuncResult<ObjItemBase> result1 = apiUtil.GetFileDetail(path);
            if (result1 != null && result1.Result)
            {
                return result1.ObjValue;
            }
            else
            {
                if (result1 != null)
                {
                    LogUtil.LogError($"GetFileDetail - {path}, status:{result1.status}");
                }
            }
            return null;

        }

        /// <summary>
        /// Copies a share's settings into a local share record for the share table. Name,
        /// description and filters are URL-decoded because SharePathFunction encoded them. Creator
        /// and current user are the logged-on customer, and the status is "Y".
        /// </summary>
        public ShareFileInfo ConvertToShareFileInfo(ShareListDetail detail, bool bReshare=false)
        {
            ShareFileInfo shareFileInfo = new ShareFileInfo();

            shareFileInfo.ShareID = detail.ShareID;
            shareFileInfo.ShareName = Utility.DecodingURLPath(detail.ShareName);
            shareFileInfo.ShareDescr = Utility.DecodingURLPath(detail.ShareDescr);
            shareFileInfo.SharePassword = detail.SharePassword;
            shareFileInfo.Users = detail.toUsers;
            shareFileInfo.PermissionID = detail.permissionID;
            shareFileInfo.ShareChgNotification = detail.ShareChgNotification;
            shareFileInfo.Filters = Utility.DecodingURLPath(detail.Filters);
            shareFileInfo.ExpirationDate = detail.ExpirationDate;
            // A DisableComment of "0" is stored as "False" and any other value, such as "1", as
            // "True".
            if (detail.DisableComment.CompareTo("0") == 0)
            {
                shareFileInfo.DisableComment = bool.FalseString;
            }
            else
            {
                shareFileInfo.DisableComment = bool.TrueString;
            }
            shareFileInfo.ReShare = detail.ReShare;
            shareFileInfo.Searchable = detail.searchAble;
            shareFileInfo.CurrentUserID = Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID;
            shareFileInfo.ObjID = detail.ObjID;
            shareFileInfo.CatID = (long)detail.catID;
            shareFileInfo.PricePerFile = detail.priceperfile.ToString();
            shareFileInfo.SubCatID = (long)detail.subCatID;
            shareFileInfo.ShareStatus = "Y";
            shareFileInfo.CreatorID = Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID;
            // For a reshare the record has an empty path and the owner's customer ID, which
            // SharePathFunction took from the share folder's creator. Otherwise it gets the
            // current customer and the decoded path.
            if (!bReshare)
            {
                shareFileInfo.CustomerID = Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID;
                shareFileInfo.ObjPath = Utility.DecodingURLPath(detail.ObjPath);
            }
            else
            {
                shareFileInfo.ObjPath = "";
                shareFileInfo.CustomerID = detail.CustomerID;
            }
            // Creation and modification times use the current local time in the "M/d/yyyy h:mm:ss
            // tt" pattern under the current culture.
            shareFileInfo.CreateTime = DateTime.Now.ToString("M/d/yyyy h:mm:ss tt");
            shareFileInfo.ModifyTime = DateTime.Now.ToString("M/d/yyyy h:mm:ss tt");
            shareFileInfo.ExpirationDate = detail.ExpirationDate;

            return shareFileInfo;
        }

            /// <summary>
            /// this method is for sharePath API mod.
            /// </summary>
            /// <param name="shareListDetail"></param>
            /// <param name="oldPath"></param>
            /// <param name="bReshare"></param>
            /// <returns></returns>
            public FuncResult<int> SharePathFunction(ShareListDetail shareListDetail, string oldPath, bool bReshare = false)
        {
            // When Utility.isFile says the source name is a file, the share folder is first made
            // to exist on the server and the file is copied into it if needed. The share folder's
            // details then supply the object and parent-share IDs, and for a reshare the owner.
            // Text fields are URL-encoded in place before EditShare. Any failure, including an
            // exception, returns status 1 with a description.
            FuncResult<int> fuRet = new FuncResult<int>();
            try
            {
                var name = Utility.GetThisName(oldPath);
                if (WebDAVProxyCore.Util.Utility.isFile(name) == true)
                {
                    // The share folder is created level by level on the server before the file is
                    // looked up or copied into it.
                    if (CreateServerDir(shareListDetail.ObjPath) == false)
                    {
                        fuRet.status = 1;
                        fuRet.Result = false;
                        fuRet.Description = $"{oldPath} doesn't exist on WellaNo.com!";
                        return fuRet;
                    }

                    ObjItemBase file = GetFileDetail(oldPath);
                    if (file == null)
                    {
                        fuRet.status = 1;
                        fuRet.Result = false;
                        fuRet.Description = $"{oldPath} doesn't exist on WellaNo.com!";
                        return fuRet;
                    }

                    //Check whether the file needs to be copied to the sharing folder
                    bool bCopyFile = false;
                    // The copy target is the share folder plus '\' plus the file name, for example
                    // "\Share" and "a.txt" give "\Share\a.txt".
                    string newPath = shareListDetail.ObjPath + "\\" + name;
                    ObjItemBase oldFile = GetFileDetail(newPath);
                    if (oldFile == null)
                    {//not exist in the sharing path
                        bCopyFile = true;
                    }
                    else if (oldFile != null)
                    {
                        // An existing copy is reused only when both ModifyTime and ObjSize match;
                        // a difference in either starts a new copy.
                        if (!(file.ModifyTime == oldFile.ModifyTime && file.ObjSize == oldFile.ObjSize))
                        {
                            bCopyFile = true;
                        }
                    }

                    if (bCopyFile)
                    {
                        FuncResult<bool> ret = new FuncResult<bool>();
                        // The copy is not a move and passes "No" as the overwrite argument; a
                        // failed copy ends the share with status 1.
                        ret = APICopySync(oldPath, "", shareListDetail.ObjPath, false, "No");
                        if (ret.Result == false)
                        {
                            //Operation failed
                            fuRet.status = 1;
                            fuRet.Result = false;
                            fuRet.Description = $"Failed to copy \"{oldPath}\" to \"{shareListDetail.ObjPath}\"";
                            return fuRet;
                        }
                    }
                }

                // This detail lookup runs for folders and files alike, since a file is shared
                // through the folder it was copied into.
                ObjItemBase shareFolder = GetFolderDetail(shareListDetail.ObjPath);
                if (shareFolder == null)
                {
                    fuRet.status = 1;
                    fuRet.Result = false;
                    fuRet.Description = $"{shareListDetail.ObjPath} doesn't exist on WellaNo.com!";
                    return fuRet;
                }
                shareListDetail.ObjID = shareFolder.ObjID;
                shareListDetail.ParentShareID = shareFolder.ShareID;

                if (bReshare) 
                {
                    shareListDetail.CustomerID = shareFolder.CreatorID;
                }

                APIUtil apiutil = new APIUtil();
                // Encoding changes the caller's shareListDetail in place, so after this call the
                // callers see encoded ObjPath, ShareName, ShareDescr and Filters.
                shareListDetail.ObjPath = Utility.EncodingURLPath(shareListDetail.ObjPath);
                //The share path to be updated
                shareListDetail.ShareName = Utility.EncodingURLPath(shareListDetail.ShareName);
                shareListDetail.ShareDescr = Utility.EncodingURLPath(shareListDetail.ShareDescr);
                shareListDetail.Filters = Utility.EncodingURLPath(shareListDetail.Filters);

                // The EditShare result replaces fuRet; callers treat status 0 as success and read
                // the new share ID from ObjValue.
                fuRet = apiutil.EditShare(shareListDetail);
            }
            catch (Exception ex)
            {
                fuRet.status = 1;
                fuRet.Result = false;
                fuRet.Description = ex.Message;
                LogUtil.LogError(ex.Message);
            }
            return fuRet;
        }

        /// <summary>
        /// Turns the callback-based APICopy request into a blocking call: the callback stores the
        /// result and signals the event that the calling thread waits on. The overwrite argument
        /// defaults to "all".
        /// </summary>
        public FuncResult<bool> APICopySync(string filePath, string folderPath, string destFolderPath, bool isMove, string overwrite = "all")
        {
            FuncResult<bool> copyRet = new FuncResult<bool>();
            ManualResetEvent manualResetEvent = new ManualResetEvent(false);
            APIBase<bool> apiCopy = new APICopy(filePath, folderPath, destFolderPath, isMove, overwrite);
            apiCopy.ActionCallback = (ret) =>
            {
                copyRet = ret;
                manualResetEvent.Set();
            };
            apiCopy.SendRequestToServer();
            manualResetEvent.WaitOne();
            return copyRet;
        }

        /// <summary>
        /// Makes sure each level of a backslash-separated cloud path exists. For "\A\B" it checks
        /// "\A" and then "\A\B" in the local database, and creates a missing level under its parent
        /// on the server. An empty path, or one made only of backslashes, counts as done. The first
        /// failed create is logged and returns false.
        /// </summary>
        public bool CreateServerDir(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return true;
            }

            path = path.TrimStart('\\');
            string[] strArray = path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (strArray.Length == 0)
            {
                return true;
            }
            DBUtil dButil = new DBUtil(Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
            string cloudPath = "";
            foreach (string s in strArray)
            {
                cloudPath += "\\" + s;

                FuncResult<TALRORO.WindowsPhoneDataEntities.MOD.ObjItemBase> res = dButil.GetObjItemByPathSync(cloudPath);
                if (res == null || res.Result == false || res.ObjValue == null)
                {
                    string parentCloudPath = "";

                    int iIndex = cloudPath.LastIndexOf('\\');
                    // For a first-level path such as "\A" the last backslash is at index 0, so the
                    // parent stays empty and the folder is created at the root.
                    if (iIndex > 0)
                    {
                        parentCloudPath = cloudPath.Substring(0, iIndex);
                    }
                    FuncResult<bool> retRes = Singleton<APIUtil>.Instance.APICreateFolder(parentCloudPath, s, 0);
                    if (retRes == null || retRes.Result == false)
                    {
                        LogUtil.LogError("Failed to create folder: " + cloudPath);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The first call creates and shows the window; later calls show it again if it was hidden.
        /// Setting Topmost to true and then false brings it to the front without keeping it above
        /// other windows. A non-empty path is converted to its long local form and set as the
        /// search location.
        /// </summary>
        public void ShowSearchWindow(string localPath)
        {
            if (_searchWindow == null)
            {
                _searchWindow = new SearchWindow();

                _searchWindow.Show();
                _searchWindow.Topmost = true;
                _searchWindow.Topmost = false;
                _searchWindow.Activate();
            }
            else
            {
                if(_searchWindow.IsVisible==false)
                {
                    _searchWindow.Show();
                }
                _searchWindow.Topmost = true;
                _searchWindow.Topmost = false;
                _searchWindow.Activate();
            }

            if (!string.IsNullOrEmpty(localPath))
            {
                string cloudPath = NeedReopenFileNotificationHelper.reopenNotification.ConvertLocalPathToServerPathResolved(localPath);
                // Unlike the other handlers, the restored path is assigned directly, so the search
                // path is whatever RestoreShortLocalPathToLongPath returns.
                localPath = NeedReopenFileNotificationHelper.reopenNotification.RestoreShortLocalPathToLongPath(localPath, cloudPath);
                _searchWindow.SetSearchPath(localPath);
            }
        }
    }
}
