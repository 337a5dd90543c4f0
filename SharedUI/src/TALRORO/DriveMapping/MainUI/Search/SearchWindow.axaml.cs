/*
 * Collects search criteria for a mapped drive, validates them, and runs either a local search
 * through the proxy client or a cloud search through the server API, showing the results in the
 * result list control. Typing, check box and date changes restart an 800 ms debounce timer whose
 * tick runs a local search that reports problems inline, while the Search button runs a cloud
 * search that reports problems in message boxes. Both searches read selectPathNode, the
 * local/cloud path pair that IsValidServerPath resolves during validation. Results are stored in
 * historySearchResult so path or subfolder changes can reuse them without searching again.
 * Searching stays disabled until 800 ms after construction, and closing the window hides it unless
 * _closeWindow is set.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System;
using System.Collections.Generic;
using TALRORO.WindowsPhoneDataEntities.MOD;
using System.IO;
using Avalonia.Threading;
using System.Diagnostics;
using Newtonsoft.Json;
using TALRORO.APILibrary.MOD;
using TALRORO.Common.Util;
using TALRORO.APILibrary.API;
using TALRORO.DriveMapping.Code;
using static TALRORO.Common.Util.StringUtil;
using WebDAVProxyCore.Util;
using WebDAVProxyCore.Command.ClientCommandHelper;
using WebDAVProxyCore.Command;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.Code.WebDAV;
using System.Threading;
using System.Text;
using TALRORO.DriveMapping.Resources;
using System.Linq;
using System.CodeDom;
using WindowBase = TALRORO.DriveMapping.Code.WindowBase;

namespace TALRORO.DriveMapping.MainUI.Search
{
	public partial class SearchWindow : WindowBase
	{
		/// <summary>
		/// Local path paired with its cloud path; set by the path picker or by IsValidServerPath,
		/// and read when building conditions and reloading the result list.
		/// </summary>
		private SelectPathNode selectPathNode = new SelectPathNode();
		/// <summary>
		/// Cache of earlier results keyed by search condition; also holds lastRefreshTime, which
		/// the last-search label shows.
		/// </summary>
		private HistorySearchResult historySearchResult = new HistorySearchResult();
		/// <summary>
		/// Date range copied into the condition when the time filter is checked; setupViews and the
		/// date handlers keep the begin time at midnight and give the end time the current clock
		/// time.
		/// </summary>
		private DateTime filterBeginTime;
		private DateTime filterEndTime;
		/// <summary>
		/// Created on the first Browse click and reused after that, so its closing handler is
		/// subscribed only once.
		/// </summary>
		private SelectSearchPathWindow? selectPathWindow;
		private DateTime minDatePickerTime = new DateTime(1971, 1, 1);
		/// <summary>
		/// Debounce timer: each change calls Stop then Start, so the tick, and with it a local
		/// search, fires only 800 ms after the last change.
		/// </summary>
		private DispatcherTimer _searchTimer;
		/// <summary>
		/// Started when a local search begins; if the search is still running when it ticks 2 s
		/// later, the loading dialog appears. The result callback stops it.
		/// </summary>
		private DispatcherTimer _localLoopTimer;

		/// <summary>
		/// Set before the condition is built (true for local, false for cloud);
		/// GetUserSettingCondition turns it into IsCloudSearch.
		/// </summary>
		bool bLocalSearch = false;
		/// <summary>
		/// Stays false for the first 800 ms. Until then StartSearchTimeEvent and SwitchSearch do
		/// nothing and GetUserSettingCondition returns null, so change events raised while
		/// setupViews fills the pickers do not start searches.
		/// </summary>
		bool bFinishedInitUI = false;
		bool bStartDatePickerLoadedEvent = false;
		bool bEndDatePickerLoadedEvent = false;


		/// <summary>
		/// Win32 window-style calls used only by ModifyWindow_Loaded to clear the minimize button
		/// bit.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

		// Window style constants
		private const int GWL_STYLE = -16;
		/// <summary>
		/// Style bit for the minimize button; ModifyWindow_Loaded clears it and leaves every other
		/// bit of the style unchanged.
		/// </summary>
		private const int WS_MINIMIZEBOX = 0x00020000;

		public SearchWindow()
		{
			// With _closeWindow false, OnClosing cancels the close and hides the window instead.
			_closeWindow = false;
			_enableMin = false;
			_bSupportResizeWindow = true;
			InitializeComponent();
			// Must run after InitializeComponent, because it uses the control fields that
			// InitializeComponent fills.
			setupViews();

			// One-shot gate timer: the first tick stops the timer and then enables searching.
			DispatcherTimer initDelayTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(800) };
			initDelayTimer.Tick += (sender, e) =>
			{
				initDelayTimer.Stop();
				bFinishedInitUI = true;
			};
			initDelayTimer.Start();


			// Handled on Loaded because a native handle is only available once the window exists
			// on screen.
			this.Loaded += ModifyWindow_Loaded;
		}

		/// <summary>
		/// Loads the XAML and binds each named control to its field; the string names must match
		/// the XAML names exactly or the field is left null.
		/// </summary>
		private void InitializeComponent()
		{
			AvaloniaXamlLoader.Load(this);
			startDatePicker = this.FindControl<CalendarDatePicker>("startDatePicker");
			endDatePicker = this.FindControl<CalendarDatePicker>("endDatePicker");
			TextBox_searchContent = this.FindControl<TextBox>("TextBox_searchContent");
			placeholderTextBox = this.FindControl<TextBlock>("placeholderTextBox");
			ListView_result = this.FindControl<SearchResultUserControl>("ListView_result");
			textBlock_searchPath = this.FindControl<TextBox>("textBlock_searchPath");
			label_lastSearchTime = this.FindControl<Label>("label_lastSearchTime");
			label_searchCount = this.FindControl<Label>("label_searchCount");
			label_searchType = this.FindControl<Label>("label_searchType");
			subscriptionFullTextLabl = this.FindControl<Label>("subscriptionFullTextLabl");
			errorSearchCriteriaTextBlock = this.FindControl<TextBlock>("errorSearchCriteriaTextBlock");
			TextBox_searchName = this.FindControl<TextBox>("TextBox_searchName");
			CheckBox_size = this.FindControl<CheckBox>("CheckBox_size");
			CheckBox_time = this.FindControl<CheckBox>("CheckBox_time");
			CheckBox_IncludeSubFolder = this.FindControl<CheckBox>("CheckBox_IncludeSubFolder");
			textBox_filterBeginSize = this.FindControl<TextBox>("textBox_filterBeginSize");
			textBox_filterEndSize = this.FindControl<TextBox>("textBox_filterEndSize");
			btnSearch = this.FindControl<Button>("btnSearch");
		}

		/// <summary>
		/// Does nothing when there is no platform handle or the handle is zero, and swallows any
		/// exception from the Win32 calls so the window still opens.
		/// </summary>
		private void ModifyWindow_Loaded(object? sender, RoutedEventArgs e)
		{
			// remove minimize button at run time.
		    var platformHandle = this.TryGetPlatformHandle();
		    if (platformHandle != null)
		    {
		        IntPtr hwnd = platformHandle.Handle;
		        if (hwnd != IntPtr.Zero)
		        {
		            try
		            {
		                // Get current window style
		                int style = GetWindowLong(hwnd, GWL_STYLE);
		                
		                // Remove minimize button by clearing the minimize button bit
				        style &= ~WS_MINIMIZEBOX;
		                
		                // Set the new window style
		                SetWindowLong(hwnd, GWL_STYLE, style);
		            }
		            catch
		            {
		            }
		        }
		    }
		}
		/// <summary>
		/// Sets the default range from the start of today to now; for example, at 14:30 the begin
		/// time is today at 00:00 and the end time is today at 14:30.
		/// </summary>
		private void setupViews()
		{
			DateTime currentDateTime = DateTime.Now;
			filterBeginTime = new DateTime(currentDateTime.Year, currentDateTime.Month, currentDateTime.Day, 0, 0, 0);
			startDatePicker.SelectedDate = filterBeginTime;
			filterEndTime = DateTime.Now;
			endDatePicker.SelectedDate = filterEndTime;

			// Shows the subscription link only when the server does not support full-text search.
			CreateSubscriptionFullTextHyperlink();

			// The content box is shown and enabled only when full-text search is supported;
			// otherwise its placeholder stays visible.
			if (TALRORO.Common.Util.Singleton<WebDAVSystem>.Instance.IsSupportFullTextSearch == true)
			{
				TextBox_searchContent.IsVisible = true;
				TextBox_searchContent.IsEnabled = true;
				placeholderTextBox.IsVisible = false;
			}

			_searchTimer = new DispatcherTimer();
			_searchTimer.Interval = TimeSpan.FromMilliseconds(800);
			_searchTimer.Tick += SearchTimer_Tick;

			// The result control raises these events for its own long operations; they reuse this
			// window's loading dialog and count label.
			ListView_result.OnShowLoopDlgEvent += delegate { ShowLoading(ResManager.GetResString("loopWaitingMsg") + "...", true, null, false); };
			ListView_result.OnHideLoopDlgEvent += delegate { HideLoading(); };
			ListView_result.UpdateItemsCountEvent += delegate { UpdateResultCount(); };

			// Runs after the timers and events above are set up; the path text change it causes is
			// ignored because the init gate is still closed.
			SetSearchDefaultPath();

			//to support local slow search, get a loop dialog tip 
			_localLoopTimer = new DispatcherTimer();
			_localLoopTimer.Interval = TimeSpan.FromMilliseconds(2000);
			_localLoopTimer.Tick += LocalLoopTimer_Tick;
		}

		/// <summary>
		/// Uses only the first mapped drive. If there are no drives (a null or empty list), the
		/// path box is left unchanged.
		/// </summary>
		private void SetSearchDefaultPath()
		{
			List<Code.WebDAV.DirInfo>? listDirs = MapPathConversionHelper.GetMappedDrives();
			if (listDirs == null)
			{
				return;
			}

			foreach (var dirInfo in listDirs)
			{
				var drivePath = MapPathConversionHelper.GetDrivePathFromDriveLetter(dirInfo.driveLetter);

				SetSearchPath(drivePath);

				break;
			}
		}

		public void SetSearchPath(string path)
		{
			textBlock_searchPath.Text = path;
		}

		/// <summary>
		/// Passes logoff cleanup on to the picker window and the result list, skipping either one
		/// if it does not exist.
		/// </summary>
		public void clearAllAfterLogoff()
		{
			if (this.selectPathWindow != null)
			{
				this.selectPathWindow.clearAllAfterLogoff();
			}

			if (this.ListView_result != null)
			{
				this.ListView_result.clearAllAfterLogoff();
			}
		}

		/// <summary>
		/// When full-text search is supported, the label is hidden and keeps no text.
		/// </summary>
		private void CreateSubscriptionFullTextHyperlink()
		{
			if (TALRORO.Common.Util.Singleton<WebDAVSystem>.Instance.IsSupportFullTextSearch == true)
			{
				subscriptionFullTextLabl.IsVisible = false;
				return;
			}

			string strHyperlink = TALRORO.DriveMapping.Code.ResManager.GetResString("SubscriptionFullTextSearch");
			subscriptionFullTextLabl.Content = strHyperlink;
		}

		/// <summary>
		/// Builds an autologon request that carries the current session ID and the target feature
		/// page, then opens it in the browser.
		/// </summary>
		private void SubscriptionFullTextHyperlink_RequestNavigate(object sender, PointerPressedEventArgs e)
		{
			string relativeUrl = "/features/fulltextsearch.aspx?srcID=394500&refID=46162";
			string requestUrl = $"{TALRORO.Common.WellaNoSystem.Instance.UrlBase}/secure/autologon.aspx?sesID={TALRORO.Common.Util.Singleton<WebDAVSystem>.Instance.SessionID}&gotoURL={relativeUrl}";
			OpenUrl(requestUrl);
		}


		/// <summary>
		/// UseShellExecute makes the OS open the URL with the default browser; any failure is
		/// ignored.
		/// </summary>
		private static void OpenUrl(string url)
		{
			try
			{
				// Use default browser
				Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
			}
			catch
			{
				// no need to notify user.
			}
		}

		/// <summary>
		/// On the first click, creates the picker with the current path text. Later clicks refresh
		/// its drive list from the current text and show it again.
		/// </summary>
		private void Btn_BrowserClick(object sender, RoutedEventArgs e)
		{
			if (selectPathWindow == null)
			{
				selectPathWindow = new SelectSearchPathWindow(textBlock_searchPath.Text);
				// Subscribe to the WindowClosingEvent
				selectPathWindow.WindowClosing += SelectSearchPathWindow_WindowClosing;
				selectPathWindow.Show(this);
			}
			else
			{
				selectPathWindow.UpdateDrives(textBlock_searchPath.Text);
				selectPathWindow.Show(this);
			}
		}

		/// <summary>
		/// Uses the picker's node only if it has a cloud path; otherwise the current path and
		/// results stay as they are.
		/// </summary>
		private void SelectSearchPathWindow_WindowClosing(object? sender, EventArgs e)
		{
			SelectPathNode newPathNode = selectPathWindow.selectPathNode;
			// valid path
			if (!string.IsNullOrEmpty(newPathNode.CloudPath))
			{
				selectPathNode = newPathNode;
				// and is different from his last one
				var currentPath = textBlock_searchPath.Text;	//get the latest path
				// Compared before the text is replaced below; afterwards the two would always
				// match. A different path either restores cached results for it or clears the list
				// and the time label.
				if (string.Compare(currentPath, newPathNode.LocalPath, true) != 0)
				{
					if (historySearchResult.IsMatchPath(newPathNode.CloudPath))
					{
						LoadListFromHistory();
					}
					else
					{
						ShowLastSearchTime(false);
						ListView_result.ClearWithDifferentPath();
					}
				}
				textBlock_searchPath.Text = newPathNode.LocalPath;

			}
			textBlock_searchPath.Focus();
		}

		private void UpdateErrorSearchCriteriaTextBlock(string msg)
		{
			// An empty message hides the block, so passing "" clears any shown error.
			errorSearchCriteriaTextBlock.IsVisible = (string.IsNullOrEmpty(msg)) ? false : true;
			errorSearchCriteriaTextBlock.Text = msg;
		}

		/// <summary>
		/// Runs the checks in a fixed order and returns false on the first failure. Auto searches
		/// show the message inline; explicit searches show a message box. Side effect:
		/// IsValidServerPath may update selectPathNode.
		/// </summary>
		private bool IsValidSearchCondition(bool bAutoSearch = true)
		{
			// If name and content are both not filled, be sure date is not unlimited
			if (string.IsNullOrEmpty(TextBox_searchName.Text)
				&& string.IsNullOrEmpty(TextBox_searchContent.Text))
			{
				// Only an explicit false counts as unchecked here; with neither name nor content,
				// at least one filter must be on.
				if (CheckBox_size.IsChecked == false
					&& CheckBox_time.IsChecked == false)
				{
					// if not auto search, not show message
					if (bAutoSearch)
					{
						UpdateErrorSearchCriteriaTextBlock(ResManager.GetResString("StringSelSearchContion"));
					}
					else
					{
						CustomMsgBox.Show(ResManager.GetResString("StringSelSearchContion"), this, "");
					}
					return false;
				}
			}

			// Check if a path has been chosen
			if (string.IsNullOrWhiteSpace(textBlock_searchPath.Text))
			{
				// if not auto search, not show message
				if (bAutoSearch)
				{
					UpdateErrorSearchCriteriaTextBlock(ResManager.GetResString("SelectPathToSearchTitle"));
				}
				else
				{
					CustomMsgBox.Show(ResManager.GetResString("SelectPathToSearchTitle"), this, "");
				}
				return false;
			}

			// If user not entered a size range, just return
			if (CheckBox_size.IsChecked == true)
			{
				// The size filter needs both bounds to be filled in.
				if (string.IsNullOrEmpty(textBox_filterBeginSize.Text)
					|| string.IsNullOrEmpty(textBox_filterEndSize.Text))
				{
					// if not auto search, not show message
					if (bAutoSearch)
					{
						UpdateErrorSearchCriteriaTextBlock(ResManager.GetResString("SetSizeFilter"));
					}
					else
					{
						CustomMsgBox.Show(ResManager.GetResString("SetSizeFilter"), this, "");
					}
					return false;
				}

				int nMinSize = StringUtil.StrToInt(textBox_filterBeginSize.Text);
				int nMaxSize = StringUtil.StrToInt(textBox_filterEndSize.Text);
				// A maximum of 0 (for example "0", or text that parses to 0) is rejected.
				if (nMaxSize == 0)
				{
					// if not auto search, not show message
					if (bAutoSearch)
					{
						UpdateErrorSearchCriteriaTextBlock(ResManager.GetResString("InvalisMaxiSize"));
					}
					else
					{
						CustomMsgBox.Show(ResManager.GetResString("InvalisMaxiSize"), this, "");
					}
					return false;
				}

				// The minimum must be strictly smaller: 5 and 5 is rejected, 5 and 6 passes.
				if (nMaxSize <= nMinSize)
				{
					// if not auto search, not show message
					if (bAutoSearch)
					{
						UpdateErrorSearchCriteriaTextBlock(ResManager.GetResString("SearchSizeInvalid"));
					}
					else
					{
						CustomMsgBox.Show(ResManager.GetResString("SearchSizeInvalid"), this, "");
					}
					return false;
				}
			}

			// Check if valid path
			if (!IsValidServerPath())	// check with cloud path
			{
				// if not auto search, not show message
				if (bAutoSearch)
				{
					// Reached when the path text cannot be mapped to a cloud path; this must
					// succeed before a search because both searches read selectPathNode.
					UpdateErrorSearchCriteriaTextBlock(ResManager.GetResString("InvalidSearchPathInMappedDrive"));
				}
				else
				{
					CustomMsgBox.Show(ResManager.GetResString("InvalidSearchPathInMappedDrive"), this, "");
				}
				return false;
			}
			else if (!IsValidSearchPath(textBlock_searchPath.Text))	//check with drive path
			{
				// if not auto search, not show message
				if (bAutoSearch)
				{
					// The same message covers a local path that fails the syntax checks in
					// IsValidSearchPath.
					UpdateErrorSearchCriteriaTextBlock(ResManager.GetResString("InvalidSearchPathInMappedDrive"));
				}
				else
				{
					CustomMsgBox.Show(ResManager.GetResString("InvalidSearchPathInMappedDrive"), this, "");
				}
				return false;
			}

			// Here list the limitations of user search.
			if (!bAutoSearch)	// we must make sure search is invoked by explicit click search button, not by auto search-timeout.
			{
				// Root cloud path cannot be searched.
				if (selectPathNode.CloudPath == @"\\")
				{
					// Only explicit searches refuse the virtual root and virtual share folders;
					// auto searches let them through.
					CustomMsgBox.Show(ResManager.GetResString("VirtualRootCannotSearch"), this, "");
					return false;
				}

				// Special virtual shared folder cannot be searched
				if (MapPathConversionHelper.IsVirtualFolder(selectPathNode.CloudPath))
				{
					CustomMsgBox.Show(ResManager.GetResString("VirtualShareNameCannotSearch"), this, "");
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// If the cached node does not match the path text (compared case-insensitively) or has no
		/// cloud path, scans the mapped drives. The first drive whose path occurs in the text
		/// supplies the cloud path, extended by the sub path when there is one. Returns false when
		/// there are no drives or no drive matches.
		/// </summary>
		private bool IsValidServerPath()
		{
			var currentPath = textBlock_searchPath.Text;
			if (!string.Equals(selectPathNode.LocalPath, currentPath, StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(selectPathNode.CloudPath))
			{
				var listDirs = MapPathConversionHelper.GetMappedDrives();
				if (listDirs == null)
				{
					return false;
				}

				foreach (var dirInfo in listDirs)
				{
					var drivePath = MapPathConversionHelper.GetDrivePathFromDriveLetter(dirInfo.driveLetter);
					// IndexOf finds the drive path anywhere in the text. For example, text
					// "Z:\Docs" with drive path "Z:\" gives the drive's real cloud path combined
					// with the sub path taken from the text.
					if (currentPath.IndexOf(drivePath, StringComparison.OrdinalIgnoreCase) != -1)
					{
						var subPath = Utility.SubPath(currentPath, drivePath);
						var cloudPath = MapPathConversionHelper.ConvertMappedCloudPathToRealCloudPath(dirInfo.cloudPath);
						if (!string.IsNullOrEmpty(subPath))
						{
							selectPathNode.CloudPath = MapPathConversionHelper.CombineCloudPath(cloudPath, subPath);
						}
						else
						{
							selectPathNode.CloudPath = cloudPath;
						}
						selectPathNode.LocalPath = currentPath;
						return true;
					}
					else if (currentPath.Length == 2 && drivePath.IndexOf(currentPath, StringComparison.OrdinalIgnoreCase) != -1)
					{
						var cloudPath = MapPathConversionHelper.ConvertMappedCloudPathToRealCloudPath(dirInfo.cloudPath);
						selectPathNode.CloudPath = cloudPath;
						selectPathNode.LocalPath = currentPath + '\\';
						return true;
					}
				}
			}
			else if (string.Equals(selectPathNode.LocalPath, currentPath, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(selectPathNode.CloudPath))
			{
				// Exactly the case where the cached node already matches the text and has a cloud
				// path, so no scan is needed.
				return true;
			}
			return false;
		}

		/// <summary>
		/// Syntax checks only: no invalid characters, no double backslash anywhere, and either a
		/// bare "X:" or a rooted path.
		/// </summary>
		private bool IsValidSearchPath(string path)
		{
			if (string.IsNullOrWhiteSpace(path))
			{
				return false;
			}

			// Check for invalid characters
			char[] invalidChars = Path.GetInvalidPathChars();
			foreach (char c in invalidChars)
			{
				if (path.Contains(c))
				{
					return false;
				}
			}

			// Avoid UNC paths
			if (path.Contains(@"\\"))
			{
				return false;
			}

			// Validate root drive path.
			if (path.Length == 2 && path[1] == ':')
			{
				return true;
			}

			// Check for absolute paths. A drive path ("X:\...", as GetDrivePathFromDriveLetter
			// builds it) counts as one on every system, not only where .NET roots it.
			return Path.IsPathRooted(path) || (path.Length > 2 && path[1] == ':' && (path[2] == '\\' || path[2] == '/'));
		}

		private void BtnSearch_Click(object sender, RoutedEventArgs e)
		{
			// The button runs a cloud search with message-box validation.
			SwitchSearch(false);
		}

		private void StartSearchTimeEvent()
		{
			if (bFinishedInitUI == false)
			{
				return;
			}
			// Clears the old error, because the pending search will validate again.
			UpdateErrorSearchCriteriaTextBlock("");

			_searchTimer.Stop();
			// Restarting resets the countdown: with changes at 0, 500 and 900 ms, the tick fires
			// at about 1700 ms.
			_searchTimer.Start();
		}

		private void SwitchSearch(bool bAutoSearch = true)
		{
			if (bFinishedInitUI == false)
			{
				return;
			}
			UpdateErrorSearchCriteriaTextBlock("");

			if (bAutoSearch)
			{
				// Auto (debounced or Enter) searches go to the local proxy; explicit searches go
				// to the cloud.
				GetLocalSearchList(bAutoSearch);
			}
			else if(!bAutoSearch)
			{
				GetCloudSearchList(bAutoSearch);
			}
		}

		/// <summary>
		/// Sends the conditions as an HTML body to the proxy client for the selected local path,
		/// then parses the reply on a background thread. Success needs RETURN_STATUS "0" and a
		/// non-empty RETURN_TOTAL. Any other reply becomes an empty list with status 0, which
		/// ParsePathList still shows as zero results.
		/// </summary>
		private void GetLocalSearchList(bool bAutoSearch = true)
		{
			_searchTimer.Stop();
			bLocalSearch = true; // default use 'true' 

			if (!IsValidSearchCondition(bAutoSearch))
			{
				return;
			}
			// Started only after validation passes, so a rejected search never shows the loading
			// dialog.
			_localLoopTimer.Start();

			var conditionInfo = GetUserSettingCondition();
			AsyncUI.AsyncRun(() =>
            {
                var html = new StringBuilder();
                html.AppendLine("<HTML>");
                html.AppendLine("<body>");
                html.AppendLine(conditionInfo.ToHtmlBody());
                html.AppendLine("</body>");
                html.AppendLine("</HTML>");

				// Reads selectPathNode from the worker thread; IsValidServerPath updated it during
				// validation just before.
				string proxyString = Code.WebDAV.ProxyServer.ConvertExplorerPathToProxyPath(selectPathNode.LocalPath);
                var mapPathTuple = Code.WebDAV.ProxyServer.GetHostWithLocalPath(selectPathNode.LocalPath);
                var ret = Code.WebDAV.ProxyServer.TryToSendMsgToProxyClientSearch(proxyString, mapPathTuple.Item1, mapPathTuple.Item2, html.ToString());
                if (!string.IsNullOrEmpty(ret))
                {
                    var parseHtml = new ParseCommandHtmlString("RETURN_");
                    parseHtml.ParseHtmlString(ret);
                    var status = parseHtml.GetValue("RETURN_STATUS", 0);
                    if (!string.IsNullOrEmpty(status) && status == "0")
                    {
                        var total = parseHtml.GetValue("RETURN_TOTAL", 0); // the returned search count;
                        if (!string.IsNullOrEmpty(total))
                        {
                            // RETURN_TOTAL at index 0 is the number of result rows that
                            // ParseLocalSearch reads.
                            int nCount = StringUtil.StrToInt(total);
                            return ParseLocalSearch(nCount, parseHtml);
                        }
                    }
                }

                var res = new FuncResult<List<SearchResultInfo>>();
                res.Result = false;
                res.status = 0;
                var list = new List<SearchResultInfo>();
                res.ObjValue = list;
                return res;

            },
			(FuncResult<List<SearchResultInfo>> result) =>
            {
                // Stopping the timer first keeps the dialog from appearing after the results
                // arrive; HideLoading closes it if it was already shown.
                _localLoopTimer.Stop();
				ParsePathList(result, conditionInfo);
				HideLoading();
            });
			
		}

		/// <summary>
		/// Shows the loading dialog at once instead of waiting for a timer; on a validation failure
		/// it returns focus to the path box.
		/// </summary>
		private void GetCloudSearchList(bool bAutoSearch = true)
		{
			_searchTimer.Stop();
			bLocalSearch = false;

			if (!IsValidSearchCondition(bAutoSearch))
			{
				textBlock_searchPath.Focus();
				return;
			}
			ShowLoading(ResManager.GetResString("loopWaitingMsg") + "...", true, null, false);

			var conditionInfo = GetUserSettingCondition();
			AsyncUI.AsyncRun(() => // doLongtimeWork
			{
				return GetSearchList(conditionInfo);

			},
			 (FuncResult<List<SearchResultInfo>> result) => // doUpdateUI
			 {
				 ParsePathList(result, conditionInfo, true);
				 HideLoading();
				 textBlock_searchPath.Focus();
			 });
		}

		/// <summary>
		/// Runs on the worker thread and blocks it on the event until the API callback stores its
		/// result. WaitOne has no timeout, so it returns only after the callback has run.
		/// </summary>
		private static FuncResult<List<SearchResultInfo>> GetSearchList(SearchConditionInfo conditionInfo)
		{
			DateTime t = DateTime.Now;
			ManualResetEvent mre = new ManualResetEvent(false);
			FuncResult<List<SearchResultInfo>> result = new FuncResult<List<SearchResultInfo>>();
			APIBase<List<SearchResultInfo>> albumList = new APIGetSearchResultList(conditionInfo);
			albumList.ActionCallback = (FuncResult<List<SearchResultInfo>> ret) =>
			{
				result = ret;
				mre.Set();
			};
			albumList.SendRequestToServer();
			mre.WaitOne();
			TimeSpan span = DateTime.Now.Subtract(t);
			return result;
		}

		/// <summary>
		/// Only status 0 updates the type label, the history, the list, the count and the refresh
		/// time; any other status just clears the error text.
		/// </summary>
		private void ParsePathList(FuncResult<List<SearchResultInfo>> result, SearchConditionInfo conditionInfo, bool bCloud = false)
		{
			// Update history before clean error msg.
			UpdateErrorSearchCriteriaTextBlock("");

			// parse cloud search
			if (result.status == 0)
			{
				if (bCloud)
				{
					label_searchType.Content = ResManager.GetResString("CloudSearchResults");
				}
				else
				{
					label_searchType.Content = ResManager.GetResString("LocalSearchResults");
				}

				// Set before storing so the history entry records whether it came from the cloud
				// or the local search.
				conditionInfo.IsCloudSearch = bCloud;
				historySearchResult.Update(conditionInfo, result.ObjValue);
				bool bIncludeSubFolder = false;
				if (CheckBox_IncludeSubFolder.IsChecked == true)
					bIncludeSubFolder = true;
				// The subfolder flag is read from the check box when the results arrive.
				ListView_result.Reload(result.ObjValue, selectPathNode.CloudPath, selectPathNode.LocalPath, bIncludeSubFolder, bCloud);
				UpdateLabelCount(ListView_result.GetItmesCount());
				SetLastRefreshTime(selectPathNode.LocalPath, bCloud);
				ShowLastSearchTime(true);   // show the last search results time 
			}
		}

		/// <summary>
		/// show the last search results time 
		/// </summary>
		/// <param name="bShow"></param>
		private void ShowLastSearchTime(bool bShow = false)
		{
			// "hh" with "tt" gives 12-hour time with the culture's AM/PM marker, so 14:05:09 shows
			// as 02:05:09 PM inside the parentheses.
			var timeString = historySearchResult.lastRefreshTime.ToString("(yyyy-MM-dd hh:mm:ss tt)");
			if (bShow)
			{
				label_lastSearchTime.Content = timeString;
			}
			else
			{
				label_lastSearchTime.Content = "";
			}
		}

		private void UpdateLabelCount(int count)
		{
			string strFormat = ResManager.GetResString("SearchCount");
			// The count is substituted into the localized format string.
			label_searchCount.Content = string.Format(strFormat, count);
		}

		private void UpdateResultCount()
		{
			// Called through the result control's count-update event.
			int count = ListView_result.GetValidCount();

			UpdateLabelCount(count);
		}

		private void BtnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Activates the owner window and clears the title first. Unless _closeWindow is set, the
		/// close is cancelled and the window is hidden, so this instance keeps its history and
		/// picker for the next time it is shown.
		/// </summary>
		protected override void OnClosing(WindowClosingEventArgs e)
		{
			if (Owner != null)
			{
				Owner.Activate();
			}

			base.Title = "";

			// Call base.OnClosing(e) to perform default behavior
			base.OnClosing(e);

			if (!_closeWindow)
			{
				e.Cancel = true;
				Hide();
			}


		}

		private void SearchPathTextBox_TextChanged(object? sender, TextChangedEventArgs e)
		{
			StartSearchTimeEvent();
		}

		private void SearchNameTextBox_TextChanged(object? sender, TextChangedEventArgs e)
		{
			StartSearchTimeEvent();
		}

		private void SearchTimer_Tick(object? sender, EventArgs e)
		{
			// Stopped so each debounce period runs at most one search.
			_searchTimer.Stop();
			SwitchSearch();
		}

		/// <summary>
		/// if the result list takes long time, show a loading dialog to keep user  waiting.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void LocalLoopTimer_Tick(object? sender, EventArgs e)
		{
			_localLoopTimer.Stop();
			ShowLoading(ResManager.GetResString("loopWaitingMsg") + "...", true, null, false);
		}

		/// <summary>
		/// Enter skips the debounce and runs an auto (local) search right away, with errors shown
		/// inline.
		/// </summary>
		private void Window_KeyDown(object? sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				_searchTimer.Stop();
				SwitchSearch();
			}
		}

		/// <summary>
		/// For cloud results the time is now. For local results it is the directory's last write
		/// time if the directory exists, otherwise now; on an exception it logs and uses now.
		/// </summary>
		private void SetLastRefreshTime(string path, bool bCloud)
		{
			if (bCloud)
			{
				historySearchResult.lastRefreshTime = DateTime.Now;
				return;
			}

			try{
				string localPath = path;
				if(Directory.Exists(localPath)){
					DirectoryInfo info = new DirectoryInfo(localPath);
					DateTime modifyDate = info.LastWriteTime; // `LastWriteTime` 表示目录上次被修改的时间
					historySearchResult.lastRefreshTime = modifyDate;
				}
				else
				{
					historySearchResult.lastRefreshTime = DateTime.Now;
				}
			}catch(Exception ex){
				historySearchResult.lastRefreshTime = DateTime.Now;
				LogUtil.LogError("[SearchWindow] - Path: " + path + ", ex:" + ex.Message);
			}
		}

		/// <summary>
		/// Returns null until the init gate opens. Without full-text support it empties the content
		/// box, so the condition never carries content text.
		/// </summary>
		private SearchConditionInfo GetUserSettingCondition()
		{
			if (bFinishedInitUI == false)
			{
				// this case cannot occur, for safe we set code here;
				return null;
			}
			SearchConditionInfo conditionInfo = new SearchConditionInfo();
			conditionInfo.SearchName = TextBox_searchName.Text;
			if (TALRORO.Common.Util.Singleton<WebDAVSystem>.Instance.IsSupportFullTextSearch == false)
			{
				TextBox_searchContent.Text = "";
			}
			conditionInfo.StrSearchContext = TextBox_searchContent.Text;
			conditionInfo.SearchFolderPath = selectPathNode.CloudPath;

			if (CheckBox_size.IsChecked == true)
			{
				conditionInfo.MinSize = StringUtil.StrToInt(textBox_filterBeginSize.Text) * 1024;
				// The size boxes are in KB: min 2 and max 10 give MinSize 2048 and MaxSize
				// 10*1024+1000 = 11240.
				conditionInfo.MaxSize = StringUtil.StrToInt(textBox_filterEndSize.Text) * 1024 + 1000;
				conditionInfo.IsFilterSize = true;
			}
			else
			{
				conditionInfo.IsFilterSize = false;
			}

			if (CheckBox_time.IsChecked == true)
			{
				conditionInfo.ModifyTimeStart = filterBeginTime;
				conditionInfo.ModifyTimeEnd = filterEndTime;
				conditionInfo.IsFilterTime = true;
			}
			else
			{
				conditionInfo.IsFilterTime = false;
			}

			if (CheckBox_IncludeSubFolder.IsChecked == true)
			{
				conditionInfo.IsIncludeSubFolders = true;
			}
			else
			{
				conditionInfo.IsIncludeSubFolders = false;
			}

			// Relies on bLocalSearch having been set by the search that called this.
			conditionInfo.IsCloudSearch = !bLocalSearch;
			return conditionInfo;
		}

		/// <summary>
		/// Reads row i of each RETURN_ key for each of count rows. The finally block adds an item
		/// even when parsing throws partway through, so the list always holds count entries, some
		/// possibly only partly filled.
		/// </summary>
		private FuncResult<List<SearchResultInfo>> ParseLocalSearch(int count, ParseCommandHtmlString parseHtml)
		{
			var res = new FuncResult<List<SearchResultInfo>>();
			res.Result = true;
			res.status = 0;
			var list = new List<SearchResultInfo>();
			for (int i = 0; i < count; i++)
			{
                var item = new SearchResultInfo();
                try
                {
                    item.ITotal = StringUtil.StrToInt(parseHtml.GetValue("RETURN_TOTAL", i));
					item.ObjID = StringUtil.StrToInt(parseHtml.GetValue("RETURN_OBJID", i));
					item.ObjName = parseHtml.GetValue("RETURN_OBJNAME", i);
					item.ObjPath = parseHtml.GetValue("RETURN_OBJPATH", i);
					var strObjType = parseHtml.GetValue("RETURN_OBJTYPE", i);
					// Only "1" marks a file; any other value, including an empty one, is treated
					// as a folder.
					if (strObjType == "1")
						item.IsFolder = false;
					else
						item.IsFolder = true;
					item.ObjSize = StringUtil.StrToLong(parseHtml.GetValue("RETURN_OBJSIZE", i));
					item.SubFileCount = StringUtil.StrToInt(parseHtml.GetValue("RETURN_SUBFILESCOUNT", i));
					item.SubFolderCount = StringUtil.StrToInt(parseHtml.GetValue("RETURN_SUBFOLDERSCOUNT", i));
					var strTime = parseHtml.GetValue("RETURN_MODIFYTIME", i);
					item.ModifyTime = StringUtil.StrToDate(strTime);
					var createTime = parseHtml.GetValue("RETURN_CREATETIME", i);
					item.CreateTime = StringUtil.StrToDate(createTime);
					item.FPermissionID = StringUtil.StrToDouble(parseHtml.GetValue("RETURN_PERMISSIONID", i));
					item.ShareID = StringUtil.StrToLong(parseHtml.GetValue("RETURN_SHAREID", i));
                }
                catch (Exception e)
                {
                    LogUtil.Trace(e);
                }
                finally
                {
                    list.Add(item);
                }
            }
			res.ObjValue = list;
			return res;
		}

		private void SearchContentTextBox_GotFocus(object? sender, RoutedEventArgs e)
		{
			// The placeholder hides while the box has focus and comes back on losing focus only if
			// the box is empty.
			placeholderTextBox.IsVisible = false;
		}

		private void SearchContentTextBox_LostFocus(object? sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(TextBox_searchContent.Text))
			{
				placeholderTextBox.IsVisible = true;
			}
		}

		private void SearchContentTextBox_TextChanged(object? sender, TextChangedEventArgs e)
		{
			if (string.IsNullOrEmpty(TextBox_searchContent.Text))
			{
				placeholderTextBox.IsVisible = true;
			}
			else
			{
				placeholderTextBox.IsVisible = false;
			}
		}

		private void CheckBox_IncludeSubFolder_CheckedChanged(object? sender, RoutedEventArgs e)
		{
			// Toggling subfolders shows cached results for the new condition if there are any;
			// otherwise it schedules a search.
			LoadListFromHistory();
		}

		private void CheckBox_Time_CheckedChanged(object? sender, RoutedEventArgs e)
		{
			if (CheckBox_time.IsChecked == true)
			{
				// Turning the time filter on or off also restarts the debounce, so results follow
				// the new condition.
				EnableDatePicker(true);
			}
			else
			{
				EnableDatePicker(false);
			}
			StartSearchTimeEvent();
		}

		private void EnableDatePicker(bool bEnable)
		{
			startDatePicker.IsEnabled = bEnable;
			endDatePicker.IsEnabled = bEnable;
		}

		private void StartDatePicker_Loaded(object? sender, RoutedEventArgs e)
		{
		}

		private void StartDatePicker_SelectedDateChanged(object? sender, SelectionChangedEventArgs e)
		{
			if (startDatePicker.SelectedDate.HasValue)
			{
				// Drops the time part, so the begin time is always midnight of the chosen day.
				var selectedDate = startDatePicker.SelectedDate.Value.Date;
				SetStartDatePickerBySetting(selectedDate);
			}
		}

		private void SetStartDatePickerBySetting(DateTime selectedDate)
		{
			// Moves the end date forward first if the new start date is later than it.
			ValidEndDatePicker(selectedDate);
			filterBeginTime = selectedDate;
			StartSearchTimeEvent();
		}

		private void ValidEndDatePicker(DateTime date)
		{
			// If the new start date is later than the current end, the end becomes the following
			// day at the current clock time. For example, a start date two days past the end gives
			// an end on the third day at now's hour, minute and second.
			if (date > filterEndTime)
			{
				DateTime t = DateTime.Now;
				try
				{
					// AddDays throws at the DateTime upper limit; the error is logged and
					// filterEndTime keeps its old value.
					DateTime t1 = date.AddDays(1);
					filterEndTime = new DateTime(t1.Year, t1.Month, t1.Day, t.Hour, t.Minute, t.Second);
				}
				catch(Exception ex)
				{
					LogUtil.LogError(ex.Message);
				}
				endDatePicker.SelectedDate = filterEndTime;
			}
		}


		private void EndDatePicker_Loaded(object? sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// An end date earlier than the start date is replaced by the day after the start, at the
		/// current clock time, and the picker shows that value. Otherwise the end is the chosen day
		/// at the current clock time, so picking the start day itself keeps it.
		/// </summary>
		private void SetEndDatePickerBySetting(DateTime selectedDate)
		{
			if (startDatePicker.SelectedDate.HasValue
				&& selectedDate < startDatePicker.SelectedDate.Value)
			{
				DateTime t = DateTime.Now;
				try
				{
					var dateTime = startDatePicker.SelectedDate.Value;
					dateTime = dateTime.Date;
					DateTime t1 = dateTime.AddDays(1);
					filterEndTime = new DateTime(t1.Year, t1.Month, t1.Day,
					t.Hour, t.Minute, t.Second);
					endDatePicker.SelectedDate = filterEndTime;
				}
				catch(Exception e)
				{
					LogUtil.LogError(e.Message);
				}
			}
			else
			{
				DateTime t = DateTime.Now;
				try
				{
					filterEndTime = new DateTime(selectedDate.Year, selectedDate.Month, selectedDate.Day,
					t.Hour, t.Minute, t.Second);
				}
				catch(Exception e)
				{
					LogUtil.LogError(e.Message);
				}
			}
			StartSearchTimeEvent();
		}

		private void EndDatePicker_SelectedDateChanged(object? sender, SelectionChangedEventArgs e)
		{
			if (endDatePicker.SelectedDate.HasValue)
			{
				var selectedDate = endDatePicker.SelectedDate.Value.Date;
				SetEndDatePickerBySetting(selectedDate);
			}
		}

		private void EndDatePicker_PreviewKeyDown(object? sender, KeyEventArgs e)
        {
			if(e.Key == Key.Enter)
			{
				// Forwarded to the window's Enter handling and marked handled so the picker does
				// not process the key as well.
				this.Window_KeyDown(this, e);
				e.Handled = true;
			}
        }

		private void StartDatePicker_PreviewKeyDown(object? sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				// Same as the end picker: Enter starts an immediate local search.
				this.Window_KeyDown(this, e);
				e.Handled = true;
			}
		}

		private void CheckBox_Size_CheckedChanged(object? sender, RoutedEventArgs e)
		{
			if (CheckBox_size.IsChecked == true)
			{
				// Enabling the bounds boxes and restarting the debounce keeps the results in step
				// with the check box.
				EnableTextBoxFilteSize(true);
			}
			else
			{
				EnableTextBoxFilteSize(false);
			}
			StartSearchTimeEvent();
		}

		private void EnableTextBoxFilteSize(bool bEnable)
		{
			textBox_filterBeginSize.IsEnabled = bEnable;
			textBox_filterEndSize.IsEnabled = bEnable;
		}

		private void TextBox_PreviewStartTextInput(object? sender, TextInputEventArgs e)
		{
			// Blocks typed text that does not parse as an int; for example "7" passes and "a" is
			// blocked.
			if (!IsNumeric(e.Text))
			{
				e.Handled = true;
			}
		}

		private void SearchMinSizeTextBox_TextChanged(object? sender, TextChangedEventArgs e)
		{
			StartSearchTimeEvent();
		}

		private void TextBox_PreviewEndTextInput(object? sender, TextInputEventArgs e)
		{
			// Same filter as the minimum box, applied to the maximum size box.
			if (!IsNumeric(e.Text))
			{
				e.Handled = true;
			}
		}

		private void SearchMaxSizeTextBox_TextChanged(object? sender, TextChangedEventArgs e)
		{
			StartSearchTimeEvent();
		}

		private bool IsNumeric(string text)
		{
			return int.TryParse(text, out _);
		}

		/// <summary>
		/// Shows cached results for the current condition when the cache has a non-empty list;
		/// otherwise it schedules a search. A null condition means the init gate is still closed,
		/// and the search it schedules then returns at once. Exceptions are logged, not rethrown.
		/// </summary>
		private void LoadListFromHistory()
		{
			try
			{
				var conditionInfo = GetUserSettingCondition();
				if (conditionInfo != null)
				{
					var list = historySearchResult.GetResultList(conditionInfo);
					if (list != null && list.Count() > 0)
					{
						ShowLastSearchTime(true);
						ListView_result.Reload(list, selectPathNode.CloudPath, selectPathNode.LocalPath, conditionInfo.IsIncludeSubFolders, conditionInfo.IsCloudSearch);
					}
					else
					{
						//clear last and no history stored, can search
						StartSearchTimeEvent();
					}
				}
				else
				{
					//conditionInfo null
					StartSearchTimeEvent();
				}
			}
			catch (Exception ex)
			{
				LogUtil.LogError("[SearchWindow] -ex:" + ex.Message);
			}			
		}

	}
}
