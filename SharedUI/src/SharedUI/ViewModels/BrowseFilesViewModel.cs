/*
 * Backs a two-pane file browser, one pane for the local machine and one for a remote peer, plus a
 * transfer task list and a transfer history. The local pane reads the disk through
 * DirectoryHelper, fills FilesInfoList and gives each row an icon through GetFileIcon, which
 * checks a shared icon cache first and fills it on a miss. The remote pane changes only in memory:
 * incoming notifications add, rename or remove rows, and a local rename of a remote row goes out
 * through the ReNameChangeRemoteName event. The flags HasItems, HasWaitingTask and HasStopTask
 * stay current because the model subscribes to the transfer collection and to each task's
 * PropertyChanged. Last-used paths and transfer history are stored as XML files, and all dialogs
 * share the single messageBox field, whose ReturnType callers read after awaiting showADialog.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using BusinessLogic.Utils;
using BusinessLogic.WebRTC.Transfer;
using BusinessLogic.WebRTC.Transfer.data;
using BusinessLogic.WebRTC.Transfer.filefolder;
using BusinessLogic.WebRTC.Transfer.util;
using TALRORO.Common.Share;
using TALRORO.Common.Util;
using PlatformAbstraction;
using ReactiveUI;
using SharedUI.Resource;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using TaskStatus = BusinessLogic.WebRTC.Transfer.data.TaskStatus;

namespace SharedUI.ViewModels
{
    public class BrowseFilesViewModel : ReactiveObject
    {
        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set => this.RaiseAndSetIfChanged(ref _isBusy, value);
        }
        /// <summary>
        /// IsBusy resets itself once it has stayed true for a full minute. False values are
        /// filtered out before Throttle, and each new true value restarts the minute, so a flag set
        /// true at time t and not set true again is cleared at t+60s. If it is already false by
        /// then, RaiseAndSetIfChanged makes the reset a no-op.
        /// </summary>
        public BrowseFilesViewModel ()
        {
            this.WhenAnyValue (x => x.IsBusy)
                .Where (busy => busy)
                .Throttle (TimeSpan.FromMinutes (1)) // auto unlock after timeout
                .Subscribe (_ =>
                {
                    IsBusy = false;
                });
        }
        #region File And Folder
        /// <summary>
        /// Platform icon source, also used to send local items to the recycle bin and to request
        /// sandbox directory access.
        /// </summary>
        public FilesIcon fileIcon = FilesIcon.GetInstance();
        /// <summary>
        /// Raised with an OK-button type and a message when creating a folder or renaming a row
        /// fails.
        /// </summary>
        public event Action<MessageBoxButtonType, string>? ShowRenameDialog;
        /// <summary>
        /// Raised with (oldName, newName) after a remote row has been renamed in the list. Both are
        /// bare names within the remote current directory, not full paths.
        /// </summary>
        public event Action<string, string>? ReNameChangeRemoteName;
        /// <summary>
        /// Name of the local row most recently inserted by CreateNewFolder or InsertOneItem.
        /// OverWriteExitFolder puts it back on the row when an overwrite is declined.
        /// </summary>
        private string LocalOldName = "";
        /// <summary>
        /// Name of the remote row most recently inserted by CreateRemoteNewFolder or InsertOneItem.
        /// </summary>
        private string RemoteOldName = "";
        /// <summary>
        /// Local directory rows. LoadFolder replaces the whole instance rather than refilling it,
        /// so bindings follow it through the property change.
        /// </summary>
        private ObservableCollection<DirectoryItem> _FilesInfoList = new ObservableCollection<DirectoryItem>();
        public ObservableCollection<DirectoryItem> FilesInfoList
        {
            get => _FilesInfoList;
            set => this.RaiseAndSetIfChanged(ref _FilesInfoList, value);
        }

        private ObservableCollection<DirectoryItem> _RemoteFilesInfoList = new ObservableCollection<DirectoryItem>();
        public ObservableCollection<DirectoryItem> RemoteFilesInfoList
        {
            get => _RemoteFilesInfoList;
            set => this.RaiseAndSetIfChanged(ref _RemoteFilesInfoList, value);
        }

        private ObservableCollection<string> _breadcrumbs = new ObservableCollection<string>();
        public ObservableCollection<string> Breadcrumbs
        {
            get => _breadcrumbs;
            set => this.RaiseAndSetIfChanged(ref _breadcrumbs, value);
        }

        /// <summary>
        /// Visited local paths, newest first and without duplicates, kept by UpdateHistoryList.
        /// </summary>
        private ObservableCollection<string> _HistoryList = new ObservableCollection<string>();
        public ObservableCollection<string> HistoryList
        {
            get => _HistoryList;
            set => this.RaiseAndSetIfChanged(ref _HistoryList, value);
        }

        /// <summary>
        /// Index into HistoryList; -1 means nothing is selected.
        /// </summary>
        private int _LocalSelectIndex = -1;
        public int LocalSelectIndex
        {
            get => _LocalSelectIndex;
            set => this.RaiseAndSetIfChanged(ref _LocalSelectIndex, value);
        }

        /// <summary>
        /// Selected row in FilesInfoList; -1 means no row.
        /// </summary>
        private int _LocalDataGridSelectIndex = -1;
        public int LocalDataGridSelectIndex
        {
            get => _LocalDataGridSelectIndex;
            set => this.RaiseAndSetIfChanged(ref _LocalDataGridSelectIndex, value);
        }

        private ObservableCollection<string> _Remotebreadcrumbs = new ObservableCollection<string>();
        public ObservableCollection<string> RemoteBreadcrumbs
        {
            get => _Remotebreadcrumbs;
            set => this.RaiseAndSetIfChanged(ref _Remotebreadcrumbs, value);
        }

        private ObservableCollection<string> _RemoteHistoryList = new ObservableCollection<string>();
        public ObservableCollection<string> RemoteHistoryList
        {
            get => _RemoteHistoryList;
            set => this.RaiseAndSetIfChanged(ref _RemoteHistoryList, value);
        }

        private int _RemoteSelectIndex = -1;
        public int RemoteSelectIndex
        {
            get => _RemoteSelectIndex;
            set => this.RaiseAndSetIfChanged(ref _RemoteSelectIndex, value);
        }

        private int _RemoteDataGridSelectIndex = -1;
        public int RemoteDataGridSelectIndex
        {
            get => _RemoteDataGridSelectIndex;
            set => this.RaiseAndSetIfChanged(ref _RemoteDataGridSelectIndex, value);
        }

        /// <summary>
        /// Whether this path starts with "/" decides which separator CheckNewLocalName uses when it
        /// builds a new path.
        /// </summary>
        private string _currentPath = string.Empty;
        public string CurrentPath
        {
            get => _currentPath;
            set => this.RaiseAndSetIfChanged(ref _currentPath, value);
        }
        private string _RemoteCurrentPath = string.Empty;
        public string RemoteCurrentPath
        {
            get => _RemoteCurrentPath;
            set => this.RaiseAndSetIfChanged(ref _RemoteCurrentPath, value);
        }

        private string _Message = "";
        public string Message
        {
            get => _Message;
            set => this.RaiseAndSetIfChanged(ref _Message, value);
        }

        /// <summary>
        /// Default message colour is opaque black.
        /// </summary>
        private SolidColorBrush _MsgColor = new SolidColorBrush(Color.FromRgb(0, 0, 0), 1);
        public SolidColorBrush MsgColor
        {
            get => _MsgColor;
            set => this.RaiseAndSetIfChanged(ref _MsgColor, value);
        }

        /// <summary>
        ///  Load Directory
        /// </summary>
        /// <param name="path"></param>
        public void LoadFolder(Window window, string path)
        {
            // Any exception is logged and swallowed, so the caller gets no signal and the panes
            // keep whatever state they had reached.
            try
            {
                // GetFileFolderList reports failure through CallBackCode rather than by throwing.
                // Only 0 counts as success, and the method returns before touching the list on any
                // other code.
                DirectoryItem directory = DirectoryHelper.GetFileFolderList(path);
                if (directory.CallBackCode != 0) //if has error
                {
                    // Code -6 starts the permission flow; any other error text is shown as-is.
                    // Neither dialog is awaited, so LoadFolder returns while the dialog is still
                    // open.
                    if (directory.CallBackCode == -6)
                    {
                        NeedPermission(window, directory.FullPath);
                    }
                    else
                    {
                        showADialog(window, "Tips", directory.CallBackStr, MessageBoxButtonType.enum_OK);
                    } 
                    return;
                }
                // A successful read ends any monitoring that NeedPermission started and closes an
                // open dialog, since the folder is now readable.
                MessageBack.Instance.StopMonitoring();
                CloseDialog();

                FilesInfoList.Clear();
                // The root listing neither enters the history nor keeps a history selection. Every
                // other path moves to the front of HistoryList.
                if (directory.FullPath == FolderType.Root)
                {
                    CurrentPath = directory.FullPath;
                    FilesInfoList = new ObservableCollection<DirectoryItem>(directory.Children);
                    LocalSelectIndex = -1;
                }
                else
                {
                    CurrentPath = directory.FullPath; 
                    FilesInfoList = new ObservableCollection<DirectoryItem>(directory.Children);
                    UpdateHistoryList(CurrentPath);
                }
                // Icons are attached after the new collection is built. GetFileIcon serves
                // repeated types from its cache, so only the first row of each type asks the
                // platform.
                foreach (var item in FilesInfoList)
                {
                    item.Icon = GetFileIcon(item.Type, item.FullPath);
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message);
            }              
        }
        /// <summary>
        /// Sandboxed builds offer to grant access to the path, and other builds offer to open the
        /// system settings. The answer is read from the shared messageBox field, which showADialog
        /// sets before awaiting.
        /// </summary>
        public async void NeedPermission(Window window, string path)
        {
            string OPMessage = string.Format(AppResource.OpenSystemSetting, path);
            MessageBoxButtonType op = MessageBoxButtonType.enum_OpenSystemSetting;

            if (XPCBridge.GetInstance().IsAppSandbox())
            {
                op = MessageBoxButtonType.enum_GrantPermission;
                OPMessage = string.Format(AppResource.GrantPermission, path);
            }

            await showADialog(window, "Tips", OPMessage,op);

            if (messageBox.ReturnType == MessageBoxRetunType.enum_RETURN_YES) {
                if (XPCBridge.GetInstance().IsAppSandbox())
                {
                    fileIcon.RequestDirectoryAccessAsync(path);
                }
                else
                {
                    CheckPermission.Instance.OpenFilesFoldersSetting();
                }
                //after authorization,open MessageBack.
                MessageBack.Instance.StartMonitoring(path, MessageBack.ActionBack.Authorization);
            }
        }

        /// <summary>
        /// update histList
        /// </summary>
        /// <param name="path"></param>
        public void UpdateHistoryList(string path)
        {          
            // Builds a fresh list with the path first, followed by the previous entries minus that
            // path. For example, history [B, A, C] with path A becomes [A, B, C].
            ObservableCollection<string> _HistoryList = new ObservableCollection<string>();
            _HistoryList.Add(path);  
            foreach (var item in HistoryList)
            {
                if (item != path )
                {
                    _HistoryList.Add(item);
                }
            }
            // The index is moved to -1 before the old list is cleared, so it never points into an
            // emptied list. Setting it to 0 afterwards selects the path that was just put at the
            // front.
            LocalSelectIndex = -1; 
            HistoryList.Clear();
            HistoryList = _HistoryList;  
            LocalSelectIndex = 0; 
        }
        public void UpdateRemoteHistoryList(string path)
        {
            // Same move-to-front rule as the local history, applied to RemoteHistoryList and
            // RemoteSelectIndex.
            ObservableCollection<string> _HistoryList = new ObservableCollection<string>();
            _HistoryList.Add(path);
            foreach (var item in RemoteHistoryList)
            {
                if (item != path)
                {
                    _HistoryList.Add(item);
                }
            }
            RemoteSelectIndex = -1; 
            RemoteHistoryList.Clear();
            RemoteHistoryList = _HistoryList;
            RemoteSelectIndex = 0;
        }

        /// <summary>
        /// Get the file icon
        /// </summary>
        /// <param name="type"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public Avalonia.Media.Imaging.Bitmap? GetFileIcon(string type, string path)
        {
            Avalonia.Media.Imaging.Bitmap? iconBitmap = null;           
            // Each branch follows the same pattern: look in the icon cache, and on a miss fetch a
            // platform icon and store it. The branches are folder (or empty type), user special
            // folder, disk, and everything else by file extension.
            try
            {
                // For folders, Windows uses the default folder icon and other systems use the
                // "public.folder" type identifier. The result is cached under the type, so one
                // icon serves every plain folder.
                if (string.IsNullOrEmpty(type) || type.Equals(FolderType.Folder))
                {
                    iconBitmap = FileIconListManager.Instance.GetFileIcon(type);
                    if (iconBitmap == null)
                    {
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            iconBitmap = fileIcon.GetFolderIcon();
                        }
                        else
                        {
                            iconBitmap = fileIcon.GetFolderIcon("public.folder");
                        }
                        FileIconListManager.Instance.SaveIconToList(type, iconBitmap);
                    }                   
                }
                else if (FolderType.IsUserSpecialFolder(type))
                {
                    iconBitmap = FileIconListManager.Instance.GetFileIcon(type);
                    if (iconBitmap == null)
                    {
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            // On Windows the real folder path is looked up from the special-folder
                            // type, and the icon is taken from that folder. The incoming path
                            // argument is overwritten.
                            path = FolderType.GetFolderPathBySpecialPath(type);
                            iconBitmap = fileIcon.GetFolderIcon(path);
                        }
                        else
                        {
                            iconBitmap = fileIcon.GetFolderIcon("public.folder");
                        }
                        FileIconListManager.Instance.SaveIconToList(type, iconBitmap);
                    }
                }
                else if (type == FolderType.Disk)
                {
                    iconBitmap = FileIconListManager.Instance.GetFileIcon(type);
                    if (iconBitmap == null)
                    {
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            // On Windows the drive icon comes from the row's path. The result is
                            // cached under the single Disk key, so drives looked up later get the
                            // first drive's icon.
                            iconBitmap = fileIcon.GetDriveIcon(path);
                        }
                        else
                        {
                            iconBitmap = fileIcon.GetDriveIcon("public.volume");
                        }
                        FileIconListManager.Instance.SaveIconToList(type, iconBitmap);

                    }
                }
                else
                {
                    // The extension decides the icon, for example "report.pdf" gives ".pdf". On
                    // Windows the lookup is given "dummy.pdf", a file name carrying that
                    // extension.
                    string type_2 = System.IO.Path.GetExtension(path);
                    iconBitmap = FileIconListManager.Instance.GetFileIcon(type_2);
                    if (iconBitmap == null)
                    {
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            iconBitmap = fileIcon.GetFileIcon("dummy" + type_2, true);
                        }
                        else
                        {
                            iconBitmap = fileIcon.GetFileIcon(type_2, true);
                        }
                        FileIconListManager.Instance.SaveIconToList(type, iconBitmap);
                    }
                }
            }catch(Exception ex)
            {
                // On failure the error is logged and whatever icon was obtained so far, possibly
                // null, is returned.
                LogUtil.LogError(ex);
            }

            return iconBitmap;  
        }

        //delete file/folder
        public void DeleteItem(DirectoryItem item)
        {
            // Sends the item to the recycle bin first, then drops its row from the local list.
            fileIcon.DeleteToRecycleBin(item.FullPath); 
            FilesInfoList.Remove(item);				
        }
        
        public void DeleteItems(List<DirectoryItem>? items)
        {
            // Only selected items whose FullPath matches a local row are deleted. The inner break
            // is required: DeleteItem removes from FilesInfoList, and continuing a foreach over a
            // changed ObservableCollection throws.
            foreach (var selectItem in items)
            {
                foreach (var item in FilesInfoList)
                {
                    if (selectItem.FullPath == item.FullPath)
                    {
                        DeleteItem(selectItem);
                        break;
                    }
                }
            }
        }

        public void OverWriteExitFolder(bool result, int selectIndex)
        {
            // -1 means no row is selected, so there is nothing to restore.
            if (selectIndex == -1)
                return;
            var item = FilesInfoList[selectIndex];
            // When the overwrite is declined, the row at selectIndex gets back LocalOldName, the
            // name recorded when that row was inserted.
            if (!result)
                FilesInfoList[selectIndex].Name = LocalOldName;
        }

        public void ReplaceFolder(string oldPath, string newFullPath)
        {
            Directory.Delete(oldPath, recursive: true); // oldPath
            Directory.Delete(newFullPath, recursive: true); //newFullPath
            Directory.CreateDirectory(newFullPath); // newFullPath
            // The row of the old folder is given the new path, and then the other row holding that
            // path is located.
            DirectoryItem? renamed = null;
            foreach (var item in FilesInfoList)
            {
                if (item.FullPath == oldPath)
                {
                    item.FullPath = newFullPath;
                    renamed = item;
                    break;
                }
            }
            // Counts the rows that come before the other row holding newFullPath. The renamed row
            // is excluded even though it now carries that same path. Another such row must exist,
            // otherwise index reaches Count and RemoveAt throws.
            int index = 0;
            foreach (var item in FilesInfoList)
            {

                if (item.FullPath == newFullPath && item != renamed)
                {
                    break;
                }
                index++;
            }
            // The located row is removed. The renamed row is then selected.
            FilesInfoList.RemoveAt(index);
            // IndexOf runs after the removal because removing an earlier row shifts the renamed
            // row down. For example, with the other row at 0 and the old row at 3, the renamed row
            // ends at 2.
            LocalDataGridSelectIndex = renamed == null ? -1 : FilesInfoList.IndexOf(renamed);
        }

        //local create new folder
        public bool CreateNewFolder()
        {
            // DirectoryHelper picks the new folder's name under the current path and reports the
            // outcome through CallBackCode, with 0 meaning success.
            DirectoryItem result = DirectoryHelper.CreateFolder(_currentPath);
            if (result.CallBackCode == 0)
            {
                // A new folder is put at the top of the list and selected, and its name is saved
                // in LocalOldName. Returns true only on success.
                result.Icon = GetFileIcon(FolderType.Folder, result.FullPath);
                LocalOldName = result.Name;
                FilesInfoList.Insert(0, result);
                LocalDataGridSelectIndex = 0;
            }
            else
            {
                ShowRenameDialog(MessageBoxButtonType.enum_OK, result.CallBackStr);
            }
            
            return result.CallBackCode == 0;
            
        }

        public void CreateRemoteNewFolder(DirectoryItem newItem)
        {
            // Adds the row to the in-memory remote list only, at the top and selected. The folder
            // icon is used whatever newItem.Type says.
            RemoteOldName = newItem.Name;

            newItem.Icon = GetFileIcon(FolderType.Folder, newItem.FullPath);

            RemoteFilesInfoList.Insert(0, newItem);
            RemoteDataGridSelectIndex = 0;
        }

        //after editing in CanEdit , apply to local client
        public void CheckNewLocalName(DirectoryItem item)
        {
            // The edited name is in item.Name while item.FullPath still holds the old path. The
            // two are compared to decide whether anything changed.
            string name = item.Name;

            string newPath = "";

            // A current path starting with "/" is treated as Unix-style. The separator is appended
            // to CurrentPath itself, so the property changes. For example, "C:\Docs" plus name "B"
            // gives "C:\Docs\B", and CurrentPath becomes "C:\Docs\".
            if (CurrentPath.StartsWith("/"))
            {
                if (!CurrentPath.EndsWith("/"))
                    CurrentPath += "/";
                newPath = CurrentPath + name;

            }
            else
            {
                if (!CurrentPath.EndsWith("\\"))
                    CurrentPath += "\\";
                newPath = CurrentPath + name;
            }
            string oldPath = item.FullPath;
            // The old name is whatever follows the directory prefix, for example "C:\Docs\A" gives
            // "A".
            string oldName = oldPath.Substring(CurrentPath.Length);
            if (newPath != oldPath)
            {
                // Finds the position of the edited row by its old path, so it can be replaced in
                // place.
                int index = 0;
                foreach (var fileInfo in FilesInfoList)
                {
                    if (fileInfo.FullPath == oldPath)
                    {
                        break;
                    }
                    index++;
                }
                string text = "A folder named '" + name + "' already exists.";
                // The check is made against the disk: an existing file or folder with the new name
                // reverts the row to its old name and reports the clash. A file clash changes the
                // message wording.
                if (Directory.Exists(newPath) || File.Exists(newPath))
                {
                    if (File.Exists(newPath))
                    {
                        text = "A file named '" + name + "' already exists.";
                    }
                    DirectoryItem newItem = item;
                    newItem.Name = oldName;
                    newItem.FullPath = oldPath;
                    // Removing and reinserting at the same index makes the collection announce the
                    // row again, so views show the reverted or new values. The row is then
                    // reselected.
                    FilesInfoList.RemoveAt(index);
                    FilesInfoList.Insert(index, newItem);
                    LocalDataGridSelectIndex = index;
                    if (ShowRenameDialog != null)
                    {
                        ShowRenameDialog(MessageBoxButtonType.enum_OK, text);
                    }
                }
                else 
                {
                    DirectoryItem newItem = item;
                    newItem.Name = name;
                    newItem.FullPath = newPath;
                    FilesInfoList.RemoveAt(index);
                    FilesInfoList.Insert(index, newItem);
                    LocalDataGridSelectIndex = index;
                    // The rename on disk happens only when no file or folder already has the
                    // target name.
                    Directory.Move(oldPath, newPath);                    
                }
            }
        }

        //after editing in CanEdit , apply to remote clent
        public void CheckNewRemoteName(string RemoteCurrentPath, DirectoryItem item)
        {
            // The parameter hides the property of the same name, so the separator appended below
            // changes only this local copy, not RemoteCurrentPath itself.
            string name = item.Name;

            string newPath = "";

            if (RemoteCurrentPath.StartsWith("/"))
            {
                if (!RemoteCurrentPath.EndsWith("/"))
                    RemoteCurrentPath += "/";
                newPath = RemoteCurrentPath + name;

            }
            else
            {
                if (!RemoteCurrentPath.EndsWith("\\"))
                    RemoteCurrentPath += "\\";
                newPath = RemoteCurrentPath + name;
            }
            string oldPath = item.FullPath;
            string oldName = oldPath.Substring(RemoteCurrentPath.Length);
            if (newPath != oldPath)
            {
                int index = 0;
                foreach (var fileInfo in RemoteFilesInfoList)
                {
                    if (fileInfo.FullPath == oldPath)
                    {
                        break;
                    }
                    index++;
                }
                string text = "Already exists a same folder named '" + name + "'?";

                // Clashes are checked against the rows already in RemoteFilesInfoList by exact
                // FullPath, not against the remote disk.
                bool isSameName = false;
                foreach (var fileInfo in RemoteFilesInfoList)
                {
                    if (fileInfo.FullPath == newPath)
                    {
                        isSameName = true;
                        break;
                    }
                }
                if (isSameName)
                {
                    // The message wording follows the kind of the item being renamed, not the kind
                    // of the item it clashes with.
                    if (!item.IsDirectory)
                    {
                        text = "Already exists a same file named '" + name + "'?";
                    }
                    DirectoryItem newItem = item;
                    newItem.Name = oldName;
                    newItem.FullPath = oldPath;
                    RemoteFilesInfoList.RemoveAt(index);
                    RemoteFilesInfoList.Insert(index, newItem);
                    RemoteDataGridSelectIndex = index;
                    if (ShowRenameDialog != null)
                    {
                        ShowRenameDialog(MessageBoxButtonType.enum_OK, text);
                    }
                }
                else
                {
                    DirectoryItem newItem = item;
                    newItem.Name = name;
                    newItem.FullPath = newPath;
                    RemoteFilesInfoList.RemoveAt(index);
                    RemoteFilesInfoList.Insert(index, newItem);
                    RemoteDataGridSelectIndex = index;
                    // With no clash, the row shows the new name first, then listeners receive the
                    // old and new bare names so the peer can apply the rename.
                    ReNameChangeRemoteName(oldName, name);
                }
            }
        }

        //when CanEdit is applied to the remote client rename (CanEdit)
        public void RenameRemoteName(string RemoteCurrentPath, string oldName, string newName)
        {
            // Applies a rename that arrives from the peer to the remote list.
            string newPath;
            string oldPath;

            // Uses "/" whenever the path contains a "/" anywhere, and "\" otherwise. The separator
            // is always inserted.
            if (RemoteCurrentPath.Contains("/"))
            {
                newPath = RemoteCurrentPath + "/" + newName;
                oldPath = RemoteCurrentPath + "/" + oldName;
            }
            else
            {
                newPath = RemoteCurrentPath + "\\" + newName;
                oldPath = RemoteCurrentPath + "\\" + oldName;
            }

            int index = -1;
            // The row is matched by exact, case-sensitive name and the first match wins. If no row
            // has the old name, nothing changes.
            for (int i = 0; i < RemoteFilesInfoList.Count; i++)
            {
                if (oldName.Equals(RemoteFilesInfoList[i].Name))
                {
                    index = i;
                    break;
                }
            }

            if (index != -1)
            {
                DirectoryItem newItem = RemoteFilesInfoList[index];
                newItem.Name = newName;
                newItem.FullPath = newPath;
                RemoteFilesInfoList.RemoveAt(index);
                RemoteFilesInfoList.Insert(index, newItem);
                RemoteDataGridSelectIndex = index;
            }
        }

        public void DeleteRemoteItems(List<string>? names)
        {
            // Removes the first row whose name equals each given name. The break is required
            // because continuing the foreach after Remove would throw.
            foreach (var name in names)
            {
                foreach (var item in RemoteFilesInfoList)
                {
                    if (name.Equals(item.Name))
                    {
                        RemoteFilesInfoList.Remove(item);
                        break;
                    }
                }
            }
        }

        public void DeleteRemoteItems(List<DirectoryItem>? items)
        {
            // Each selected item is removed when some remote row has the same FullPath. The break
            // stops enumeration right after the collection changes.
            foreach (var selectItem in items)
            {
                foreach (var item in RemoteFilesInfoList)
                {
                    if (selectItem.FullPath == item.FullPath)
                    {
                        RemoteFilesInfoList.Remove(selectItem);
                        break;
                    }
                }
            }
            LocalDataGridSelectIndex = 0;
        }

        public void InsertOneItem(string transAction, DirectoryItem newItem)
        {
            // A null item is ignored.
            if (newItem == null)
                return;
            // transAction is matched against the enum member names. CREATE_FOLDER updates the
            // remote list, DOWNLOAD updates the local list, and any other value does nothing.
            if (transAction.Equals(TransAction.CREATE_FOLDER.ToString()))
            {
                // A name already present, compared case-insensitively, stops the insert, so
                // repeated notifications for the same item add no duplicate row.
                if (RemoteFilesInfoList.Any(item => string.Equals(item.Name, newItem.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    return; 
                }
                // A placeholder row named "<name>.tmp" is swapped out for the finished item, for
                // example "movie.mp4.tmp" gives way to "movie.mp4".
                DirectoryItem iteminList = RemoteFilesInfoList.FirstOrDefault(item => string.Equals(item.Name, newItem.Name + ".tmp", StringComparison.OrdinalIgnoreCase));
                if (iteminList != null)
                {
                    RemoteFilesInfoList.Remove(iteminList);
                }

                RemoteOldName = newItem.Name;
                newItem.Icon = GetFileIcon(newItem.Type, newItem.FullPath);

                RemoteFilesInfoList.Insert(0, newItem);

                
            }else if (transAction.Equals(TransAction.DOWNLOAD.ToString()))
            {
                // Same duplicate and ".tmp" rules as the remote branch, applied to the local list
                // for a finished download.
                if (FilesInfoList.Any(item => string.Equals(item.Name, newItem.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    return;
                }
                DirectoryItem itemList = FilesInfoList.FirstOrDefault(item => string.Equals(item.Name, newItem.Name + ".tmp", StringComparison.OrdinalIgnoreCase));
                if (itemList != null)
                {
                    FilesInfoList.Remove(itemList);
                }
                newItem.Icon = GetFileIcon(newItem.Type, newItem.FullPath);
                LocalOldName = newItem.Name;
                FilesInfoList.Insert(0, newItem);
            }
        }

        #endregion

        #region Transfer Files

        private ObservableCollection<TransferTask> _TransferList = new ObservableCollection<TransferTask>();
        public ObservableCollection<TransferTask> TransferList
        {
            get => _TransferList;
            set
            {          
                // Unhooks the outgoing collection before the swap, then hooks the new one and
                // every task already in it, so status changes in preloaded tasks also refresh the
                // flags.
                if (_TransferList != null)
                    _TransferList.CollectionChanged -= TransferList_CollectionChanged;

                this.RaiseAndSetIfChanged(ref _TransferList, value);

                if (_TransferList != null)
                {
                    _TransferList.CollectionChanged += TransferList_CollectionChanged;

                    foreach (var task in _TransferList)
                    {
                        task.PropertyChanged += Task_PropertyChanged;
                    }
                }
                // The derived flags read the collection, so they are raised after every swap, even
                // when RaiseAndSetIfChanged saw no change.
                this.RaisePropertyChanged(nameof(HasItems));
                this.RaisePropertyChanged(nameof(HasWaitingTask));
                this.RaisePropertyChanged(nameof(HasStopTask));       
            }
        }

        private bool _LocalListVisibel;
        public bool LocalListVisibel
        {
            get => _LocalListVisibel;
            set => this.RaiseAndSetIfChanged(ref _LocalListVisibel, value);
        }
        private bool _RemoteListVisibel;
        public bool RemoteListVisibel
        {
            get => _RemoteListVisibel;
            set => this.RaiseAndSetIfChanged(ref _RemoteListVisibel, value);
        }
        private bool _WaitingPermission = false;
        public bool WaitingPermission
        {
            get => _WaitingPermission;
            set => this.RaiseAndSetIfChanged(ref _WaitingPermission, value);
        }

        private TransParamsTotal _totalTransParam = null;
        public TransParamsTotal TotalTransParam {
            get => _totalTransParam;
            set => this.RaiseAndSetIfChanged(ref _totalTransParam, value);
        }
        private string _WaitRemotePermission;
        public string WaitRemotePermission {
            get => _WaitRemotePermission;
            set => this.RaiseAndSetIfChanged(ref _WaitRemotePermission, value);
        }

        public bool HasItems => TransferList.Count > 0;
        /// <summary>
        /// TransStatus is a string, compared against enum member names and against TransCMD action
        /// constants. Started, transferring or checking counts as waiting, and null entries are
        /// skipped.
        /// </summary>
        public bool HasWaitingTask => TransferList.Where(t => t != null).Any(t =>
                                                t.TransStatus == TaskStatus.Started.ToString() ||
                                                t.TransStatus == TransCMD.Action.TRANSFERING ||
                                                t.TransStatus == TransCMD.Action.CHECKING);
        /// <summary>
        /// A paused or failed task counts as stopped.
        /// </summary>
        public bool HasStopTask => TransferList.Where(t => t != null).Any(t =>
                                                t.TransStatus == TaskStatus.Paused.ToString() ||
                                                t.TransStatus == TaskStatus.Failed.ToString());
        /// <summary>
        /// Keeps PropertyChanged subscriptions matched to the tasks added or removed, then
        /// refreshes the list and all three flags.
        /// </summary>
        private void TransferList_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (TransferTask task in e.NewItems)
                {
                    task.PropertyChanged += Task_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (TransferTask task in e.OldItems)
                {
                    task.PropertyChanged -= Task_PropertyChanged;
                }
            }
            this.RaisePropertyChanged(nameof(TransferList));
            this.RaisePropertyChanged(nameof(HasStopTask));
            this.RaisePropertyChanged(nameof(HasWaitingTask));
            this.RaisePropertyChanged(nameof(HasItems));
        }

        /// <summary>
        /// Only a TransStatus change can alter the two status flags, so other property changes are
        /// ignored.
        /// </summary>
        private void Task_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TransferTask.TransStatus))
            {
                this.RaisePropertyChanged(nameof(HasWaitingTask));
                this.RaisePropertyChanged(nameof(HasStopTask));
            }

        }

        #endregion

        # region Transfer History
        private ObservableCollection<TransHistoryTask> _TransferHistoryList = new ObservableCollection<TransHistoryTask>();
        public bool HasHistory => TransferHistoryList.Count > 0;

        public ObservableCollection<TransHistoryTask> TransferHistoryList
        {
            get => _TransferHistoryList;
            set
            {
                // Unhooks the old collection, hooks the new one and refreshes HasHistory, so the
                // flag follows both swaps and later edits.
                if (_TransferHistoryList != null)
                    _TransferHistoryList.CollectionChanged -= TransferHistoryList_CollectionChanged;

                this.RaiseAndSetIfChanged(ref _TransferHistoryList, value);

                if (_TransferHistoryList != null)
                {
                    _TransferHistoryList.CollectionChanged += TransferHistoryList_CollectionChanged;

                }

                this.RaisePropertyChanged(nameof(HasHistory));
            }
        }
        /// <summary>
        /// Any add, remove or reset in the history refreshes the list binding and HasHistory.
        /// </summary>
        private void TransferHistoryList_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(TransferHistoryList));
            this.RaisePropertyChanged(nameof(HasHistory));
        }

        /// <summary>
        /// Holds one entry per pair of local and remote codes, storing the last local and remote
        /// paths. ReadTransferHistoryPath fills it and SaveTransferHistoryPath writes it back.
        /// </summary>
        public ObservableCollection<TransHistoryPath> TransHistoryPathList = new ObservableCollection<TransHistoryPath>();

        #endregion 

        #region Dialog

        public MessageBox messageBox;
        public async Task showADialog(Window window, string title, string content, MessageBoxButtonType messageBoxButtonType = MessageBoxButtonType.enum_OK)
        {
            // Closes any box this model opened earlier, so messageBox always refers to the most
            // recent dialog.
            if (messageBox != null)
            {
                messageBox.Close();
            }
            // Only the exit-window type hands the owner window to the MessageBox constructor. All
            // types are centred on the owner.
            if (messageBoxButtonType == MessageBoxButtonType.enum_EXIT_Window)
            {
                messageBox = new MessageBox(window, content, messageBoxButtonType)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                };
            }
            else
            {
                messageBox = new MessageBox(content, messageBoxButtonType)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                };
            }

            // Completes when the dialog closes. Callers then read the user's choice from
            // messageBox.ReturnType.
            await messageBox.ShowDialog(window);
        }

        public void CloseDialog()
        {
            // Closing keeps the reference, so a later showADialog closes it again before replacing
            // it.
            if (messageBox != null)
            {
                messageBox.Close();
            }
        }

        #endregion

        #region Transfer History
        public void ReadTransferHistoryPath(string remoteCode,string localCode)
        {
            // The file is "HistoryPath.xml" inside the TYPE_TRANS folder under the user data path,
            // the same location SaveTransferHistoryPath writes to.
            string savePath = System.IO.Path.Combine(BusinessLogic.WebRTC.Transfer.TransCMD.TYPE_TRANS, "HistoryPath.xml");
            string path = TALRORO.Common.Share.AppDataPath.Instance.GetUserFilePath("", savePath);
            TransHistoryPathList = (ObservableCollection<TransHistoryPath>)XMLUtil.ReadXml(typeof(ObservableCollection<TransHistoryPath>), path, FileMode.Open);
            // A null read result becomes an empty list, so later saves have a list to add to.
            if (TransHistoryPathList == null)
            {
                TransHistoryPathList = new ObservableCollection<TransHistoryPath>();
            }
            // The first entry matching both codes restores both panes' paths. With no match,
            // CurrentPath and RemoteCurrentPath stay as they were.
            foreach (var item in TransHistoryPathList)
            {
                if (item.LocalAuthCode == localCode && item.RemoteAuthCode == remoteCode)
                {
                    CurrentPath = item.LocalPath;
                    RemoteCurrentPath = item.RemotePath;
                    return;
                }
            }
            return;
        }

        public void SaveTransferHistoryPath(string remoteCode, string localCode)
        {
            // Updates the entry for this code pair, or adds one, then writes the whole list.
            // FileMode.Create replaces the file, so ReadTransferHistoryPath must run first or
            // entries for other pairs are lost.
            bool isSame = false;
            foreach (var item in TransHistoryPathList)
            {
                if (item.LocalAuthCode == localCode && item.RemoteAuthCode == remoteCode)
                {
                    isSame = true;
                    item.LocalPath = CurrentPath;
                    item.RemotePath = RemoteCurrentPath;
                    break;
                }
            }
            if (!isSame)
            {
                var newItem = new TransHistoryPath();
                newItem.LocalAuthCode = localCode;
                newItem.LocalPath = CurrentPath;
                newItem.RemoteAuthCode = remoteCode;
                newItem.RemotePath = RemoteCurrentPath;
                TransHistoryPathList.Add(newItem);
            }
            string savePath = System.IO.Path.Combine(BusinessLogic.WebRTC.Transfer.TransCMD.TYPE_TRANS, "HistoryPath.xml");
            string path = TALRORO.Common.Share.AppDataPath.Instance.GetUserFilePath("", savePath);
            XMLUtil.SaveXml(typeof(ObservableCollection<TransHistoryPath>), TransHistoryPathList, path, FileMode.Create);

        }

        public void LoadHistoryList(string remoteID)
        {
            // Runs on a thread-pool task and returns at once, so callers cannot assume the list is
            // loaded when the method returns. Each remote ID has its own file under "history".
            _ = Task.Run(() =>
            {
                string savePath = System.IO.Path.Combine(BusinessLogic.WebRTC.Transfer.TransCMD.TYPE_TRANS, "history", remoteID + ".xml");
                string path = TALRORO.Common.Share.AppDataPath.Instance.GetUserFilePath("", savePath);
                TransferHistoryList = (ObservableCollection<TransHistoryTask>)XMLUtil.ReadXml(typeof(ObservableCollection<TransHistoryTask>), path, FileMode.Open);
                if (TransferHistoryList == null)
                {
                    TransferHistoryList = new ObservableCollection<TransHistoryTask>();
                }
                else if (TransferHistoryList.Count > 1)
                {
                    // Sorts newest FinishTime first. A single entry needs no sort. Assigning the
                    // property re-hooks the collection handler and raises HasHistory.
                    List<TransHistoryTask> sortedList = TransferHistoryList.OrderByDescending(x => x.FinishTime).ToList();
                    TransferHistoryList = new ObservableCollection<TransHistoryTask>(sortedList);
                }
            });
        }

        public void SaveHistoryList(string remoteID)
        {
            // Runs in the background and writes the collection as it stands when the task runs,
            // replacing that remote ID's file.
            _ = Task.Run(() =>
            {
                string savePath = System.IO.Path.Combine(BusinessLogic.WebRTC.Transfer.TransCMD.TYPE_TRANS, "history", remoteID + ".xml");
                string path = TALRORO.Common.Share.AppDataPath.Instance.GetUserFilePath("", savePath);
                XMLUtil.SaveXml(typeof(ObservableCollection<TransHistoryTask>), TransferHistoryList, path, FileMode.Create);
            });
        }
        #endregion

    }
}
