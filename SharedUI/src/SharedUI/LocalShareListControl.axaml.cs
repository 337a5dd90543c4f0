/*
 * Lists local screens and application windows for sharing in two list boxes on a tab control,
 * bound to the SourceViewShareHelper singleton. When an item is selected, the helper supplies its
 * handle and name. A repeat of the current pick is ignored; otherwise the switch goes out through
 * SwitchSourceViewAction, the other list's selection is cleared, and for main-UI use the choice is
 * saved as history. The call type in _useInfo decides the converter token registered on load,
 * whether session share tokens are recorded, and whether title updates and history happen. A
 * half-second timer closes the thumbnail popup after the pointer leaves. While IsUpdatingListItem
 * is set, selection handling is suppressed.
 */
using SharedUI.ViewModels;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Timers;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using System;
using BusinessLogic.WebRTC.VideoSources;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using SharedUI.ExtensionWindow;
using TALRORO.Common.Util;
using PlatformAbstraction;
using SharedUI.Model;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System.Threading.Tasks;
using System.Threading;
using TALRORO.Common.Share;

namespace SharedUI
{
    public partial class LocalShareListControl : UserControl
    {
        /// <summary>
        /// Receives the new handle, its source type, its name, the previously selected handle of
        /// that type (or -1) and the list index; called only when the selection differs from the
        /// stored previous handle.
        /// </summary>
        public Action<int, VideoSrcType, string, int, int> SwitchSourceViewAction;
        public Action<int, VideoSrcType> RemoveVideoSource;
        /// <summary>
        /// Called with true and the item ID after a minimized window has been restored from either
        /// the restore button or the zoom button.
        /// </summary>
        public Action<bool, int> RestoreMinimizedAction;
        /// <summary>
        /// Called with false when the user reselects the item that is already the current source.
        /// </summary>
        public Action<bool> ShowNoSourceViewMessageAtion;
        public Action ChangeVideoSourceFail;
        /// <summary>
        /// Raised with the item name and type only when the control is used from the main UI.
        /// </summary>
        public event Action<string, VideoSrcType> UpdateSelectShareTitleAction;

        /// <summary>
        /// Multiplies the popup offsets in GetPopupWindowPosition; the default of 1 leaves them
        /// unscaled.
        /// </summary>
        public double Scaling = 1;
        /// <summary>
        /// Set only by refresh(), so that just user-started refreshes show the completion tip;
        /// ShowCompleteRefreshMsg clears it again.
        /// </summary>
        public bool _bRefresh = false;
        private bool _bLoadHistoryHwnd = false;
        /// <summary>
        /// Read in Window_Loaded and the selection handlers, so the owner must fill it in before
        /// the control is loaded for the token registration to reflect it.
        /// </summary>
        public LocalShareListUseInfo _useInfo = new LocalShareListUseInfo();
        private int _invalidScreenHwnd = 10;
        /// <summary>
        /// Created lazily in ShowPopup and replaced whenever it is found hidden.
        /// </summary>
        PopupThumbnailWindow _popupWindow = null;
        /// <summary>
        /// Handle of the current screen selection, -1 when none; compared against new picks to spot
        /// repeats and passed on as the previous handle.
        /// </summary>
        private int OldScreenSourceViewHwnd = -1;
        private int OldAppSourceViewHwnd = -1;
        private int _invalidAppWndHwnd;
        /// <summary>
        /// Delays closing of the popup by 500 ms; pointer re-entry or a new popup stops it before
        /// it fires.
        /// </summary>
        private readonly System.Timers.Timer _autoClosePopupThumbnailWndTimer;

        public LocalShareListControl()
        {
            // Builds the list boxes from markup so the selection handlers below can be attached to
            // them.
            InitializeComponent(true);
            // Resource registration and the DataContext wait until Loaded, so _useInfo values set
            // after construction are still used.
            this.Loaded += Window_Loaded;
            _autoClosePopupThumbnailWndTimer = new System.Timers.Timer(500);
            _autoClosePopupThumbnailWndTimer.Elapsed += OnAutoClosePopupThumnailWndTimerElapsed;
            AppSourceViewListBox.SelectionChanged += AppWndSourceView_SelectionChanged;
            ScreenSourceViewListBox.SelectionChanged += ScreenSourceView_SelectionChanged;
        }

        private void Window_Loaded(object? sender, RoutedEventArgs e)
        {
            // The converter resource is set up before the DataContext is assigned, so bindings
            // evaluated against the helper can find it.
            RegisterResource();
            this.DataContext = SourceViewShareHelper.Instance;
            SourceViewShareHelper.Instance.RefreshFinishedEvent += OnRrefeshFinishedEvent;
            SourceViewShareHelper.Instance.LoadFinishedEvent += OnLoadFinishedEvent;
        }

        /// <summary>
        /// Tab index 1 is the application list (index 0 is the screens), so switching to it reloads
        /// the window list; _bRefresh is untouched, so no completion tip appears.
        /// </summary>
        private void OnTabSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (sender is TabControl t)
            {
                if (t.SelectedIndex == 1)
                {
                    SourceViewShareHelper.Instance.Refresh();
                }
            }
        }

        private void OnRrefeshFinishedEvent(object? sender, EventArgs e)
        {
            // Only refreshes started through the refresh button show the tip; the UI work is
            // queued on the UI thread.
            if (_bRefresh)
            {
                Dispatcher.UIThread.InvokeAsync(() => { ShowCompleteRefreshMsg(); });
            }
        }

        private void OnLoadFinishedEvent(object? sender, EventArgs e)
        {
            // Once the helper has loaded its lists, the saved selection is restored on the UI
            // thread.
            Dispatcher.UIThread.InvokeAsync(() => { LoadHistoryWindowHwnd(); });
        }

        private void RegisterResource()
        {
            // Token "0" is used for main-UI use, "1" for the accept-share window, and the session
            // token for a permission request, where the preselected handle is also stored in the
            // UI status.
            string windowToken = "0";
            SourceViewUIStatus sourceViewUIStatus = new SourceViewUIStatus();
            if (_useInfo._callType == LocalShareListUseInfo.LocalShareList_Call_Type.AcceptShareWindow_Call)
            {
                windowToken = "1";
            }
            else if (_useInfo._callType == LocalShareListUseInfo.LocalShareList_Call_Type.SessionPermission_Call)
            {
                windowToken = _useInfo.TokenID;
                sourceViewUIStatus.Hwnd = _useInfo.SelectedHwnd;
            }

            SourceViewDynamicConverterBinding sourviewConverter = new SourceViewDynamicConverterBinding { WindowToken = windowToken };
            this.Resources["SourceViewDynamicConverterBinding"] = sourviewConverter;
            // The same token both names the converter placed in Resources and keys the status
            // registered with the manager, tying the two together.
            SourceViewDynamicConverterManager.RegisterConverter(windowToken, sourceViewUIStatus);
        }

        private void OnAutoClosePopupThumnailWndTimerElapsed(object? source, ElapsedEventArgs e)
        {
            // Stopping here makes the timer fire once per start; the handler runs off the UI
            // thread, so the close is queued onto it.
            _autoClosePopupThumbnailWndTimer.Stop();
            if (!_useInfo.IsSupportPopupThumbnail())
            {
                return;
            }

            Dispatcher.UIThread.InvokeAsync(async () =>
            {
                if (_popupWindow != null && _popupWindow.IsVisible)
                {
                    _popupWindow.Close();
                }
            });
        }

        //选择的Tab为App Window时
        private void AppWndSourceView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            // Both are null after RemoveEventHandler, so a late selection change does nothing.
            if (sourceViewTabControl == null || SwitchSourceViewAction == null)
            {
                return;
            }

            //手动调用辅屏窗口移动方法时，有删除辅屏窗口操作时，removeindex超出了selectindex
            if (_useInfo.IsUpdatingListItem)
            {
                return;
            }

            // A cleared selection (index -1) lands here and is ignored, which is what happens when
            // ResetListSelectStatus clears this list from the screen side.
            if (SourceViewShareHelper.Instance.GetCount(VideoSrcType.Application) > 0 &&
                    AppSourceViewListBox.SelectedIndex >= 0)
            {
                (int Hwnd, string Name) property = SourceViewShareHelper.Instance.GetHWndAndName(VideoSrcType.Application, AppSourceViewListBox.SelectedIndex);
                // Entries with no valid handle or no name are not switched to.
                if (property.Hwnd == -1 || string.IsNullOrEmpty(property.Name))
                {
                    return;
                }

                //重复选择的UI本机共享窗口
                if (OldAppSourceViewHwnd == property.Hwnd)
                {
                    // The same window was picked again, so no switch is made and only the message
                    // callback runs.
                    if (ShowNoSourceViewMessageAtion != null)
                    {
                        ShowNoSourceViewMessageAtion(false);
                    }
                    return;
                }

                // For a session permission request, the chosen window is tied to the requester's
                // token and name.
                if (_useInfo._callType == LocalShareListUseInfo.LocalShareList_Call_Type.SessionPermission_Call)
                {
                    //记录客户端请求的hwnd
                    ExtendingWindowManager.Instance.AddShareToken(property.Hwnd, _useInfo.TokenID, _useInfo.RemoteName);
                }

                // The previous handle is passed before being overwritten on the next line, so the
                // receiver can stop or replace the old source.
                SwitchSourceViewAction(property.Hwnd, VideoSrcType.Application, property.Name,
                                        OldAppSourceViewHwnd, AppSourceViewListBox.SelectedIndex);
                this.OldAppSourceViewHwnd = property.Hwnd;

                // Clears the screen list and its stored handle, so a later pick of the same screen
                // counts as new rather than as a repeat.
                ResetListSelectStatus(VideoSrcType.Application, this.OldAppSourceViewHwnd);
                if (UpdateSelectShareTitleAction != null && _useInfo._callType == LocalShareListUseInfo.LocalShareList_Call_Type.MainUI_Call)
                {
                    UpdateSelectShareTitleAction(property.Name, VideoSrcType.Application);
                    // History is saved after the stored handle was updated, because
                    // RecordHistoryHwnd reads that field.
                    RecordHistoryHwnd(VideoSrcType.Application);
                }
            }
        }

        /// <summary>
        /// Finds the list position of the screen whose ID equals index, e.g. IDs 5, 7, 9 with index
        /// 7 gives position 1; an unknown ID changes nothing.
        /// </summary>
        public void ChangeScreenIndex(int index)
        {
            bool bFind = false;
            int selectIndex = 0;

            foreach (var item in SourceViewShareHelper.Instance.RemoteDesktopList)
            {
                if (item.ID == index)
                {
                    bFind = true;
                    break;
                }
                selectIndex++;
            }

            if (!bFind)
            {
                return;
            }

            // Runs synchronously on the UI thread, and setting the index raises the screen
            // selection handler, which performs the switch.
            Dispatcher.UIThread.Invoke(() =>
            {
                ScreenSourceViewListBox.SelectedIndex = selectIndex;
            });
        }

        //选择的Tab为Screen时
        private void ScreenSourceView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            // Mirrors the application handler for the screen list, with the same guards, repeat
            // check and callbacks.
            if(sourceViewTabControl == null || SwitchSourceViewAction == null)
            {
                return;
            }
            //手动调用辅屏窗口移动方法时，有删除辅屏窗口操作时，removeindex超出了selectindex
            if (_useInfo.IsUpdatingListItem)
            {
                return;
            }
            if (SourceViewShareHelper.Instance.GetCount(VideoSrcType.Screen) > 0 &&
                    ScreenSourceViewListBox.SelectedIndex >= 0)
            {
                (int Hwnd, string Name) property = SourceViewShareHelper.Instance.GetHWndAndName(VideoSrcType.Screen, ScreenSourceViewListBox.SelectedIndex);
                if (property.Hwnd == -1 || string.IsNullOrEmpty(property.Name))
                {
                    return;
                }

                //重复选择的UI本机共享窗口
                if (OldScreenSourceViewHwnd == property.Hwnd)
                {
                    if (ShowNoSourceViewMessageAtion != null)
                    {
                        ShowNoSourceViewMessageAtion(false);
                    }
                    return;
                }

                SwitchSourceViewAction(property.Hwnd, VideoSrcType.Screen, property.Name, OldScreenSourceViewHwnd,
                                        ScreenSourceViewListBox.SelectedIndex);
                this.OldScreenSourceViewHwnd = property.Hwnd;

                // Unlike the application path, the share token is recorded after the switch
                // callback and the handle update.
                if (_useInfo._callType == LocalShareListUseInfo.LocalShareList_Call_Type.SessionPermission_Call)
                {
                    ExtendingWindowManager.Instance.AddShareToken(property.Hwnd, _useInfo.TokenID, _useInfo.RemoteName);
                }

                // Clears the application list and its stored handle so the two lists never both
                // show a selection.
                ResetListSelectStatus(VideoSrcType.Screen, OldScreenSourceViewHwnd);
                if (UpdateSelectShareTitleAction != null && _useInfo._callType == LocalShareListUseInfo.LocalShareList_Call_Type.MainUI_Call)
                {
                    UpdateSelectShareTitleAction(property.Name, VideoSrcType.Screen);

                    RecordHistoryHwnd(VideoSrcType.Screen);
                }
            }
        }

        private void RecordHistoryHwnd(VideoSrcType videoType)
        {
            // Saves the handle of the current selection of the given type plus its process name,
            // then writes the settings; LoadHistoryWindowHwnd later looks the handle up again.
            if (videoType == VideoSrcType.Screen)
            {
                AppDataPath.Instance.Setting.HistoryHWnd = OldScreenSourceViewHwnd;
                var appWndManager = PlatformAbstraction.AppWindowManager.GetInstance();
                AppDataPath.Instance.Setting.HistoryHWndType = appWndManager.GetProcessName(OldScreenSourceViewHwnd);
            }
            else if(videoType == VideoSrcType.Application)
            {
                AppDataPath.Instance.Setting.HistoryHWnd = OldAppSourceViewHwnd;
                var appWndManager = PlatformAbstraction.AppWindowManager.GetInstance();
                AppDataPath.Instance.Setting.HistoryHWndType = appWndManager.GetProcessName(OldAppSourceViewHwnd);
            }

            AppDataPath.Instance.SaveSetting();
        }

        //清除Listbox的选择状态
        private void ResetListSelectStatus(VideoSrcType videoType, int hwnd)
        {
            // Clearing the other list's index to -1 raises its handler, which returns early
            // because the index is negative; the chosen handle and type are kept in _useInfo.
            if (videoType == VideoSrcType.Screen)
            {
                this.OldAppSourceViewHwnd = -1;
                AppSourceViewListBox.SelectedIndex = -1;
            }
            else if (videoType == VideoSrcType.Application)
            {
                ScreenSourceViewListBox.SelectedIndex = -1;
                this.OldScreenSourceViewHwnd = -1;
            }
            _useInfo.SelectedHwnd = hwnd;
            _useInfo.videoScrType = videoType;
        }

        /// <summary>
        /// With both stored handles reset, the next selection in either list is treated as new even
        /// when it is the same item.
        /// </summary>
        public void ResetNoSourceView()
        {
            OldAppSourceViewHwnd = -1;
            OldScreenSourceViewHwnd = -1;
        }

        public void SetItemSelectedAferInitData(VideoSrcType videoType, int hwnd)
        {
            // A negative handle means nothing to select.
            if(hwnd < 0)
            {
                return;
            }
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                Thread.Sleep(500);
                if (videoType == VideoSrcType.Screen)
                {
                    // An unknown handle falls back to the first entry, yet the requested handle is
                    // still stored as the previous one.
                    int screenIndex = SourceViewShareHelper.Instance.GetHwndIndex(hwnd, videoType);
                    if (screenIndex < 0)
                    {
                        screenIndex = 0;
                    }
                    // Storing the handle before setting the index makes the handler treat the
                    // matching entry as a repeat, so no second switch is reported.
                    OldScreenSourceViewHwnd = hwnd;
                    ScreenSourceViewListBox.SelectedIndex = screenIndex;
                }
                else if (videoType == VideoSrcType.Application)
                {
                    int appIndex = SourceViewShareHelper.Instance.GetHwndIndex(hwnd, videoType);
                    if (appIndex < 0)
                    {
                        appIndex = 0;
                    }
                    OldAppSourceViewHwnd = hwnd;
                    AppSourceViewListBox.SelectedIndex = appIndex;
                }
                // The tab index is the enum value itself, so the VideoSrcType values must match
                // the tab order.
                sourceViewTabControl.SelectedIndex = (int)videoType;
            }
            );
        }

        public void UpdateNoSourceViewSelected(VideoSrcType videoType, int Hwnd)
        {
            // Clears the selection of the given type without reporting a switch, then removes the
            // window from the helper's list on a background task after half a second.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                if (videoType == VideoSrcType.Screen)
                {
                    OldScreenSourceViewHwnd = -1;
                    ScreenSourceViewListBox.SelectedIndex = -1;
                }
                else if (videoType == VideoSrcType.Application)
                {
                    this.OldAppSourceViewHwnd = -1;
                    this.AppSourceViewListBox.SelectedIndex = -1;
                }

                Task.Run(() =>
                {
                    Thread.Sleep(500);
                    SourceViewShareHelper.Instance.RemoveWindow(Hwnd);
                });
            });
        }

        private void btnRefresh_Click(object? sender, RoutedEventArgs e)
        {
            refresh();
        }

        void refresh()
        {
            // Marks the refresh as user-started so OnRrefeshFinishedEvent shows the completion
            // tip.
            _bRefresh = true;
            SourceViewShareHelper.Instance.Refresh();
        }

        private void ShowZoonInThumbnailWindow(object sender, RemoteItem item, Point point)
        {
            // Without popup support, the refreshing flag is cleared and nothing is shown.
            if (!_useInfo.IsSupportPopupThumbnail())
            {
                _useInfo.IsRefreshingList = false;
                return;
            }

            _autoClosePopupThumbnailWndTimer.Stop();
            try
            {
                var listPos = new PixelPoint(0, 0);
                // The popup is anchored to the screen origin of the list on the visible tab; any
                // other tab index keeps (0, 0).
                if (sourceViewTabControl.SelectedIndex == 0)
                {
                    listPos = ScreenSourceViewListBox.PointToScreen(new Point(0, 0));
                }
                else if (sourceViewTabControl.SelectedIndex == 1)
                {
                    listPos = AppSourceViewListBox.PointToScreen(new Point(0, 0));
                }

                ShowPopup(listPos, item);
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }

        Point GetPopupPosition()
        {
            return new Point(0, 0);
        }

        private void AppSourceViewListBox_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
        }

        PixelPoint GetPopupWindowPosition(PixelPoint listPosition)
        {
            // Places the popup 150 units right of the list and its height plus 40 above it, all
            // scaled; e.g. list at (100, 800), height 200, Scaling 1.5 gives (325, 440). Requires
            // _popupWindow to exist, which ShowPopup ensures.
            return new PixelPoint((int)(listPosition.X + 150 * Scaling), (int)(listPosition.Y - (_popupWindow.Height + 40) * Scaling));
        }

        private void ShowPopup(PixelPoint positionOnScreen, RemoteItem item)
        {
            if (item == null)
            {
                return;
            }

            // An existing popup is reused only while visible; a hidden one is closed and replaced
            // by a fresh instance.
            if (null == _popupWindow)
            {
                _popupWindow = new PopupThumbnailWindow();
            }
            if (!_popupWindow.IsVisible)
            {
                _popupWindow.Close();
                _popupWindow = new PopupThumbnailWindow();
            }

            _popupWindow.Position = GetPopupWindowPosition(positionOnScreen);
            _popupWindow.Update(item);
            _popupWindow.Topmost = true;
            _popupWindow.Show();
            // Stops any pending auto-close so it cannot hide the popup that was just shown.
            _autoClosePopupThumbnailWndTimer.Stop();

            // Gives focus back to the window hosting this control after the topmost popup is
            // shown.
            var mainWindow = this.VisualRoot as Window;
            mainWindow?.Activate();
        }

        private void ListBoxItem_PointerMoved(object? sender, PointerEventArgs e)
        {
            if (sender is StackPanel stackPanel)
            {
                var listboxItem = stackPanel.DataContext;
                if (listboxItem != null)
                {
                    var item = (RemoteItem)listboxItem;
                }
            }
        }

        public void ClosePopupWindow()
        {
            // Closing waits for the timer, so moving the pointer back over the tabs within 500 ms
            // keeps the popup open.
            _autoClosePopupThumbnailWndTimer.Start();
        }

        public void UpdateConnectionStatus(List<int> validWndIDList, bool bShow)
        {
            // While the overlays change, the selection handlers return early; the finally block
            // resets the flag on every path, including the null-list return.
            this._useInfo.IsUpdatingListItem = true;
            try
            {
                if (validWndIDList == null)
                {
                    return;
                }

                foreach (int wndID in validWndIDList)
                {
                    SourceViewShareHelper.Instance.UpdateShareIconOverlay(wndID, bShow);
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
            finally
            {
                _useInfo.IsUpdatingListItem = false;
            }
        }

        private void TabControl_PointerEntered(object? sender, PointerEventArgs e)
        {
            // Re-entering the tabs cancels a pending popup close.
            _autoClosePopupThumbnailWndTimer.Stop();
        }

        private void TabControl_PointerExited(object? sender, PointerEventArgs e)
        {
            ClosePopupWindow();
        }

        private void btnRestoreMinimized_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            // 向上查找 ListBoxItem
            var listBoxItem = (sender as Button)?.FindAncestorOfType<ListBoxItem>();
            // The button sits in the item template, so its ListBoxItem ancestor's DataContext
            // gives the window's RemoteItem.
            if (listBoxItem != null)
            {
                // 现在我们有了 ListBoxItem，可以获取它的绑定对象
                if (listBoxItem.DataContext is RemoteItem item)
                {
                    // Capture restore comes first, then after a pause the helper's minimized
                    // state, then the owner is notified.
                    PlatformAbstraction.AppWindowManager.GetInstance().CaptureRestore(item.ID);
                    Thread.Sleep(500);
                    SourceViewShareHelper.Instance.RestoreWindowFromMinimized(item.ID);

                    if (RestoreMinimizedAction != null)
                    {
                        RestoreMinimizedAction(true, item.ID);
                    }
                }
            }
        }

        private void btnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // The button toggles: if the popup is already showing, a click only closes it.
                if (_popupWindow != null && _popupWindow.IsVisible)
                {
                    _popupWindow.Close();
                    return;
                }

                var listBoxItem = (sender as Button)?.FindAncestorOfType<ListBoxItem>();
                if (listBoxItem != null)
                {
                    var clickedItem = listBoxItem.DataContext as RemoteItem;
                    if (clickedItem != null)
                    {
                        // A minimized window is restored, in the same order as the restore button,
                        // before its thumbnail is shown.
                        if (clickedItem.IsMinimized)
                        {
                            PlatformAbstraction.AppWindowManager.GetInstance().CaptureRestore(clickedItem.ID);
                            Thread.Sleep(500);
                            SourceViewShareHelper.Instance.RestoreWindowFromMinimized(clickedItem.ID);

                            if (RestoreMinimizedAction != null)
                            {
                                RestoreMinimizedAction(true, clickedItem.ID);
                            }
                        }

                        // The popup is queued on the UI thread to open after the current click
                        // handler finishes.
                        Dispatcher.UIThread.InvokeAsync(async () =>
                        {
                            ShowZoonInThumbnailWindow(sender, clickedItem, new Point(0, 0));
                        });
                    }
                }
            }
        }

        private string GetCallTypeStr()
        {
            switch (_useInfo._callType)
            {
                case LocalShareListUseInfo.LocalShareList_Call_Type.MainUI_Call:
                    return "MainUI_Call";
                case LocalShareListUseInfo.LocalShareList_Call_Type.SessionPermission_Call:
                    return "SessionPermission_Call";
                case LocalShareListUseInfo.LocalShareList_Call_Type.AcceptShareWindow_Call:
                    return "AcceptShareWindow_Call";
                default:
                    return "MainUI_Call";
            }
        }

        private void ShowCompleteRefreshMsg()
        {
            // Shows the refresh tip and closes it after two seconds; the tick stops the timer, so
            // it fires once.
            tipPopup.IsOpen = true;

            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(2);
            timer.Tick += (sender, e) =>
            {
                tipPopup.IsOpen = false;
                timer.Stop();
            };
            timer.Start();

            _bRefresh = false;
        }

        public void LoadHistoryWindowHwnd()
        {
            // Only main-UI use restores the saved choice, and it searches only the screen list.
            if (_useInfo._callType == LocalShareListUseInfo.LocalShareList_Call_Type.MainUI_Call)
            {
                int index = SourceViewShareHelper.Instance.FindHistoryHwnd(AppDataPath.Instance.Setting.HistoryHWnd, "", VideoSrcType.Screen);
                if (index == -1)
                {
                    // When the saved handle is not found, the first screen is selected instead.
                    sourceViewTabControl.SelectedIndex = 0;
                    this.ScreenSourceViewListBox.SelectedIndex = 0;
                    return;
                }
                else
                {
                    sourceViewTabControl.SelectedIndex = 0;
                    // Setting the index raises the screen handler, which switches to that screen
                    // unless it is already the stored one.
                    this.ScreenSourceViewListBox.SelectedIndex = index;               
                }
            }
        }

        public void DeleteHwnd(int hwnd, VideoSrcType type)
        {
        }
        public void UpdateHwnd(int hwnd, VideoSrcType type)
        {
        }

        public void ResetAllRestoreButtons()
        {   
        }

        public bool IsSelectedAppWindow(int hwnd)
        {
            return false;
        }

        public void RemoveEventHandler()
        {
            // Disposes the popup timer and drops the owner callbacks, so later selection events
            // stop at the handlers' null check.
            if (_autoClosePopupThumbnailWndTimer != null)
            {
                _autoClosePopupThumbnailWndTimer.Close();
                _autoClosePopupThumbnailWndTimer.Dispose();
            }
            UpdateSelectShareTitleAction = null;
            SwitchSourceViewAction = null;
            RemoveVideoSource = null;
            RestoreMinimizedAction = null;
            ShowNoSourceViewMessageAtion = null;
            AppSourceViewListBox.SelectionChanged -= AppWndSourceView_SelectionChanged;
            ScreenSourceViewListBox.SelectionChanged -= ScreenSourceView_SelectionChanged;
            SourceViewShareHelper.Instance.RefreshFinishedEvent -= OnRrefeshFinishedEvent;
        }

        public void ClearAll()
        {
            // Detaching everything is all that clearing involves.
            RemoveEventHandler();
        }

        //主动更新屏幕共享列表选择
        public void ReceivedExtensionWindowData(ExtensionAndMainWindowCommunicationData data)
        {
            // A request coming from the screen tab first moves to the application tab, then
            // selects the window; with no tab or another index nothing happens.
            if (data != null)
            {
                if (sourceViewTabControl != null && sourceViewTabControl.SelectedIndex == 0)
                {
                    sourceViewTabControl.SelectedIndex = 1;
                    UpdateSelectedAppSourceView(data);
                }
                else if (sourceViewTabControl != null && sourceViewTabControl.SelectedIndex == 1)
                {
                    UpdateSelectedAppSourceView(data);
                }
            }
        }

        private void UpdateSelectedAppSourceView(ExtensionAndMainWindowCommunicationData data)
        {
            if (data == null)
            { 
                return; 
            }

            try
            {
                // The window handle from the request is looked up in the application list; an
                // unknown handle leaves the selection unchanged.
                var index = SourceViewShareHelper.Instance.GetHwndIndex(data.WndHanlde, VideoSrcType.Application);
                if (index < 0)
                {
                    return;
                }

                AppSourceViewListBox.SelectedIndex = index;
                // Repeats the application handler's guards, repeat check, switch and history steps
                // for the selected index.
                if (SourceViewShareHelper.Instance.GetCount(VideoSrcType.Application) > 0 &&
                AppSourceViewListBox.SelectedIndex >= 0)
                {
                    (int Hwnd, string Name) property = SourceViewShareHelper.Instance.GetHWndAndName(VideoSrcType.Application, AppSourceViewListBox.SelectedIndex);
                    if (property.Hwnd == -1 || string.IsNullOrEmpty(property.Name))
                    {
                        return;
                    }

                    //重复选择的UI本机共享窗口
                    if (OldAppSourceViewHwnd == property.Hwnd)
                    {
                        if (ShowNoSourceViewMessageAtion != null)
                        {
                            ShowNoSourceViewMessageAtion(false);
                        }
                        return;
                    }

                    SwitchSourceViewAction(property.Hwnd, VideoSrcType.Application, property.Name,
                                            OldAppSourceViewHwnd, AppSourceViewListBox.SelectedIndex);
                    this.OldAppSourceViewHwnd = property.Hwnd;

                    ResetListSelectStatus(VideoSrcType.Application, this.OldAppSourceViewHwnd);
                    if (UpdateSelectShareTitleAction != null && _useInfo._callType == LocalShareListUseInfo.LocalShareList_Call_Type.MainUI_Call)
                    {
                        UpdateSelectShareTitleAction(property.Name, VideoSrcType.Application);
                        RecordHistoryHwnd(VideoSrcType.Application);
                    }
                }
            }
            catch(Exception ex) 
            {
                // Failures are logged by message only and leave the selection as it was set.
                LogUtil.LogError(ex.Message);
            }
        }
    }
}
