/*
 * Shows the publish links of one shared file or folder in a grid, with a toggle between a regular
 * URL and a safe URL and a button that copies them to the clipboard. The path constructor stores
 * the path and folder flag, then LoadPublishList looks up the publish record for the current
 * customer and builds one PublishItem holding both URLs. Both URL builders scan the customer's
 * share list for entries open to all members that contain the path. The safe URL also needs an
 * object ID, read from the local database or, failing that, fetched from the server with a
 * blocking request. Closing the window only hides it, unless the Cancel button closed it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.Resources;
using TALRORO.Common.Util;
using WebDAVProxyCore.Data;
using TALRORO.APILibrary.API;
using WebDAV.SQLiteClient;
using TALRORO.WindowsPhoneDataEntities.MOD;
using WindowBase = TALRORO.DriveMapping.Code.WindowBase;

namespace TALRORO.DriveMapping.MainUI.ShellMenu;

public partial class ShowPublishURLWindow : WindowBase
{
	private DataGrid _dataGridPublish;
	private DataGridTextColumn _dataGridColumnUrl;
	private ComboBox _comboBoxFormat;
	private string _path = string.Empty;
	private List<PublishItem> _publishList = new List<PublishItem>();
	private bool _showingRegularURL = true;  // true = Regular URL, false = Safe URL
	/// <summary>
	/// Chooses the shape of the safe URL. The path constructor overwrites it.
	/// </summary>
	private bool _bFolder = true;

	public ShowPublishURLWindow()
	{
		// Keeping this false makes OnClosing hide the window rather than close it.
		_closeWindow = false;
		_enableMin = false;
		InitializeComponent();
	}

	public ShowPublishURLWindow(string path, bool bFolder)
		: this()
	{
		_bFolder = bFolder;
		_path = path;
		// Runs after InitializeComponent (via this()) has found the grid, and after _path and
		// _bFolder are set, because both URL builders read them.
		LoadPublishList();
	}

	private void InitializeComponent()
	{
		AvaloniaXamlLoader.Load(this);
		
		_dataGridPublish = this.FindControl<DataGrid>("DataGrid_Publish");
		if (_dataGridPublish != null && _dataGridPublish.Columns.Count >= 2)
		{
			_dataGridColumnUrl = _dataGridPublish.Columns[1] as DataGridTextColumn;
		}
		
		_comboBoxFormat = this.FindControl<ComboBox>("ComboBox_Format");
		
		// Set format examples
		var htmlLinkFormat = this.FindControl<TextBlock>("TextBlock_HtmlLinkFormat");
		if (htmlLinkFormat != null)
		{
			htmlLinkFormat.Text = "<a href=\"PUBLISH_URL\">ANY_TEXT</a>";
		}
		
		var imgLinkFormat = this.FindControl<TextBlock>("TextBlock_ImgLinkFormat");
		if (imgLinkFormat != null)
		{
			imgLinkFormat.Text = "<img src=\"PUBLISH_URL\"/>";
		}
	}

	private void LoadPublishList()
	{
		// The list holds at most one item, for _path.
		_publishList = new List<PublishItem>();
		
		var publishInfo = DBShareFileWriterHelper.InstanceShareFileWriter.GetPublish(
			_path, Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
		
		// With no publish record the list stays empty and Copy reports that there is nothing to
		// copy.
		if (publishInfo != null)
		{
			string fileName = WebDAVProxyCore.Util.Utility.GetThisName(_path);
			string regularURL = GetPublishRegualrURL(
				Singleton<WebDAVSystem>.Instance.CurrentCustomer.Username,
				_path, _bFolder,
				COPYDATASTRUCT_TYPE_OF_DATA.COPYDATASTRUCT_TYPE_OF_STRING_PUBLISH,
				publishInfo.ShareName);
			
			string safeURL = GetPublishSafeURL(_path, _bFolder);
			
			_publishList.Add(new PublishItem
			{
				FileName = fileName,
				RegularURL = regularURL,
				SafeURL = safeURL,
				DisplayURL = regularURL,
				ShareDetail = publishInfo,
				IsFolder = _bFolder
			});
		}
		
		if (_dataGridPublish != null)
		{
			_dataGridPublish.ItemsSource = _publishList;
		}
	}

	/// <summary>
	/// Treats a path with no extension as a folder, so "docs/a.txt" gives false and "docs/a" gives
	/// true.
	/// </summary>
	private bool IsFolderPath(string path)
	{
		if (string.IsNullOrEmpty(path)) return false;
		string ext = System.IO.Path.GetExtension(path);
		return string.IsNullOrEmpty(ext);
	}

	/// <summary>
	/// Tries the local database first, then the server. Returns null if both fail.
	/// </summary>
	private ObjItemBase GetFolderDetail(string path)
	{
		// Try to get from local database first
		var dBUtil = new DBUtil(Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
		var localResult = dBUtil.GetObjItemByPathSync(path);
		if (localResult != null && localResult.Result && localResult.ObjValue != null)
			return localResult.ObjValue;
		
		// If not found locally, get from API
		var apiResult = APIGetFolderDetailSync(path);
		if (apiResult != null && apiResult.Result)
			return apiResult.ObjValue;
		
		return null;
	}

	private ObjItemBase GetFileDetail(string path)
	{
		// Try to get from local database first
		var dBUtil = new DBUtil(Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
		var localResult = dBUtil.GetObjItemByPathSync(path);
		if (localResult != null && localResult.Result && localResult.ObjValue != null)
			return localResult.ObjValue;
		
		// If not found locally, get from API
		var apiResult = APIGetFileDetailSync(path);
		if (apiResult != null && apiResult.Result)
			return apiResult.ObjValue;
		
		return null;
	}

	/// <summary>
	/// Turns the callback-based request into a blocking call by waiting on the event until the
	/// callback stores the result. The calling thread, here the one running the constructor, waits
	/// for the server's reply.
	/// </summary>
	private FuncResult<ObjItemBase> APIGetFolderDetailSync(string path)
	{
		FuncResult<ObjItemBase> result = new FuncResult<ObjItemBase>();
		System.Threading.ManualResetEvent mre = new System.Threading.ManualResetEvent(false);
		APIBase<ObjItemBase> apiRequest = new APIGetFolderDetail(path);
		apiRequest.ActionCallback = delegate(FuncResult<ObjItemBase> re)
		{
			result = re;
			mre.Set();
		};
		apiRequest.SendRequestToServer();
		mre.WaitOne();
		return result;
	}

	/// <summary>
	/// Same blocking pattern as APIGetFolderDetailSync, but sends a file detail request.
	/// </summary>
	private FuncResult<ObjItemBase> APIGetFileDetailSync(string path)
	{
		FuncResult<ObjItemBase> result = new FuncResult<ObjItemBase>();
		System.Threading.ManualResetEvent mre = new System.Threading.ManualResetEvent(false);
		APIBase<ObjItemBase> apiRequest = new APIGetFileDetail(path);
		apiRequest.ActionCallback = delegate(FuncResult<ObjItemBase> re)
		{
			result = re;
			mre.Set();
		};
		apiRequest.SendRequestToServer();
		mre.WaitOne();
		return result;
	}

	private string GetPublishRegualrURL(string userName, string path, bool bFolder,
		COPYDATASTRUCT_TYPE_OF_DATA type, string shareName)
	{
		string text = "";
		
		List<ShareFileInfo> shareList = DBShareFileWriterHelper.InstanceShareFileWriter.GetShareList(
			Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
		
		// There is no break, so when several shares match, the last matching entry sets the text.
		foreach (ShareFileInfo shareFileInfo in shareList)
		{
			if (String.Compare(shareFileInfo.Users, "ALL_MEMBERS", ignoreCase: true) == 0 &&
				DBShareFileWriterHelper.InstanceShareFileWriter.FindPathNoCaseModern(path, shareFileInfo.ObjPath))
			{
				if (String.Compare(path, shareFileInfo.ObjPath, ignoreCase: true) == 0)
				{
					text = shareFileInfo.ShareName;
				}
				else
				{
					text = WebDAVProxyCore.Util.Utility.CombinePath(shareFileInfo.ShareName,
						WebDAVProxyCore.Util.Utility.SubPath(path, shareFileInfo.ObjPath));
				}
				text = text.Replace("\\", "/");
			}
		}
		
		// The cloud-sync type takes the given share name instead of the scan result.
		// LoadPublishList passes the plain publish type.
		if (type == COPYDATASTRUCT_TYPE_OF_DATA.COPYDATASTRUCT_TYPE_OF_STRING_PUBLISH_CLOUDSYNC)
		{
			text = shareName;
		}
		
		// A share name "Docs" becomes "/Docs", giving host + "/file/df.aspx/publish/" + userName +
		// "/Docs". When text is empty, the URL ends at the user name.
		if (!String.IsNullOrEmpty(text) && !text.StartsWith("/"))
		{
			text = "/" + text;
		}
		
		string publishUrl = APIUtil.api_host + "/file/df.aspx/publish/" + userName + text;
		return publishUrl;
	}

	private string GetPublishSafeURL(string path, bool bFolder)
	{
		long shareID = 0;
		string api_host = APIUtil.api_host;
		long objID = 0;
		string publishUrl = "";
		bool bPublishRoot = false;
		
		List<ShareFileInfo> shareList = DBShareFileWriterHelper.InstanceShareFileWriter.GetShareList(
			Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
		
		// shareID stays 0 if no share matches. An exact path match stops the scan and marks the
		// path as the share root; otherwise the last matching share's ID is kept.
		foreach (ShareFileInfo shareFileInfo in shareList)
		{
			if (String.Compare(shareFileInfo.Users, "ALL_MEMBERS", ignoreCase: true) == 0 &&
				DBShareFileWriterHelper.InstanceShareFileWriter.FindPathNoCaseModern(path, shareFileInfo.ObjPath))
			{
				shareID = shareFileInfo.ShareID;
				if (String.Compare(path, shareFileInfo.ObjPath, ignoreCase: true) == 0)
				{
					bPublishRoot = true;
					break;
				}
			}
		}
		
		// For shareID 12 and objID 345, a root folder gives "/folder/p12.aspx" and a subfolder
		// gives "/folder/p12/0345.aspx". A file named "report.pdf" gives
		// "/file/df.aspx/shareID12/fileID345/345.pdf". If the detail lookup fails, the result is
		// an empty string.
		if (bFolder)
		{
			if (bPublishRoot)
			{
				publishUrl = $"{api_host}/folder/p{shareID}.aspx";
			}
			else
			{
				ObjItemBase folderDetail = GetFolderDetail(path);
				if (folderDetail != null)
				{
					objID = folderDetail.ObjID;
					publishUrl = $"{api_host}/folder/p{shareID}/0{objID}.aspx";
				}
			}
		}
		else
		{
			ObjItemBase fileDetail = GetFileDetail(path);
			if (fileDetail != null)
			{
				objID = fileDetail.ObjID;
				string urlFileName = $"{objID}{System.IO.Path.GetExtension(fileDetail.ObjName)}";
				publishUrl = $"{api_host}/file/df.aspx/shareID{shareID}/fileID{objID}/{urlFileName}";
			}
		}
		
		return publishUrl;
	}

	private string FormatURL(string url, string fileName, int formatIndex)
	{
		// Any index outside 0 to 2, such as -1 when nothing is selected, falls back to the bare
		// URL.
		switch (formatIndex)
		{
			case 0: // URL only
				return url;
			case 1: // <a href="URL">FILE_NAME</a>
				return $"<a href=\"{url}\">{fileName}</a>";
			case 2: // <img src="URL"/>
				return $"<img src=\"{url}\"/>";
			default:
				return url;
		}
	}

	private void Button_Copy_Click(object sender, RoutedEventArgs e)
	{
		var sb = new StringBuilder();
		// Falls back to 0 only when the combo box was not found.
		int formatIndex = _comboBoxFormat?.SelectedIndex ?? 0;
		
		foreach (var item in _publishList)
		{
			// Reads the mode flag rather than DisplayURL. The toggle keeps the two in step.
			string baseUrl = _showingRegularURL ? item.RegularURL : item.SafeURL;
			string formattedUrl = FormatURL(baseUrl, item.FileName, formatIndex);
			sb.AppendLine(formattedUrl);
		}
		
		if (sb.Length > 0)
		{
			// TrimEnd drops the newline added after the last line, so a single URL is copied
			// without one.
			TextCopy.ClipboardService.SetText(sb.ToString().TrimEnd());
			CustomMsgBox.Show("The Publish URL(s) was copied successfully. You can paste it into your other applications.", this, "");
		}
		else
		{
			CustomMsgBox.Show("No publish URLs to copy.", this, "");
		}
	}

	private void Button_ShowRegular_Click(object sender, RoutedEventArgs e)
	{
		// After the flip, the button text names the mode it would switch to next.
		_showingRegularURL = !_showingRegularURL;
		
		if (_showingRegularURL)
		{
			var button = sender as Button;
			if (button != null)
				button.Content = "Show Safe URL";
			
			if (_dataGridColumnUrl != null)
				_dataGridColumnUrl.Header = "Regular Publish URL";
			
			foreach (var item in _publishList)
			{
				item.DisplayURL = item.RegularURL;
			}
		}
		else
		{
			var button = sender as Button;
			if (button != null)
				button.Content = "Show Regular URL";
			
			if (_dataGridColumnUrl != null)
				_dataGridColumnUrl.Header = "Safe Publish URL";
			
			foreach (var item in _publishList)
			{
				item.DisplayURL = item.SafeURL;
			}
		}
		
		// Setting the same list again would not count as a change, so RefreshGrid clears it first
		// to make the grid rebuild its rows and show the new DisplayURL values.
		RefreshGrid();
	}

	private void RefreshGrid()
	{
		if (_dataGridPublish != null)
		{
			_dataGridPublish.ItemsSource = null;
			_dataGridPublish.ItemsSource = _publishList;
		}
	}

	private void Button_Cancel_Click(object sender, RoutedEventArgs e)
	{
		// Lets OnClosing really close the window instead of hiding it.
		_closeWindow = true;
		Close();
	}

	protected override void OnClosing(WindowClosingEventArgs e)
	{
		// The owner is reactivated and the title cleared on every close attempt, including those
		// that only hide the window.
		if (Owner != null)
			Owner.Activate();
		
		Title = "";
		base.OnClosing(e);
		if (!_closeWindow)
		{
			// Cancelling and hiding keeps the window object alive, so only the Cancel button
			// closes it for good.
			e.Cancel = true;
			Hide();
		}
	}
}
