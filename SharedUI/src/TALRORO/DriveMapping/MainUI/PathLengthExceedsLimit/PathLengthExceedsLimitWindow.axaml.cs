/*
 * Shows the entries under one local folder whose full paths are too long, and lets the user
 * shorten them by renaming or by picking a cloud folder and a free drive letter to map.
 * UpdateLongPathMessage must run before the window loads, because Window_Loaded reads the copied
 * message. Window_Loaded resolves the cloud path and local parent path through
 * PathLengthExceedsLimitHelper, registers the local path, and fills the name list, folder tree and
 * drive letter box. Each rename moves the file or folder on disk and updates its row. Once no row
 * is over 260 characters, the window marks itself done, unregisters the path and closes without
 * asking.
 */
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Controls;
using TALRORO.APILibrary;
using TALRORO.Common;
using TALRORO.Common.Util;
using TALRORO.Common.WebDAV;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.Control;
using Avalonia;
using System;
using DataContract.Command;
using System.Collections.Generic;
using Avalonia.Data;
using System.Collections.ObjectModel;
using Avalonia.Threading;
using System.Threading;
using System.IO;
using System.Linq;
using WebDAV.SQLiteClient;
using WebDAV;
using WindowBase = TALRORO.DriveMapping.Code.WindowBase;
using DirInfo = TALRORO.DriveMapping.Code.WebDAV.DirInfo;

namespace TALRORO.DriveMapping.MainUI.PathLengthExceedsLimit
{
    public partial class PathLengthExceedsLimitWindow : WindowBase
    {
        /// <summary>
        /// Set to true once the long paths are resolved, either by renaming or by a mapped drive
        /// appearing. OnClosing reads it to skip the exit confirmation.
        /// </summary>
        private bool bDone;
        /// <summary>
        /// Private copy that UpdateLongPathMessage fills, so the caller's message object is never
        /// held. NameList is read by the list, and the message is passed to the helper on load.
        /// </summary>
        private DataContract.Command.LongPathMessage _longPathMessage = new DataContract.Command.LongPathMessage();
        /// <summary>
        /// Upper bound that UpdateNameTextbox clamps _maxNameLength to.
        /// </summary>
        private int _maxInputLength = 247;       // max input length
        /// <summary>
        /// Largest number of characters allowed in the rename box, counting the name without its
        /// extension. UpdateNameTextbox recomputes it each time a row is selected.
        /// </summary>
        private int _maxNameLength = 1;      // max lengh of file/directory name
        private string _localParentPath = string.Empty;
        private string _cloudPath = string.Empty; // parent path of root directory on cloud        
        /// <summary>
        /// Backing collection for PathsListView. Rename_Click edits its items in place rather than
        /// replacing them.
        /// </summary>
        private ObservableCollection<LongPathItem> LongPathItems = new ObservableCollection<LongPathItem> { };
        /// <summary>
        /// Length of the longest name in NameList. InitTreeView uses it to decide how deep the
        /// suggested mapping folder must be.
        /// </summary>
        private int _maxConflictNameLength = 0;

        public PathLengthExceedsLimitWindow()
        {
            this.InitializeComponent();
            // Each named XAML control is looked up once here. If one is missing, construction
            // fails with a message naming it, instead of failing later with a null reference.
            PathsListView = this.FindControl<DataGrid>("PathsListView") ?? throw new InvalidOperationException("PathsListView not found.");
            renameTextBox = this.FindControl<TextBox>("renameTextBox") ?? throw new InvalidOperationException("renameTextBox not found.");
            extensionTextBlock = this.FindControl<TextBlock>("extensionTextBlock") ?? throw new InvalidOperationException("extensionTextBlock not found.");
            renameMSGTextBlock = this.FindControl<TextBlock>("renameMSGTextBlock") ?? throw new InvalidOperationException("renameMSGTextBlock not found.");
            MapDriveBorder = this.FindControl<Border>("MapDriveBorder") ?? throw new InvalidOperationException("MapDriveBorder not found.");
            treeView = this.FindControl<TreeView>("treeView") ?? throw new InvalidOperationException("treeView not found.");
            mapPathTextBox = this.FindControl<TextBox>("mapPathTextBox") ?? throw new InvalidOperationException("mapPathTextBox not found.");
            driveLetterComBox = this.FindControl<ComboBox>("driveLetterComBox") ?? throw new InvalidOperationException("driveLetterComBox not found.");
            driveLetterTextBox = this.FindControl<TextBox>("driveLetterTextBox") ?? throw new InvalidOperationException("driveLetterTextBox not found.");
            _closeWindow = false;
            _enableMin = false;
            _bSupportResizeWindow = false;
            // Bindings in the XAML resolve against this window's own members.
            this.DataContext = this;            
            // Loading is deferred to the Loaded event so a caller can pass the message through
            // UpdateLongPathMessage after constructing the window.
            this.Loaded += Window_Loaded;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Item1 of the tuple is the cloud path and Item2 is the local parent folder. Both are
            // derived from the copied message.
            Tuple<string, string> test = PathLengthExceedsLimitHelper.Instance.GetCloudPathAndLocalPath(_longPathMessage);
            _cloudPath = test.Item1;
            _localParentPath = test.Item2;

            // Registers the local folder with the helper. Rename_Click removes it again through
            // RemovePath once no path is too long.
            PathLengthExceedsLimitHelper.Instance.AddPath(_localParentPath);

            InitListView();
            InitTreeView();
            UpdateDriveLetters();
        }

        private void InitListView()
        {
            int i;
            // Builds one row per name, with its full local path and that path's length. It also
            // tracks the longest name, since the zero check and the greater-than check together
            // amount to a running maximum.
            for (i = 0; i < _longPathMessage.NameList.Count; i++)
            {
                string longPath = Path.Combine(this._localParentPath, _longPathMessage.NameList[i]);
                LongPathItem item = new LongPathItem();
                item.Path = longPath;
                item.PathLength = longPath.Length;
                item.Name = _longPathMessage.NameList[i];
                this.LongPathItems.Add(item);

                if (_maxConflictNameLength == 0)
                {
                    _maxConflictNameLength = item.Name.Length;
                }
                else
                {
                    if (item.Name.Length > _maxConflictNameLength)
                    {
                        _maxConflictNameLength = item.Name.Length;
                    }
                }
            }
            this.PathsListView.ItemsSource = this.LongPathItems;
            this.PathsListView.SelectedIndex = 0;
            // The code expects NameList to hold at least one name. The first name fills the rename
            // box to match the first selected row.
            UpdateNameTextbox(_longPathMessage.NameList[0]);
        }

        private void UpdateNameTextbox(string name)
        {
            // An empty name returns early and leaves the previous _maxNameLength and text in
            // place.
            if (string.IsNullOrEmpty(name))
                return;

            string extension = Path.GetExtension(name);
            if (string.IsNullOrEmpty(extension))
            {
                // Space left under a 259-character path after the parent folder and one separator.
                // For example, a parent of 200 characters leaves 58.
                _maxNameLength = 259 - _localParentPath.Length - 1;
                renameTextBox.Text = name;
                extensionTextBlock.IsVisible = false;
                extensionTextBlock.Text = "";
            }
            else
            {
                try
                {
                    // The extension stays fixed in its own text block, so its length also comes
                    // out of the budget. For example, a parent of 200 characters and ".docx" give
                    // 259-200-5-1 = 53 characters for the stem.
                    _maxNameLength = 259 - _localParentPath.Length - extension.Length - 1;
                    renameTextBox.Text = name.Substring(0, name.Length - extension.Length);
                    extensionTextBlock.Text = extension;
                    extensionTextBlock.IsVisible = true;
                }
                catch (Exception ex)
                {
                    LogUtil.LogError(ex.Message);
                }
            }
            // The budget is clamped to the range 0 to _maxInputLength. A parent folder that is
            // already too long gives 0, which disables renaming.
            if (_maxNameLength < 0)
                _maxNameLength = 0;
            if (_maxNameLength > _maxInputLength)
                _maxNameLength = _maxInputLength;

        }

        private void InitTreeView()
        {
            try
            {
                string[] pathArray = { };
                TreeViewWithIcons tvi = new TreeViewWithIcons();
                // Share paths and ordinary paths have different leading separators: two
                // backslashes for a share, one otherwise. The prefix is stripped before splitting
                // and added back when building the node path.
                bool bIsSharePath = UtilitySQLiteCommands.IsSharePath(_cloudPath);
                int cloudPathLength = 0;
                if (bIsSharePath)
                {
                    // A bare root becomes a single segment, and cloudPathLength stays 0. The first
                    // pass of the depth loop therefore passes and keeps just the root.
                    if (_cloudPath.CompareTo("\\\\") == 0)
                    {
                        pathArray = new string[1] { "\\\\" };
                    }
                    else
                    {
                        // Share paths start with "\\", so two characters are dropped before
                        // splitting; cloudPathLength is the length of the path without them.
                        pathArray = SplitPathToArray(_cloudPath.Substring(2));
                        cloudPathLength = _cloudPath.Substring(2).Length;
                    }
                }
                else
                {
                    if (_cloudPath.CompareTo("\\") == 0)
                    {
                        pathArray = new string[1] { "\\" };
                    }
                    else
                    {
                        pathArray = SplitPathToArray(_cloudPath.Substring(1));
                        cloudPathLength = _cloudPath.Substring(1).Length;
                    }
                }

                // Only the length of this sample drive root is used, as the three characters any
                // mapped drive path starts with.
                string path = "c:\\";
                int driveRootLength = path.Length;
                int keptLength = 0;
                int start = 0;
                int separatorLength = 1;
                for (int i = 0; i < pathArray.Count(); i++)
                {
                    string item = pathArray[i];
                    int segmentLength = item.Length;
                    // keptLength counts the segments kept so far plus the separators between them,
                    // excluding the one before the first segment.
                    keptLength += segmentLength;
                    if (start > 0)
                    {
                        keptLength = keptLength + separatorLength;
                    }
                    // Stops at the first, shallowest folder whose remaining path, counted as if
                    // mapped to a drive root like "c:\", is under 100 chars and stays under 200
                    // with the longest listed name added. Example: cloudPathLength = 150 with segments of 40 and
                    // 50 chars gives 3+150-40 = 113 (too long), then keptLength = 40+1+50 = 91 and 3+150-91
                    // = 62, which passes if the longest name is under 138.
                    if (driveRootLength + cloudPathLength - keptLength < 100 && driveRootLength+ cloudPathLength-keptLength + _maxConflictNameLength < 200)
                    {
                        
                        break;
                    }
                    // If no depth passes the test, start ends equal to the segment count, and the
                    // whole cloud path is used as the root node.
                    start++;
                }

                string fullpath = "";
                // Joins the first start+1 segments with backslashes. For example, segments a, b, c
                // with start 1 give "a\b". The count check skips the index past the end when no
                // depth passed.
                for (int i = 0; i <= start; i++)
                {
                    if (i == 0)
                    {
                        fullpath = pathArray[i];
                    }
                    else if (i < pathArray.Count())
                    {
                        fullpath = fullpath + "\\" + pathArray[i];
                    }                    
                }
                // Restores the leading backslashes stripped before splitting, unless the path is
                // the bare root, which already has them.
                if (bIsSharePath)
                {
                    if (fullpath.CompareTo("\\\\")!=0)
                    {
                        fullpath = "\\\\" + fullpath;
                    }
                }
                else
                {
                    if (fullpath.CompareTo("\\") != 0)
                    {
                        fullpath = "\\" + fullpath;
                    }
                }

                // The root node is the shortest suggested mapping folder. The segments below it
                // are added as nested, expanded children so the user can pick a deeper folder.
                tvi.HeaderText = fullpath;
                tvi.ServerPath = fullpath;
                tvi.HasChildren = true;
                tvi.FolderPermission = 0;
                tvi.IsExpanded = true;
                treeView.Items.Add(tvi);

                if (start+1 <= pathArray.Count()-1)
                {
                    var parentItem = tvi;
                    for (int i = start + 1; i < pathArray.Count(); ++i)
                    {
                        string item = pathArray[i];
                        RemoveEmptyNode(parentItem);
                        TreeViewWithIcons newItem = new TreeViewWithIcons();
                        parentItem.Items.Add(newItem);
                        newItem.HeaderText = item;
                        // Under a bare root, the child name is appended directly, because the root
                        // already ends in backslashes and a separator would double them.
                        if (parentItem.ServerPath.CompareTo("\\") == 0 || parentItem.ServerPath.CompareTo("\\\\")==0)
                        {
                            newItem.ServerPath = parentItem.ServerPath + item;
                        }
                        else
                        {
                            newItem.ServerPath = parentItem.ServerPath + "\\" + item;
                        }
                        
                        newItem.HasChildren = true;
                        newItem.IsExpanded = true;
                        parentItem = newItem;
                    }
                    // The deepest node, which is the full cloud path, starts selected.
                    treeView.SelectedItem = parentItem;                 
                }
                // The map path box shows the whole cloud path, whichever node is first selected in
                // the tree.
                mapPathTextBox.Text = _cloudPath;
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }


        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only the first added item is used. Its server path becomes the folder to map.
                if (e.AddedItems != null && e.AddedItems.Count > 0)
                {
                    var selectedTreeItem = (TreeViewWithIcons)e.AddedItems[0];
                    mapPathTextBox.Text = selectedTreeItem.ServerPath;

                    // The first delegate only sleeps 100 ms and returns true. The second then
                    // expands the chosen node if it is marked as having children.
                    AsyncUI.AsyncRun(
                        () => { Thread.Sleep(100); return true; },
                        (bool res) =>
                        {
                            if (selectedTreeItem.HasChildren)
                            {
                                selectedTreeItem.IsExpanded = true;
                            }
                        });
                }

            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message);
            }
        }

        private void RemoveEmptyNode(TreeViewWithIcons node)
        {
            // When a node is flagged as having children and holds at least one item, its first
            // item is dropped and the flag is cleared.
            if (node != null && node.Items.Count > 0 && node.HasChildren)
            {
                node.Items.RemoveAt(0);
                node.HasChildren = false;
            }
        }

        private string[] SplitPathToArray(string path)
        {
            string[] s = { "\\" };
            // Empty entries are removed, so doubled or trailing backslashes add no blank segments.
            // For example, "a\\b\" gives ["a","b"].
            return path.Split(s, StringSplitOptions.RemoveEmptyEntries);
        }

        private void PathListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Refreshes the rename box, the name budget and the message with the stored length of
            // the newly selected row.
            if (this.PathsListView.SelectedItem != null)
            {
                LongPathItem item = (LongPathItem)PathsListView.SelectedItem;
                UpdateNameTextbox(item.Name);

                string text = ResManager.GetResString("SelectedLongPathLength");
                renameMSGTextBlock.Text = string.Format(text, item.PathLength);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // No key has a case, so every key press falls to default and does nothing.
            var key = e.Key;
            switch (key)
            {
                default:
                    break;
            }
        }

        public void UpdateLongPathMessage(DataContract.Command.LongPathMessage item)
        {
            // A null message is ignored, and the previous contents are kept.
            if (item == null)
            {
                return;
            }
            // The lists are cleared before AddRange, so repeated calls replace the names and paths
            // instead of adding to them.
            _longPathMessage.NameList.Clear();
            _longPathMessage.PathList.Clear();

            _longPathMessage.Name = item.Name;
            _longPathMessage.MapPath = item.MapPath;
            _longPathMessage.IsFolder = item.IsFolder;
            _longPathMessage.HostWithPort = item.HostWithPort;
            _longPathMessage.NameList.AddRange(item.NameList);
            _longPathMessage.PathList.AddRange(item.PathList);
        }

        protected override void OnClosing(WindowClosingEventArgs e)
        {
            // Hands focus back to the owner window before this one goes away.
            if (this.Owner != null)
            {
                this.Owner.Activate();
            }

            base.OnClosing(e);
            // A finished window closes quietly. Otherwise the user must confirm, and answering no
            // cancels the close. Either way, a completed close tells the helper the window is no
            // longer shown.
            if(bDone == true)
            {     
                PathLengthExceedsLimitHelper.Instance.SetHasShowWindow(false);
            }
            else
            {                
                bool? flag = CustomMsgBox.ShowYesOrNo(ResManager.GetResString("ExitShortenLongName"), this, "");
                if (!flag.Value)
                {
                    e.Cancel = true;
                    return;
                }
                PathLengthExceedsLimitHelper.Instance.SetHasShowWindow(false);

            }            

            
        }

        private void UpdateInputPath(string str)
        {
            string text = ResManager.GetResString("SelectedLongPathLength");
            // Projected length of the renamed path: parent, one separator, the typed stem and the
            // extension. For example, 200 + 1 + 40 + 4 = 245.
            renameMSGTextBlock.Text = string.Format(text, _localParentPath.Length + 1 + str.Length + extensionTextBlock.Text.Length);
        }

        private void RenameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateInputPath(renameTextBox.Text);
            // Renaming is allowed only when the stem holds between 1 and _maxNameLength
            // characters. Outside that range, the button is disabled and the length message is
            // shown.
            if (renameTextBox.Text.Length > _maxNameLength)
            {
                renameButton.IsEnabled = false;
                renameMSGTextBlock.IsVisible = true;
            }
            else if (renameTextBox.Text.Length == 0)
            {
                renameButton.IsEnabled = false;
                renameMSGTextBlock.IsVisible = true;
            }
            else
            {
                renameButton.IsEnabled = true;
                renameMSGTextBlock.IsVisible = false;
            }
        }

        private string NameWrapping(string name)
        {
            if (string.IsNullOrEmpty(name))
                return "";
            try
            {
                // Shortens a name to head, "...", tail and extension. The room left after the
                // extension and the ellipsis is split, with the head getting the smaller half.
                int ellipsisLength = 3; //"..."
                string extension = Path.GetExtension(name);
                // For example, with _maxNameLength 10 and "abcdefghijklmno.txt", room is 10-4-3 =
                // 3, so head 1 and tail 2 give "a...no.txt".
                int room = _maxNameLength - extension.Length - ellipsisLength;
                int headRoom = room / 2;
                int tailRoom = room - headRoom;
                int headLength = Math.Min(headRoom, name.Length);
                string head = name.Substring(0, headLength);

                string renameString = name.Substring(0, name.Length - extension.Length);
                int tailLength = Math.Min(tailRoom, renameString.Length);
                int tailStart = renameString.Length - tailLength;
                if (tailStart < 0)
                    tailStart = 0;
                string tail = renameString.Substring(tailStart, tailLength);
                return $"{head}...{tail}{extension}";
            }
            catch (Exception)
            {

            }
            // When Substring throws, for example because the room is negative, the original name
            // is returned unchanged.
            return name;
        }


        private void Rename_Click(object sender, RoutedEventArgs e)
        {
            LongPathItem selectedItem = (LongPathItem)this.PathsListView.SelectedItem;
            if(selectedItem == null)
            {
                return;
            }

            string name = selectedItem.Name;
            // The \\?\ prefix is the Windows extended-length path form. It lets File and Directory
            // calls reach paths longer than the usual 260-character limit.
            string sourceName = @"\\?\" + _localParentPath + "\\" + name;
            string targetName = @"\\?\" + _localParentPath + "\\" + renameTextBox.Text + extensionTextBlock.Text;

            try
            {              
                // Files keep their extension in the target name. If the source is neither a file
                // nor a folder, nothing is moved, but the rename is still logged.
                if (File.Exists(sourceName))
                {
                    File.Move(sourceName, targetName);
                    int index = this.PathsListView.SelectedIndex;
                    if (index != -1)
                    {
                        if (this.LongPathItems.Count > index)
                        {
                            LongPathItem item = this.LongPathItems[index];
                            item.Name = renameTextBox.Text + extensionTextBlock.Text;
                            // The stored path has no \\?\ prefix, so PathLength measures the plain
                            // path that is checked against 260 below.
                            item.Path = _localParentPath + "\\" + item.Name;
                            item.PathLength = item.Path.Length;

                            string text = ResManager.GetResString("SelectedLongPathLength");
                            renameMSGTextBlock.Text = string.Format(text, item.PathLength);
                        }
                    }
                } 
                else if (Directory.Exists(sourceName))
                {
                    // Folders are renamed to the typed text alone, so the extension block is not
                    // appended to the target.
                    targetName = @"\\?\" + _localParentPath + "\\" + renameTextBox.Text;
                    Directory.Move(sourceName, targetName);
                    int index = this.PathsListView.SelectedIndex;
                    if (index != -1)
                    {
                        LongPathItem item = this.LongPathItems[index];
                        item.Name = renameTextBox.Text;
                        item.Path = _localParentPath + "\\" + item.Name;
                        item.PathLength = item.Path.Length;
                        string text = ResManager.GetResString("SelectedLongPathLength");
                        renameMSGTextBlock.Text = string.Format(text, item.PathLength);
                    }
                }
                LogUtil.LogInfo($"Rename \"{sourceName}\" to \"{targetName}\"");

                bool bCloseWindow = true;
                // The window is finished only when every row, not just the renamed one, is 260
                // characters or shorter.
                foreach (var item in LongPathItems)
                {
                    if(item.PathLength > 260)
                    {
                        bCloseWindow = false;
                        break;
                    }
                }

                if(bCloseWindow)
                {
                    // bDone is set before the delayed close, so OnClosing skips the exit
                    // confirmation. After a 300 ms sleep, the user is told no path exceeds the
                    // limit, the folder is unregistered and the window closes.
                    bDone = true;
                    AsyncUI.AsyncRun(
                    () => 
                    {
                        System.Threading.Thread.Sleep(300);
                        return true;

                    },
                    (bool res) =>
                    {
                        CustomMsgBox.Show(TALRORO.DriveMapping.Code.ResManager.GetResString("NoPathExceedLimit"), this, "");
                        string mappedIDEPath = ProxyServer.ConvertExplorerPathToProxyPath(_localParentPath);
                        PathLengthExceedsLimitHelper.Instance.RemovePath(_localParentPath);
                        this.Close();
                    });
                                      

                }
                else
                {
                    bDone = false;
                }
            }
            catch (Exception)
            {
            }
        }

        private void UpdateDriveLetters()
        {
            List<char> letters = GetAvaliabledLetters();

            // The box lists the free letters as "X:". Because the list is sorted in descending
            // order, index 0 selects the highest free letter, such as "Z:" when it is unused.
            driveLetterComBox.Items.Clear();
            foreach (var letter in letters)
            {
                driveLetterComBox.Items.Add(letter + ":");
            }
            driveLetterComBox.SelectedIndex= 0;
        }

        private List<char> GetAvaliabledLetters()
        {
            List<DirInfo> drivesInfo = null;
            try
            {
               
                    drivesInfo = null; 
            }
            catch
            {

            }

            // A letter from A to Z counts as free when no existing drive's name starts with it,
            // compared case-insensitively.
            var drives = DriveInfo.GetDrives();
            List<char> letters = new List<char>();
            for (int i = (int)'A'; i <= (int)'A' + 25; ++i)
            {
                var drive = drives.FirstOrDefault(drive =>
                   drive.Name.StartsWith(((char)i).ToString(), StringComparison.OrdinalIgnoreCase));
                if (drive == null)
                {
                    letters.Add((char)i);
                }
            }
            letters = letters.OrderByDescending(v => v)
                .ToList();

            if (drivesInfo != null)
            {
                for (int i = 0; i < drivesInfo.Count(); ++i)
                {
                    char letter;                    
                    char.TryParse(drivesInfo[i].driveLetter, out letter);
                    letters.Remove(letter);
                }
            }
            return letters;
        }

        private void OtherOptions_Click(object sender, RoutedEventArgs e)
        {
            // Each click toggles the map-drive panel between shown and hidden.
            if (!MapDriveBorder.IsVisible)
            {
                MapDriveBorder.IsVisible = true;
            }
            else
            {
                MapDriveBorder.IsVisible = false;
            }
        }

        private void Map_Click(object sender, RoutedEventArgs e)
        {
          
            string selectedServerPath = mapPathTextBox.Text;        
            string input_drive_letter = (string)driveLetterComBox.SelectedValue;

            Dictionary<char, WebDAVSettings> mappedSettings = new Dictionary<char, WebDAVSettings>();

            // Backslashes and pipe characters are removed from the typed drive name.
            string drive_name = driveLetterTextBox.Text.Trim().Replace("\\", "").Replace("|", "");           
            // The letter is the part of the selected "X:" entry before the colon. This needs a
            // drive letter to be selected.
            string drive_letter = ((string)driveLetterComBox.SelectedValue).Split(':')[0] ??
                                          "";

            string RemotePath = selectedServerPath.Trim();
            // Builds the mapping settings keyed by drive letter, using the chosen cloud folder,
            // the drive name and stored credentials.
            mappedSettings[drive_letter[0]] = new WebDAVSettings
            {
                Drive_Letter = drive_letter[0],
                RemotePath = RemotePath,
                DriveName = drive_name,
                UserType = DriveMappingSettingUser.WithStoredCredentials
            };
        }

        private void MapDriveRetAtion(bool bRet)
        {
            // After a 100 ms sleep, the selected drive's root is checked. If "X:\" exists, the
            // mapping is treated as done and the window closes without confirmation.
            if (bRet)
            { 
                AsyncUI.AsyncRun(
                () =>
                {
                    System.Threading.Thread.Sleep(100);
                    return true;

                },
                (bool res) =>
                {
                    string str = (string)driveLetterComBox.SelectedValue;
                    bool exist = Directory.Exists(str + "\\");                   
                    if (exist)
                    {
                        bDone = true;
                        this.Close();
                    }
                });
            }
        }
    }
}
