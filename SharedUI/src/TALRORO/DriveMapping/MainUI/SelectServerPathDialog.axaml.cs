/*
 * Shows a modal tree of server folders, with a storage root at \ and a share root at \\, and lets
 * the user pick a path, create a folder under the selected node and rename it in place. Children
 * load lazily: expanding a node sends a blocking listing request on a worker thread through
 * AsyncUI.AsyncRun, and its callback adds the child nodes. When the dialog opens with a starting
 * path, every listing along that path is fetched first and the tree is then expanded down to it,
 * while bInitCloudPath suppresses the lazy loads and auto-expansion. ShowDialogAsync returns the
 * chosen path only when OK closes the dialog.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using TALRORO.APILibrary.API;
using TALRORO.Common;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Control;
using TALRORO.WindowsPhoneDataEntities.MOD;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WebDAVProxyCore.Util;
using WindowBase = TALRORO.DriveMapping.Code.WindowBase;

namespace TALRORO.DriveMapping.MainUI
{
    public partial class SelectServerPathDialog : WindowBase
    {
		/// <summary>
		/// Root nodes bound as the tree's ItemsSource; InitTreeRoot adds the storage and share
		/// roots.
		/// </summary>
		private ObservableCollection<TreeViewWithIcons> rootItems = new ObservableCollection<TreeViewWithIcons>();
		/// <summary>
		/// Backing store for SelectedPath; set to the storage root when the tree is built and
		/// cleared on Cancel.
		/// </summary>
		private string currentPath;
		/// <summary>
		/// Folder most recently created by NewFolder; while it is set, a pointer press on the
		/// window submits its current name as a rename. Reset to null after a failed create or
		/// rename.
		/// </summary>
		private TreeViewWithIcons addingNote = null;
		/// <summary>
		/// Last node picked in the tree; NewFolder creates under it and the rename rollback reads
		/// its last child.
		/// </summary>
		private TreeViewWithIcons selectedNote;
		/// <summary>
		/// True while the starting path is fetched and expanded; treeNode_Expanded and
		/// SelectionChanged then skip their own loading and expanding.
		/// </summary>
		private bool bInitCloudPath = false;

		private readonly Button _tbNewFolder;
		private readonly TextBlock _textAvailableSharePath;
		private readonly TextBlock _pathTextBlock;
		private readonly Button _tbOK;
		private readonly Button _tbCancel;
		private readonly TreeView _treeView;
		private readonly TextBlock _textBlockPath;

		/// <summary>
		/// Static, so every instance of the dialog shares it: it holds the starting path during the
		/// initial expansion and the created folder's server path afterwards.
		/// </summary>
		public static string cloudPath;
		public static string cloudFolderName;
		/// <summary>
		/// Starting path from the constructor, applied in OnLoaded once the tree control exists.
		/// </summary>
		private string _path;

		/// <summary>
		/// Looks up each named control and throws at once if any is missing, then fills texts from
		/// resources. New Folder stays disabled until SelectionChanged finds a node with enough
		/// permission.
		/// </summary>
		public SelectServerPathDialog()
        {
            InitializeComponent();
			
			_enableMin = false;

			_tbNewFolder    = this.FindControl<Button>("tbNewFolder")    ?? throw new InvalidOperationException("tbNewFolder not found.");
			_textAvailableSharePath = this.FindControl<TextBlock>("TextAvailableSharePath")  ?? throw new InvalidOperationException("TextAvailableSharePath not found.");
			_pathTextBlock    = this.FindControl<TextBlock>("text")    ?? throw new InvalidOperationException("text not found.");
			_tbOK			= this.FindControl<Button>("tbOK")			?? throw new InvalidOperationException("tbOK not found.");
			_tbCancel		= this.FindControl<Button>("tbCancel")		?? throw new InvalidOperationException("tbCancel not found.");
			_treeView		= this.FindControl<TreeView>("treeView")		?? throw new InvalidOperationException("treeView not found.");
			_textBlockPath = this.FindControl<TextBlock>("textBlockPath") ?? throw new InvalidOperationException("textBlockPath not found.");

			this.Title	= GetResString("SelectServerPathDialogTitle");
			_tbNewFolder.IsEnabled = false;
			_tbNewFolder.Content = GetResString("btnNewFolder");
			_textAvailableSharePath.Text = GetResString("TextAvailableSharePath");
			_pathTextBlock.Text = GetResString("PathTextBlock");

			_tbOK.Content = GetResString("SysOK");
			_tbCancel.Content = GetResString("ButtonCancel");
		}

		public SelectServerPathDialog(string path) : this()
		{
			addingNote = null;
			_path = path;
		}
		protected override void OnLoaded(RoutedEventArgs e)
		{
			base.OnLoaded(e);
			InitTreeRoot(_path);
		}

		private void InitializeComponent()
		{
			AvaloniaXamlLoader.Load(this);
		}

		#region UI Events
		private void tbnOK_Click(object sender, RoutedEventArgs e)
        {
			this.Close(true);
        }

        private void tbnCancel_Click(object sender, RoutedEventArgs e)
        {
			// Clearing SelectedPath makes ShowDialogAsync return null, in addition to the false
			// dialog result.
			SelectedPath = "";
			this.Close(false);
		}
		private void tbnNewFolder_Click(object sender, RoutedEventArgs e)
		{
			NewFolder();
		}
		/// <summary>
		/// A click anywhere commits a pending new folder; RenameFolderName sends a request only if
		/// the header differs from the created path.
		/// </summary>
		private void Window_PointerPressed(object sender, PointerPressedEventArgs e)
		{
			if (addingNote != null)
			{
				RenameFolderName(addingNote);
			}
		}

		private void TreeNodeName_LostFocus(object sender, RoutedEventArgs e)
		{
			if (sender is TextBox textBox)
			{
				if (textBox.DataContext is TreeViewWithIcons item)
				{
					item.FinishEditing();
				}
			}
		}

		/// <summary>
		/// Only Enter commits the edit; other keys return without handling.
		/// </summary>
		private void TreeNodeName_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Enter)
			{
				return;
			}
			if (sender is TextBox textBox)
			{
				if (textBox.DataContext is TreeViewWithIcons item)
				{
					item.FinishEditing();
				}
			}
		}

		/// <summary>
		/// Checks direct children only and ignores case, so "a" and "A" count as the same name.
		/// Returns false for a null node.
		/// </summary>
		private bool IsFolderNameExist(TreeViewWithIcons node, string checkName)
		{
			if (node != null)
			{
				int count = node.Items.Count;
				for (int i = 0; i < count; i++)
				{
					TreeViewWithIcons child = node.Items[i] as TreeViewWithIcons;
					if(string.Equals(child.HeaderText, checkName, StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Tries the resource name followed by " (1)", " (2)" and so on, and returns the first one
		/// no child uses. Items.Count + 10 candidates guarantee a free one, because each child
		/// holds only one name. Example: with "(1)" and "(3)" taken, i=0 fails and i=1 returns
		/// "(2)". The format prints i+1 as plain digits because it is always positive. Returns null
		/// when nothing is selected, and NewFolder then does nothing.
		/// </summary>
		private string createFolderName(TreeViewWithIcons node)
		{
			if (node != null)
			{
				string result = GetResString("btnNewFolder");
				int count = node.Items.Count + 10;
				int i = 0;
				while (i < count)
				{
					result = GetResString("btnNewFolder") + " (" + string.Format("{0:#;(#);zero}", i + 1) + ")";
					if (!IsFolderNameExist(node, result))
					{
						break;
					}
					i++;
				}
				return result;
			}
			return null;
		}

		private void NewFolder()
		{
			var name = createFolderName(selectedNote);
			if (string.IsNullOrEmpty(name))
			{
				return;
			}
			// cloudPath keeps the created path; RenameFolderName compares against it and sends it
			// as the folder to rename.
			cloudPath = Utility.CombinePath(selectedNote.ServerPath, name);
			addingNote = new TreeViewWithIcons
			{
				HeaderText = name,
				ServerPath = cloudPath,
				FolderPermission = selectedNote.FolderPermission,
				HasChildren = false
			};
			// The node is added before the server call so the tree shows it at once; on failure
			// the callback removes the last child and relies on it still being this node.
			selectedNote.Items.Add(addingNote);
			ShowLoading(WindowBase.GetResString("loopWaitingMsg") + "...");
			AsyncUI.AsyncRun(() =>
			{
				string folerPath = Utility.GetParentPathNormalized(cloudPath);
				string folderName = Utility.GetThisName(cloudPath);
				return APINewFolder(folerPath, folderName, "", "");
			}, (FuncResult<bool> res) =>
			{
				this.HideLoading();
				if (res.Result)
				{
					addingNote.IsExpanded = true;
					addingNote.StartEditing();
					UpdateTextBoxPath(addingNote.ServerPath);
					// With this subscription, edits that raise updateUIEvent lead to a rename
					// request through TreeItemUpdatUINotify.
					addingNote.updateUIEvent += this.TreeItemUpdatUINotify;
					// Selection is posted to the dispatcher instead of being set directly, so it
					// runs in a later pass after the new item is in the tree.
					Avalonia.Threading.Dispatcher.UIThread.Post(() =>
					{
						_treeView.SelectedItem = addingNote;
					}, Avalonia.Threading.DispatcherPriority.Render);
				}
				else
				{
					selectedNote.Items.RemoveAt(selectedNote.Items.Count - 1);
					addingNote = null;
					if (!string.IsNullOrEmpty(res.Description))
					{
						CustomMsgBox.Show(res.Description, this);
					}
				}
			});
		}
		private void TreeItemUpdatUINotify()
		{
			RenameFolderName(addingNote);
		}
		/// <summary>
		/// Rebuilds the node's ServerPath from its parent path and current header. If the result
		/// equals cloudPath, ignoring case, the name has not changed and no request is sent. A
		/// header typed as "Reports" gives a different path, so the folder at cloudPath is renamed
		/// to "Reports".
		/// </summary>
		private void RenameFolderName(TreeViewWithIcons node)
		{
			if (node == null)
			{
				return;
			}
			string newName = node.HeaderText;
			string parentPath = Utility.GetParentPathNormalized(node.ServerPath);
			node.ServerPath = Utility.CombinePath(parentPath, newName);
			if (string.Equals(node.ServerPath, cloudPath, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}
			cloudFolderName = node.HeaderText;
			ShowLoading(WindowBase.GetResString("loopWaitingMsg") + "...");
			AsyncUI.AsyncRun(() =>
			{
				return APIRenameFolder(cloudPath, cloudFolderName, "", "");
			}, (FuncResult<bool> res) =>
			{
				this.HideLoading();
				if (res.Result)
				{
					UpdateTextBoxPath(node.ServerPath);
				}
				else
				{
					try
					{
						// On failure the selected node's last child is taken as the new folder,
						// and its path and header are reset to cloudPath and its name. Any
						// exception here is logged rather than thrown.
						TreeViewWithIcons childNote = selectedNote.Items[selectedNote.Items.Count - 1] as TreeViewWithIcons;
						childNote.ServerPath = cloudPath;
						string folerPath = Utility.GetParentPathNormalized(cloudPath);
						string folderName = Utility.GetThisName(cloudPath);
						childNote.HeaderText = folderName;
						addingNote = null;
						if (!string.IsNullOrEmpty(res.Description))
						{
							CustomMsgBox.Show(res.Description, this);
						}
					}
					catch (Exception ex)
					{
						LogUtil.LogError(ex.Message);
					}
				}
			});
		}

		/// <summary>
		/// Returns null when the file is missing or cannot be read as a bitmap; every exception is
		/// swallowed.
		/// </summary>
		private Bitmap? LoadIconFromPath(string? iconPath)
		{
			try
			{
				if (File.Exists(iconPath))
				{
					using var stream = File.OpenRead(iconPath);
					return new Bitmap(stream);
				}
			}
			catch { }
			return null;
		}

		/// <summary>
		/// Both roots start collapsed with HasChildren set, so expanding either one loads its
		/// listing through treeNode_PropertyChanged.
		/// </summary>
		private void InitTreeRoot(string path)
		{
			var storageNode = new TreeViewWithIcons
			{
				HeaderText = WindowBase.GetResString("MyStorageTreeItem"),
				ServerPath = "\\",
				HasChildren = true
			};
			storageNode.PropertyChanged += treeNode_PropertyChanged;
			storageNode.IsExpanded = false;
			// SelectedPath defaults to the storage root, so OK without any selection returns \.
			currentPath = "\\";
			storageNode.Icon = AvaloniaHelper.LoadBitmap("avares://SharedUI/Assets/Icons/Icon_Storage_Drive.png");
			_textBlockPath.Text = "\\";
			rootItems.Add(storageNode);
			var shareNode = new TreeViewWithIcons
			{
				HeaderText = WindowBase.GetResString("WellaNoShareTreeItem"),
				ServerPath = "\\\\",
				HasChildren = true,
				FolderPermission = 0
			};
			shareNode.PropertyChanged += treeNode_PropertyChanged;
			shareNode.IsExpanded = false;
			shareNode.Icon = AvaloniaHelper.LoadBitmap("avares://SharedUI/Assets/Icons/Icon_Share_Drive.png");
			rootItems.Add(shareNode);

			_treeView.ItemsSource = rootItems;
			// The preconfig resource string as path means no starting folder; any other value
			// starts the initial fetch.
			if(!string.Equals(WindowBase.GetResString("MapDrivePreconfig"), path, StringComparison.OrdinalIgnoreCase))
			{
				bInitCloudPath = true;
				cloudPath = path;
				ShowLoading(WindowBase.GetResString("loopWaitingMsg") + "...");
				AsyncUI.AsyncRun(() =>
				{
					return InitCloudPath(cloudPath);
				}, (IDictionary<string, FuncResult<List<ObjItemBase>>> dictRes) =>
				{
					this.HideLoading();
					// A path starting with two backslashes is expanded under the share root, and
					// any other path under the storage root.
					if(IsSharePath(cloudPath))
					{
						ExpandCloudPathForTree(cloudPath, dictRes, shareNode);
					}
					else
					{
						ExpandCloudPathForTree(cloudPath, dictRes, storageNode);
					}
					// Clearing both values re-enables lazy loading and keeps the starting path out
					// of later create and rename calls.
					cloudPath = null;
					bInitCloudPath = false;
				});
			}
		}

		#endregion
		#region Tree View

		/// <summary>
		/// Only the expansion of a node not yet loaded starts a fetch; treeNode_Expanded sets
		/// IsInit, so collapsing and expanding again does not reload.
		/// </summary>
		private void treeNode_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if(e.PropertyName == "IsExpanded")
			{
				if (sender is TreeViewWithIcons node)
				{
					if(node.IsExpanded && !node.IsInit)
					{
						treeNode_Expanded(node);
					}
				}
			}
		}

		/// <summary>
		/// Walks the prefetched listings in dict along path. It fills each level from its entry,
		/// finds the child whose ServerPath matches the next prefix ignoring case, and expands it.
		/// The walk stops at the first level with no match, and the deepest node reached becomes
		/// the shown path. Keys must be built exactly as InitCloudPath builds them, or lookups miss
		/// and levels stay empty.
		/// </summary>
		private void ExpandCloudPathForTree(string path, IDictionary<string, FuncResult<List<ObjItemBase>>> dict, TreeViewWithIcons node)
		{
			if(node == null || dict == null || string.IsNullOrEmpty(path))
			{
				return;
			}
			// Clearing the HasChildren item before children are added keeps the removal at index 0
			// from hitting a fetched child.
			this.RemoveEmptyNode(node);
			String encodePath = "\\";
			string[] pathItems;
			if (IsSharePath(path))
			{
				encodePath = "\\\\";
				// For a share path such as \\srv\dir, dropping one backslash leaves \srv\dir,
				// which splits into srv and dir under the \\ prefix.
				pathItems = SplitPath(path.Substring(1));
			}
			else
			{
				pathItems = SplitPath(path);
			}
			FuncResult<List<ObjItemBase>>? result = null;
			if (dict.TryGetValue(encodePath, out result))
			{
				if(result.status == 0)
				{
					this.ParsePathList(result, node);
				}
			}
			TreeViewWithIcons expandNode = node;
			// Setting IsExpanded raises PropertyChanged, but treeNode_Expanded returns early while
			// bInitCloudPath is set, so no second fetch happens.
			expandNode.IsExpanded = true;
			TreeViewWithIcons selectedNode = expandNode;
			foreach (string pathItem in pathItems)
			{
				encodePath = System.IO.Path.Combine(encodePath, pathItem);
				expandNode = FindNodeUsingPath(expandNode, encodePath);
				if (expandNode == null)
				{
					break;
				}
				this.RemoveEmptyNode(expandNode);
				selectedNode = expandNode;
				if (dict.TryGetValue(encodePath, out result))
				{
					if (result.status == 0)
					{
						this.ParsePathList(result, expandNode);
					}
				}
				expandNode.IsExpanded = true;
			}
			if(selectedNode != null)
			{
				selectedNode.IsExpanded = true;
				this.UpdateTextBoxPath(selectedNode.ServerPath);
			}
		}

		/// <summary>
		/// Acts only on a node still flagged HasChildren that has at least one item: it drops item
		/// 0 and clears the flag, so it runs once per node.
		/// </summary>
		private void RemoveEmptyNode(TreeViewWithIcons node)
		{
			if(node!= null && node.Items.Count > 0)
			{
				if (node.HasChildren)
				{
					node.Items.RemoveAt(0);
					node.HasChildren = false;
				}
			}
		}

		/// <summary>
		/// Scans only direct children and compares ServerPath ignoring case; returns null when
		/// nothing matches or the inputs are empty.
		/// </summary>
		private TreeViewWithIcons? FindNodeUsingPath(TreeViewWithIcons parentNode, string path)
		{
			if (parentNode == null || string.IsNullOrEmpty(path))
			{
				return null;
			}
			int count = parentNode.Items.Count;
			for (int i = 0; i < count; i++)
			{
				TreeViewWithIcons child = parentNode.Items[i] as TreeViewWithIcons;
				if (string.Equals(child.ServerPath, path, StringComparison.OrdinalIgnoreCase))
				{
					return child;
				}
			}
			return null;
		}
		/// <summary>
		/// Runs on a worker thread and fetches, one blocking request at a time, the listing of the
		/// root and of each longer prefix of path, keyed by that prefix. Returns null for an empty
		/// path or a failed root listing. A failure deeper down ends the loop and keeps the levels
		/// fetched so far, so \a\b gives three keys when every request succeeds.
		/// </summary>
		private static IDictionary<string, FuncResult<List<ObjItemBase>>>? InitCloudPath(string path)
		{
			if(string.IsNullOrEmpty(path))
			{
				return null;
			}
			Dictionary<string, FuncResult<List<ObjItemBase>>> dictRes = new Dictionary<string, FuncResult<List<ObjItemBase>>>();
			string encodePath = "\\";
			var pathItems = Array.Empty<string>();
			if (IsSharePath(path))
			{
				encodePath = "\\\\";
				pathItems = SplitPath(path.Substring(1));
				var objRes = RefreshPath(encodePath);
				if (objRes.status == 0)
				{
					dictRes.Add(encodePath, objRes);
				}
				else
				{
					return null;
				}
			}
			else
			{
				pathItems = SplitPath(path);
				var objRes = RefreshPath(encodePath);
				if (objRes.status == 0)
				{
					dictRes.Add(encodePath, objRes);
				}
				else
				{
					return null;
				}
			}
			foreach (string pathItem in pathItems)
			{
				encodePath = System.IO.Path.Combine(encodePath, pathItem);
				var objRes = RefreshPath(encodePath);
				if (objRes.status == 0)
				{
					dictRes.Add(encodePath, objRes);
				}
				else
				{
					break;
				}
			}
			return dictRes;
		}

		/// <summary>
		/// Splits on backslash and drops empty parts, so leading, trailing and doubled separators
		/// add no entries: \a\\b\ gives a and b.
		/// </summary>
		private static string[] SplitPath(string path)
		{
			string[] splitPath = new string[] { "\\" };
			return path.Split(splitPath, StringSplitOptions.RemoveEmptyEntries);
		}

		private bool IsVailidPath(string path)
		{
			return false;
		}
		/// <summary>
		/// True for a non-empty path that starts with two backslashes, where the IndexOf match is
		/// then at 0. \\srv is a share path; \srv and srv are not.
		/// </summary>
		private static bool IsSharePath(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}
			String strPreStr = "\\\\";

			Int32 nFind = path.IndexOf(strPreStr, 0);

			if ((1 != nFind) && path.StartsWith("\\\\"))
			{
				return true;
			}

			return false;
		}
		/// <summary>
		/// Marks the node loaded before the guard, so nodes expanded during initial setup are not
		/// fetched again on later expansion; ParsePathList fills them from the prefetched listings
		/// instead.
		/// </summary>
		private void treeNode_Expanded(TreeViewWithIcons node)
		{
			this.RemoveEmptyNode(node);
			node.IsInit = true;
			if(bInitCloudPath)
			{
				return;
			}
			// The expanded path is kept apart from cloudPath, which holds the new folder's path
			// until it is renamed.
			string expandedPath = node.ServerPath;
			ShowLoading(WindowBase.GetResString("loopWaitingMsg") + "...");
			AsyncUI.AsyncRun(() =>
			{
				return RefreshPath(expandedPath);
			}, (FuncResult<List<ObjItemBase>> res) =>
			{
				ParsePathList(res, node);
				this.HideLoading();
			});
		}

		/// <summary>
		/// Sends the rename and blocks the calling thread with no timeout until ActionCallback sets
		/// the event, so it has to run off the UI thread, as AsyncUI.AsyncRun provides here. fRet
		/// returns whatever result the callback delivered.
		/// </summary>
		private static FuncResult<bool> APIRenameFolder(string folderPath, string name, string caption, string description)
		{
			ObjItemBase objShared = new ObjItemBase();
			objShared.ObjPath = folderPath;
			objShared.ObjName = name;
			objShared.ObjCaption = caption;
			objShared.ObjDescr = description;

			FuncResult<bool> fRet = new FuncResult<bool>();
			ManualResetEvent mre = new ManualResetEvent(false);

			APIBase<bool> api = new APIRenameFolder(objShared, name);
			var customer = new Customers()
			{
				CustomerID = Singleton<DriveMapping.Code.WebDAVSystem>.Instance.CurrentCustomer.CustomerID,
				SesID = Singleton<DriveMapping.Code.WebDAVSystem>.Instance.SessionID
			};
			// The shared WellaNoSystem customer is set from the current session before each
			// request.
			WellaNoSystem.Instance.Customer = customer;
			api.CurrentUser = customer;
			api.ActionCallback = delegate (FuncResult<bool> frt)
			{
				fRet = frt;
				mre.Set();
			};
			api.SendRequestToServer();
			mre.WaitOne();
			return fRet;
		}

		/// <summary>
		/// Same blocking pattern as APIRenameFolder, sending a create request for name under
		/// folderPath.
		/// </summary>
		private static FuncResult<bool> APINewFolder(string folderPath, string name, string caption, string description)
		{
			ObjItemBase objShared = new ObjItemBase();
			objShared.ObjPath = folderPath;
			objShared.ObjName = name;
			objShared.ObjCaption = caption;
			objShared.ObjDescr = description;

			FuncResult<bool> fRet = new FuncResult<bool>();
			ManualResetEvent mre = new ManualResetEvent(false);

			APIBase<bool> api = new APINewEditFolder(objShared, name);
			var customer = new Customers()
			{
				CustomerID = Singleton<DriveMapping.Code.WebDAVSystem>.Instance.CurrentCustomer.CustomerID,
				SesID = Singleton<DriveMapping.Code.WebDAVSystem>.Instance.SessionID
			};
			WellaNoSystem.Instance.Customer = customer;
			api.CurrentUser = customer;
			api.ActionCallback = delegate (FuncResult<bool> frt)
			{
				fRet = frt;
				mre.Set();
			};
			api.SendRequestToServer();
			mre.WaitOne();
			return fRet;
		}

		/// <summary>
		/// Requests the listing of path and blocks until the callback delivers it; unlike the
		/// folder calls, it sets no customer first.
		/// </summary>
		private static FuncResult<List<ObjItemBase>> RefreshPath(String path)
		{
			DateTime dtStart = DateTime.Now;
			ManualResetEvent mre = new ManualResetEvent(false);
			FuncResult<List<ObjItemBase>> result = new FuncResult<List<ObjItemBase>>();
			APIBase<List<ObjItemBase>> api = new APIGetFileFolderList(path, 0, false, 0, 3000);
			api.ActionCallback = delegate (FuncResult<List<ObjItemBase>> ret)
			{
				result = ret;
				mre.Set();
			};
			api.SendRequestToServer();
			mre.WaitOne();
			var ts = DateTime.Now.Subtract(dtStart);
			return result;
		}

		/// <summary>
		/// Adds one child per listed entry, except an entry whose ObjPath equals the parent's own
		/// path. Each child is flagged HasChildren and hooked to treeNode_PropertyChanged, so it
		/// loads on its first expansion. Nothing is added when the request failed or returned no
		/// list.
		/// </summary>
		private void ParsePathList(FuncResult<List<ObjItemBase>> result, TreeViewWithIcons parentNode)
		{
			if (result.status == 0 && result.ObjValue != null)
			{
				foreach (var res in result.ObjValue)
				{
					var serverPath = res.ObjPath;
					if (parentNode.ServerPath.CompareTo(serverPath) != 0)
					{
						var serverFolderName = res.ObjName;

						var treeItem = new TreeViewWithIcons
						{
							HeaderText = serverFolderName,
							ServerPath = serverPath,
							FolderPermission = res.Permission,
							HasChildren = true
						};
						treeItem.PropertyChanged += treeNode_PropertyChanged;
						
						parentNode.Items.Add(treeItem);
					}
				}
			}
		}
		#endregion
		/// <summary>
		/// Keeps the path label and SelectedPath in step; selection, create, rename and initial
		/// expansion all go through here.
		/// </summary>
		private void UpdateTextBoxPath(string path)
		{
			_textBlockPath.Text = path;
			SelectedPath = path;
		}

		/// <summary>
		/// New Folder needs a FolderPermission of at least 6, so the share root, created with 0,
		/// never allows it.
		/// </summary>
		private void SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count == 0)
			{
				return;
			}
			selectedNote = e.AddedItems[0] as TreeViewWithIcons;
			if (selectedNote == null)
			{
				return;
			}
			UpdateTextBoxPath(selectedNote.ServerPath);
			if(selectedNote.FolderPermission < 6)
			{
				_tbNewFolder.IsEnabled = false;
			}
			else
			{
				_tbNewFolder.IsEnabled = true;
			}
			if (bInitCloudPath)
			{
				return;
			}
			// After a 100 ms pause on a worker thread, a node still flagged HasChildren is
			// expanded, which loads it the first time. selectedNote is read when the callback
			// runs, so if another selection happens during the pause, that node is the one
			// expanded.
			AsyncUI.AsyncRun(() =>
			{
				Thread.Sleep(100);
				return true;
			}, (bool res) =>
			{
				if (selectedNote.HasChildren)
				{
					selectedNote.IsExpanded = true;
				}
			});
		}

		public string SelectedPath
		{
			get => currentPath;
			set => currentPath = value;
		}
		
		/// <summary>
		/// Returns the chosen path when OK closes the dialog with a non-empty SelectedPath. Returns
		/// null otherwise, including after Cancel or when the window is closed.
		/// </summary>
		public static async Task<string?> ShowDialogAsync(Window parentWindow, string path)
		{
			var dlg = new SelectServerPathDialog(path);
			if (await dlg.ShowDialog<bool>(parentWindow) && !string.IsNullOrEmpty(dlg.SelectedPath))
			{
				return dlg.SelectedPath;
			}
			return null;
		}
    }
}
