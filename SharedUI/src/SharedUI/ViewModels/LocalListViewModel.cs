/*
 * Builds and maintains two bindable lists of local sources that can be shared in an Avalonia UI:
 * screens go in RemoteDesktopList and application windows go in RemoteAppList, which is tagged
 * with the Camera source type. GetAllOptions rescans both lists on a background task through
 * addLocalScreenList and addLocalAppList, turning each source thumbnail into a bitmap and giving
 * minimized windows a placeholder image. DataUpdatedAction instead applies incremental change
 * sets: it fills an empty list on InitData and otherwise removes, updates and adds items by ID.
 * Selection indexes, list visibility flags and the per-item restore button and zoom flags are
 * recomputed from the remembered previous selection and from _callType, and lookup helpers map IDs
 * to positions, names and first entries.
 */
using BusinessLogic.WebRTC.VideoSources;
using TALRORO.Common.Util;
using ReactiveUI;
using SharedUI.Controls;
using SharedUI.Model;
using SharedUI.Resource;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TextCopy;
using static BusinessLogic.ScreenAndApplicationList;

namespace SharedUI.ViewModels
{
    public class LocalListViewModel : ReactiveObject
    {
        /// <summary>
        /// Decides how items are built. SessionPermission_Call hides restore buttons except in the
        /// shared-window case handled by UpdateItem, and MainUI_Call turns on IsSupportZoomIn for
        /// every item built or updated.
        /// </summary>
        public LocalShareListUseInfo.LocalShareList_Call_Type _callType;
        /// <summary>
        /// Appears only in log messages, so that lines from different list instances can be told
        /// apart.
        /// </summary>
        public string TokenID = "0";
        private object objLock = new object();
        /// <summary>
        /// Held by addLocalAppList and RemoveInvalidWnd, so a removal cannot run in the middle of
        /// an app-window rescan.
        /// </summary>
        private readonly object _syncLock = new object();
        /// <summary>
        /// Re-entry guard for GetAllOptions. While a scan is running, further calls return without
        /// scanning. This field is separate from the public IsRefresh property.
        /// </summary>
        private bool isRefresh;
        /// <summary>
        /// Substrings of window titles that keep a window out of the app list. Matching is a plain
        /// Contains test, so a partial title match is enough.
        /// </summary>
        private List<string> filterTitleList;

        /// <summary>
        /// Fills the title filter with the application's own title resource and the fixed window
        /// names. IsLoaded starts false until a first scan completes.
        /// </summary>
        public LocalListViewModel()
        {
            filterTitleList = new List<string>();
            // Excludes this application's own windows from the shareable list.
            filterTitleList.Add(AppResource.TitleName);
            filterTitleList.Add("OLEChannelWnd");
            filterTitleList.Add("PopupThumbnailWindow");
            filterTitleList.Add("Voice Request Window");
            filterTitleList.Add("Manage Permissions Window");
            filterTitleList.Add("Message Box");
            filterTitleList.Add("ManageShareAppToTokenWindow");
            IsLoaded = false;
        }
        public bool IsLoaded { get; set; }
        public bool IsRefresh { get; set; }
        /// <summary>
        /// Returns at once. The scan runs on a thread-pool task, so both collections are cleared
        /// and refilled off the calling thread, and IsLoaded is true again only after both scans
        /// finish.
        /// </summary>
        public void GetAllOptions()
        {
            Task.Run(() =>
            {
                //允許刷新視窗列表
                if (isRefresh)
                    return;
                isRefresh = true;
                // Lets observers tell that the lists are half-built while the screen list is being
                // cleared and rebuilt.
                IsLoaded = false;
                //讀取本地螢幕列表
                addLocalScreenList();
                //讀取本地APP視窗列表
                addLocalAppList();
                IsLoaded = true;
                isRefresh = false;
            });
        }
        #region UI Binding

        /// <summary>
        /// Replacing the whole collection raises a change notification through
        /// RaiseAndSetIfChanged. Adding or removing items is announced by the ObservableCollection
        /// itself.
        /// </summary>
        private ObservableCollection<RemoteItem> _RemoteDesktopList = new ObservableCollection<RemoteItem>();
        public ObservableCollection<RemoteItem> RemoteDesktopList
        {
            get => _RemoteDesktopList;
            set => this.RaiseAndSetIfChanged(ref _RemoteDesktopList, value);
        }

        private ObservableCollection<RemoteItem> _RemoteAppList = new ObservableCollection<RemoteItem>();
        public ObservableCollection<RemoteItem> RemoteAppList
        {
            get => _RemoteAppList;
            set => this.RaiseAndSetIfChanged(ref _RemoteAppList, value);
        }
        /// <summary>
        /// A position in RemoteDesktopList, not an ID. -1 means nothing is selected.
        /// </summary>
        private int _BindingScreenItemSelectIndex = -1;
        public int BindingScreenItemSelectIndex
        {
            get => _BindingScreenItemSelectIndex;
            set => this.RaiseAndSetIfChanged(ref _BindingScreenItemSelectIndex, value);
        }

        /// <summary>
        /// A position in RemoteAppList. -1 means nothing is selected. addLocalAppList and
        /// UpdateDataByResponseType recompute it by searching for the remembered window ID.
        /// </summary>
        private int _bindingAppItemSelectIndex = -1;
        public int BindingAppItemSelectIndex
        {
            get => _bindingAppItemSelectIndex;
            set => this.RaiseAndSetIfChanged(ref _bindingAppItemSelectIndex, value);
        }
        private bool _AppListVisible;
        public bool AppListVisible
        {
            get => _AppListVisible;
            set => this.RaiseAndSetIfChanged(ref _AppListVisible, value);
        }

        /// <summary>
        /// Starts true and AppListVisible starts false, so the empty-list view shows until an app
        /// list is filled. Each later update sets the two flags as opposites.
        /// </summary>
        private bool _NoListVisible = true;
        public bool NoListVisible
        {
            get => _NoListVisible;
            set => this.RaiseAndSetIfChanged(ref _NoListVisible, value);
        }

        #endregion

        #region AddList

        /// <summary>
        /// A screen ID to preselect. addLocalScreenList uses it only when there was no previous
        /// screen selection.
        /// </summary>
        public int SelectedHwnd = -1;
        /// <summary>
        /// -1 means no remembered screen selection. addLocalScreenList stores a list position here,
        /// while UpdateDataByResponseType compares it with item IDs.
        /// </summary>
        public int OldScreenSourceViewHwnd = -1;
        /// <summary>
        /// Holds the ID of the app window to keep selected, or -1 for none. It is compared with
        /// RemoteAppList item IDs, and the selection is cleared when that window is removed.
        /// </summary>
        public int OldAppSourceViewHwnd = -1;

        /// <summary>
        /// Rebuilds the screen list from a fresh scan and then restores a selection index,
        /// preferring the old position, then SelectedHwnd, then the first entry.
        /// </summary>
        private void addLocalScreenList()
        {
            // The current position is saved before Clear. Clearing can reset the bound selection,
            // so the saved value is what lets the old position be restored.
            OldScreenSourceViewHwnd = BindingScreenItemSelectIndex;
            RemoteDesktopList.Clear();
            var sclist = BusinessLogic.ScreenAndApplicationList.GetScreenList((int)VideoSrcType.Screen);
            // A null scan leaves the list empty and returns early, so the selection index stays at
            // whatever the cleared list left it.
            if (sclist == null)
            {
                LogUtil.LogInfo("No Screen");
                return;
            }
            foreach (var item in sclist)
            {
                // Screens without a thumbnail are skipped entirely, so they can never be selected
                // or found by ID.
                if (item.Thumbnail == null)
                    continue;
                RemoteItem newItem = new RemoteItem();
                newItem.Name = item.Name;
                newItem.ID = item.ID;
                newItem.AppTileTip = item.Name;
                using (var ms = new MemoryStream())
                {
                    // The source thumbnail is serialized into memory and decoded again as an
                    // Avalonia bitmap. Position must go back to 0 or the decoder would start
                    // reading at the end of the stream.
                    item.Thumbnail.Save(ms);
                    ms.Position = 0;
                    newItem.Thumbnail = new Avalonia.Media.Imaging.Bitmap(ms);
                }
                RemoteDesktopList.Add(newItem);
                LogUtil.LogInfo($"[Scan Screnn] - hwnd:{newItem.ID}, name:{item.Name}");
            }
            if (RemoteDesktopList.Count > 0)
            {
                // With no previous selection, SelectedHwnd is searched for by ID. If it is absent
                // the value stays -1, and only when SelectedHwnd itself is -1 does the first
                // screen get chosen.
                if (OldScreenSourceViewHwnd == -1)
                {
                    if (SelectedHwnd != -1)
                    {
                        int index = 0;
                        foreach (var p in RemoteDesktopList)
                        {
                            if (p.ID == SelectedHwnd)
                            {
                                OldScreenSourceViewHwnd = index;
                                break;
                            }
                            index++;
                        }
                    }
                    else
                    {
                        OldScreenSourceViewHwnd = 0;
                    }
                }
                else
                {
                    // Clamps an old position that now lies past the end. For example, a saved
                    // index of 4 with 3 screens becomes 2, while a saved index of 1 stays 1.
                    OldScreenSourceViewHwnd = OldScreenSourceViewHwnd > RemoteDesktopList.Count - 1 ? RemoteDesktopList.Count - 1 : OldScreenSourceViewHwnd;
                }
            }
            else
                OldScreenSourceViewHwnd = -1;
            // The bound selection always ends up as a valid index or -1, because an empty list
            // forces -1 above.
            BindingScreenItemSelectIndex = OldScreenSourceViewHwnd;
        }

        /// <summary>
        /// Returns the position of the item whose ID equals hwnd, or -1. Negative IDs short-circuit
        /// to -1 before any list is searched.
        /// </summary>
        public int GetHwndIndex(int hwnd, VideoSrcType type)
        {
            if (hwnd < 0)
                return -1;
            try
            {
                // Screen looks in RemoteDesktopList and Camera looks in RemoteAppList. Any other
                // type falls through to -1.
                if (type == VideoSrcType.Screen)
                {
                    int ix = 0;
                    foreach (var item in RemoteDesktopList)
                    {
                        if (item.ID == hwnd)
                        {
                            return ix;
                        }
                        ix++;
                    }
                }
                else if (type == VideoSrcType.Camera)
                {
                    int cx = 0;
                    foreach (var item in RemoteAppList)
                    {
                        if (item.ID == hwnd)
                        {
                            return cx;
                        }
                        cx++;
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.LogError(e);
            }
            return -1;
        }
        /// <summary>
        /// Returns the ID of the first entry in the chosen list. It returns -1 when that list is
        /// empty or the type is neither Screen nor Camera.
        /// </summary>
        public int GetFirstHwnd(VideoSrcType type)
        {
            int HWND = -1;
            try
            {
                if (type == VideoSrcType.Screen)
                {
                    foreach (var item in RemoteDesktopList)
                    {
                        HWND = item.ID;
                        break;
                    }
                }
                else if (type == VideoSrcType.Camera)
                {
                    foreach (var item in RemoteAppList)
                    {
                        HWND = item.ID;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.LogError(e);
            }
            return HWND;
        }
        /// <summary>
        /// Linear search by ID. The result is an empty string when no item matches or the type is
        /// not Screen or Camera.
        /// </summary>
        public string GetHwndName(int hwnd, VideoSrcType type)
        {
            string name = "";
            try
            {
                if (type == VideoSrcType.Screen)
                {
                    foreach (var item in RemoteDesktopList)
                    {
                        if (item.ID == hwnd)
                        {
                            name = item.Name;
                            break;
                        }
                    }
                }
                else if (type == VideoSrcType.Camera)
                {
                    foreach (var item in RemoteAppList)
                    {
                        if (item.ID == hwnd)
                        {
                            name = item.Name;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.LogError(e);
            }
            return name;
        }
        public bool IsEmptyLocalAppList()
        {
            if (RemoteAppList.Count > 0)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Rebuilds the app-window list in two passes. The first pass takes windows that have
        /// thumbnails from the source scan, and the second adds minimized top-level windows from a
        /// Win32 enumeration with a placeholder thumbnail. Visibility flags and the remembered
        /// selection are then reapplied.
        /// </summary>
        private void addLocalAppList()
        {
            try
            {
                // Everything, including the early returns, runs inside the lock, so
                // RemoveInvalidWnd waits until the rebuild is finished.
                lock (_syncLock)
                {
                    RemoteAppList.Clear();
                    //APP上的所有視窗
                    var list = BusinessLogic.ScreenAndApplicationList.GetScreenList((int)VideoSrcType.Camera);
                    //有效的視窗hwnd
                    ObservableCollection<int> hwndItems = new ObservableCollection<int>();
                    if (list == null)
                    {
                        LogUtil.LogInfo("No App Windows");
                        // Returning here leaves the list cleared without updating AppListVisible
                        // or NoListVisible, so those keep their previous values.
                        return;
                    }
                    Win32APIUtil win32APIUtil = new Win32APIUtil();
                    // Fills win32APIUtil.listWnd, which the minimized-window pass below reads. It
                    // must run before that loop.
                    win32APIUtil.FindAppWindows();
                    foreach (var item in list)
                    {
                        // Titles that contain a filter substring, such as this application's own
                        // title, are dropped before any item is built.
                        if (FilterEVROVIAWnd(item.Name)) continue;
                        RemoteItem ri = new RemoteItem();
                        ri.Name = item.Name;
                        ri.ID = item.ID;
                        ri.AppTileTip = item.Name;
                        hwndItems.Add(item.ID);
                        // Only windows that have a thumbnail reach the list from this pass. A
                        // window without one is left out here.
                        if (item.Thumbnail != null)
                        {
                            using (var ms = new MemoryStream())
                            {
                                item.Thumbnail.Save(ms);
                                ms.Position = 0;
                                ri.Thumbnail = new Avalonia.Media.Imaging.Bitmap(ms);
                            }
                            RemoteAppList.Add(ri);
                            LogUtil.LogInfo($"[ScanAppWindow] - thumbnail hwnd:{ri.ID}, name:{item.Name}");
                        }
                    }

                    foreach (Win32APIUtil.CapturableWindow wnd in win32APIUtil.listWnd)
                    {
                        // Only minimized windows come from the enumeration. They get the bundled
                        // placeholder image, and their tooltip combines title and process name,
                        // for example "Report (editor)".
                        if (Win32APIUtil.IsWindowMinimized(wnd.Handle))
                        {
                            if (FilterEVROVIAWnd(wnd.Title)) continue;
                            RemoteItem ri = new RemoteItem();
                            ri.Name = wnd.Title;
                            ri.ID = wnd.Handle.ToInt32();
                            // Restore buttons are hidden in the session-permission view and shown
                            // for every other call type.
                            if (_callType == LocalShareListUseInfo.LocalShareList_Call_Type.SessionPermission_Call)
                            {
                                ri.IsShowRestoreButton = false;
                            }
                            else
                            {
                                ri.IsShowRestoreButton = true;
                            }
                            ri.IsMinimized = true;
                            ri.Thumbnail = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://SharedUI/Resource/Assets/thumbnailMinimize.png")));
                            ri.AppName = wnd.AppName;
                            ri.AppTileTip = wnd.Title + " (" + wnd.AppName + ")";
                            RemoteAppList.Add(ri);
                            LogUtil.LogInfo($"[ScanAppWindow] - minimized wnd:{ri.ID}, name:{ri.Name}");
                        }
                    }
                    if (RemoteAppList.Count > 0)
                    {
                        AppListVisible = true;
                        NoListVisible = false;
                        // Searches for the remembered window ID. When it is found, the matching
                        // position is bound and the method returns, skipping the assignment at the
                        // end.
                        if (OldAppSourceViewHwnd != -1)
                        {
                            int index = 0;
                            foreach (var p in RemoteAppList)
                            {
                                if (p.ID == OldAppSourceViewHwnd)
                                {
                                    BindingAppItemSelectIndex = index;
                                    return;
                                }
                                index++;
                            }
                        }
                    }
                    else
                    {
                        AppListVisible = false;
                        NoListVisible = true;
                        // An empty list forgets the remembered window, so the final assignment
                        // clears the selection to -1.
                        OldAppSourceViewHwnd = -1;
                    }
                    BindingAppItemSelectIndex = OldAppSourceViewHwnd;
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }
        /// <summary>
        /// Removes the app entry with this ID under the same lock as the rescan. An ID that is not
        /// present does nothing. The item is not disposed here.
        /// </summary>
        public void RemoveInvalidWnd(int hwnd)
        {
            lock (_syncLock)
            {
                if (_RemoteAppList != null)
                {
                    var itemToRemove = _RemoteAppList.FirstOrDefault(r => r.ID == hwnd);
                    if (itemToRemove != null)
                        _RemoteAppList.Remove(itemToRemove);
                }
            }
        }
        /// <summary>
        /// Returns true when IsWindowVisible reports the handle as not visible. The ID is used
        /// directly as the window handle.
        /// </summary>
        public bool CheckAppWindowIsVisiable(int id)
        {
            return !Win32APIUtil.IsWindowVisible(new IntPtr(id));
        }
        /// <summary>
        /// 是否需要過濾掉此標題
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        private bool FilterEVROVIAWnd(string title)
        {
            // Null or empty titles are never filtered. Matching is ordinal and case-sensitive, so
            // "message box" does not match "Message Box".
            if (string.IsNullOrEmpty(title))
                return false;
            foreach (string k in filterTitleList)
            {
                if (title.Contains(k))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Sends an incremental update to its handler. InitData seeds empty lists, and
        /// RefreshAction plus the four UI response types share the diff handler. Any other update
        /// type is ignored.
        /// </summary>
        public void DataUpdatedAction(AppWindowData appWindowData)
        {
            switch (appWindowData.updateType)
            {
                case AppWindowHelpeUpdate_Type.InitData:
                    UdateInitData(appWindowData);
                    break;

                case AppWindowHelpeUpdate_Type.RefreshAction:
                    UpdateDataByResponseType(appWindowData);
                    break;
                case AppWindowHelpeUpdate_Type.UIUpdateResponse:
                case AppWindowHelpeUpdate_Type.UIDeleteWindowResponse:
                case AppWindowHelpeUpdate_Type.UIMinimizedWindowResponse:
                case AppWindowHelpeUpdate_Type.UINormalWindowResponse:
                    UpdateDataByResponseType(appWindowData);
                    break;
            }

        }
        /// <summary>
        /// Fills the list named by windowType only when that list is empty, so a repeated InitData
        /// cannot duplicate entries.
        /// </summary>
        private void UdateInitData(AppWindowData appWindowData)
        {
            try
            {
                if (appWindowData == null)
                    return;
                if (appWindowData.updateType == AppWindowHelpeUpdate_Type.InitData)
                {
                    if (appWindowData.windowType == VideoSrcType.Screen)
                    {
                        if (_RemoteDesktopList.Count() == 0)
                        {
                            foreach (var item in appWindowData.sourceViewList)
                            {
                                var newItem = new RemoteItem();
                                newItem.Name = item.Name;
                                newItem.ID = item.ID;
                                // Screen entries never show a restore button, whatever the call
                                // type.
                                newItem.IsShowRestoreButton = false;
                                newItem.IsMinimized = item.IsMinimized;
                                newItem.AppName = item.AppName;
                                newItem.AppTileTip = item.AppTileTip;
                                if (_callType == LocalShareListUseInfo.LocalShareList_Call_Type.MainUI_Call)
                                {
                                    newItem.IsSupportZoomIn = true;
                                }
                                // The source type is copied before UpdateThumbnail, because the
                                // normal-window path passes it to GetThumbnail.
                                newItem.sourceViewType = item.sourceViewType;
                                UpdateThumbnail(newItem);
                                _RemoteDesktopList.Add(newItem);
                            LogUtil.LogInfo($"[ListViewModel] - Add sceen token:{TokenID}, hwnd:{newItem.ID}, name:{newItem.Name}, Minimized:{newItem.IsMinimized}");
                            }
                        }
                    }
                    if (appWindowData.windowType == VideoSrcType.Camera)
                    {
                        if (_RemoteAppList.Count() == 0)
                        {

                            foreach (var item in appWindowData.sourceViewList)
                            {
                                var newItem = new RemoteItem();
                                newItem.Name = item.Name;
                                newItem.ID = item.ID;
                                if (_callType == LocalShareListUseInfo.LocalShareList_Call_Type.SessionPermission_Call)
                                {
                                    newItem.IsShowRestoreButton = false;
                                }
                                else
                                {
                                    newItem.IsShowRestoreButton = true;
                                }
                                newItem.IsMinimized = item.IsMinimized;
                                // The thumbnail is chosen from IsMinimized: a minimized item gets
                                // the placeholder, and any other item has a live thumbnail fetched
                                // by ID.
                                UpdateThumbnail(newItem);
                                newItem.AppName = item.AppName;
                                newItem.AppTileTip = item.AppTileTip;
                                if (_callType == LocalShareListUseInfo.LocalShareList_Call_Type.MainUI_Call)
                                {
                                    newItem.IsSupportZoomIn = true;
                                }
                                LogUtil.LogInfo($"[ListViewModel] - Add app window token:{TokenID}, hwnd:{newItem.ID}, name:{newItem.Name}, Minimized:{newItem.IsMinimized}");
                                _RemoteAppList.Add(newItem);
                            }
                            // Only the app branch updates the visibility flags. The screen branch
                            // above leaves them as they were.
                            if (_RemoteAppList.Count() > 0)
                            {
                                NoListVisible = false;
                                AppListVisible = true;
                            }
                            else
                            {
                                NoListVisible = true;
                                AppListVisible = false;
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                LogUtil.LogError(e);
            }
        }
        /// <summary>
        /// Applies a change set in a fixed order: removals first, then in-place updates, then
        /// additions, and finally, for a RefreshAction only, the remembered item is selected again.
        /// Items are matched by ID, so an update for an ID that is not present is ignored.
        /// </summary>
        private void UpdateDataByResponseType(AppWindowData appWindowData)
        {
            try
            {
                if (appWindowData == null)
                    return;
                if (appWindowData.windowType == VideoSrcType.Screen)
                {
                    //共享視窗移除
                    foreach (var item in appWindowData.itemsToRemove)
                    {
                        // The index is incremented before the comparison, so it ends up at the
                        // match's position. For IDs [5, 9, 12], removing 9 stops at index 1.
                        int indexToRemove = -1;
                        bool _isRemove = false;
                        int hwndToRemove = -1;
                        foreach (var i in _RemoteDesktopList)
                        {
                            indexToRemove++;
                            if (i.ID == item.ID)
                            {
                                hwndToRemove = i.ID;
                                // The removed item is disposed before it leaves the collection, so
                                // it must not be used again.
                                i.Dispose();
                                _isRemove = true;
                            LogUtil.LogInfo($"[ListViewModel] - Remove screen token:{TokenID}, hwnd:{i.ID}, name:{i.Name}");
                                break;
                            }
                        }
                        // Removal happens after the enumeration has ended, because changing an
                        // ObservableCollection while enumerating it would throw.
                        if (indexToRemove >= 0 && _isRemove)
                        {
                            // Removing the remembered screen clears both the remembered value and
                            // the bound selection.
                            if (hwndToRemove == OldScreenSourceViewHwnd)
                            {
                                OldScreenSourceViewHwnd = -1;
                                BindingScreenItemSelectIndex = -1;
                            }
                            _RemoteDesktopList.RemoveAt(indexToRemove);
                        }
                    }
                    //更新Item
                    foreach (var item in appWindowData.itemsToUpdate)
                    {
                        var existingItem = _RemoteDesktopList.FirstOrDefault(r => r.ID == item.ID);
                        if (existingItem != null)
                        {
                            UpdateItem(existingItem, item, appWindowData.updateType);
                        }
                    }
                    //新增item
                    foreach (var item in appWindowData.itemsToAdd)
                    {
                        var newItem = new RemoteItem();
                        newItem.Name = item.Name;
                        newItem.ID = item.ID;
                        if (_callType == LocalShareListUseInfo.LocalShareList_Call_Type.SessionPermission_Call)
                        {
                            newItem.IsShowRestoreButton = false;
                        }
                        else
                        {
                            newItem.IsShowRestoreButton = true;
                        }
                        newItem.IsMinimized = item.IsMinimized;
                        newItem.AppName = item.AppName;
                        newItem.AppTileTip = item.AppTileTip;
                        newItem.sourceViewType = item.sourceViewType;
                        UpdateThumbnail(newItem);
                        if (_callType == LocalShareListUseInfo.LocalShareList_Call_Type.MainUI_Call)
                        {
                            newItem.IsSupportZoomIn = true;
                        }
                        LogUtil.LogInfo($"[ListViewModel] - Add new screen token:{TokenID}, hwnd:{newItem.ID}, name:{newItem.Name}, Minimized:{newItem.IsMinimized}");
                        _RemoteDesktopList.Add(newItem);
                    }
                    // Only a RefreshAction reselects. UI response updates keep whatever index is
                    // bound at that point.
                    if (appWindowData.updateType == AppWindowHelpeUpdate_Type.RefreshAction)
                    {
                        if (OldScreenSourceViewHwnd != -1)
                        {
                            int index = 0;
                            foreach (var p in _RemoteDesktopList)
                            {
                                if (p.ID == OldScreenSourceViewHwnd)
                                {
                                    BindingScreenItemSelectIndex = index;
                                    break;
                                }
                                index++;
                            }
                        }
                    }
                } //共享Screen
                else if (appWindowData.windowType == VideoSrcType.Camera) //共享桌面程式
                {
                    //共享應用程式視窗移除
                    foreach (var item in appWindowData.itemsToRemove)
                    {
                        int indexToRemove = -1;
                        bool _isRemove = false;
                        int hwndToRemove = -1;
                        foreach (var i in _RemoteAppList)
                        {
                            indexToRemove++;
                            if (i.ID == item.ID)
                            {
                                hwndToRemove = i.ID;
                                i.Dispose();
                                LogUtil.LogInfo($"[ListViewModel] - Remove app window token:{TokenID}, hwnd:{i.ID}, name:{i.Name}, Minimized:{i.IsMinimized}");
                                _isRemove = true;
                                break;
                            }
                        }
                        if (indexToRemove >= 0 && _isRemove)
                        {
                            // When the shared window disappears, the selection and the remembered
                            // ID are both cleared before the item is removed, so the index never
                            // points past the list.
                            if (hwndToRemove == OldAppSourceViewHwnd)
                            {
                                OldAppSourceViewHwnd = -1;
                                BindingAppItemSelectIndex = -1;
                            }
                            _RemoteAppList.RemoveAt(indexToRemove);
                        }
                    }
                    // In the session-permission view, a minimize response hides the restore button
                    // on every window except the remembered one. This runs before the updates, so
                    // UpdateItem can set the remembered window's button again.
                    if (_callType == LocalShareListUseInfo.LocalShareList_Call_Type.SessionPermission_Call)
                    {
                        if (appWindowData.updateType == AppWindowHelpeUpdate_Type.UIMinimizedWindowResponse)
                        {
                            //當UIAction-minimized 時，只有共享的視窗顯示
                            foreach (var i in _RemoteAppList)
                            {
                                // If nothing is remembered (a negative value), no button is
                                // changed by this pass.
                                if (OldAppSourceViewHwnd >= 0)
                                {
                                    if (OldAppSourceViewHwnd != i.ID)
                                    {
                                        i.IsShowRestoreButton = false;
                                    }
                                }
                            }
                        }
                    }
                    //更新Item
                    foreach (var item in appWindowData.itemsToUpdate)
                    {
                        var existingItem = _RemoteAppList.FirstOrDefault(r => r.ID == item.ID);
                        if (existingItem != null)
                        {
                            UpdateItem(existingItem, item, appWindowData.updateType);
                        }
                    }

                    //新增item
                    foreach (var item in appWindowData.itemsToAdd)
                    {
                        var newItem = new RemoteItem();
                        newItem.Name = item.Name;
                        newItem.ID = item.ID;
                        if (_callType == LocalShareListUseInfo.LocalShareList_Call_Type.SessionPermission_Call)
                        {
                            newItem.IsShowRestoreButton = false;
                        }
                        else
                        {
                            newItem.IsShowRestoreButton = true;
                        }

                        newItem.IsMinimized = item.IsMinimized;
                        UpdateThumbnail(newItem);
                        newItem.AppName = item.AppName;
                        newItem.AppTileTip = item.AppTileTip;
                        if (_callType == LocalShareListUseInfo.LocalShareList_Call_Type.MainUI_Call)
                        {
                            newItem.IsSupportZoomIn = true;
                        }
                        LogUtil.LogInfo($"[ListViewModel] - Add new app window token:{TokenID}, hwd:{newItem.ID}, name:{newItem.Name}, Minimized:{newItem.IsMinimized}");
                        _RemoteAppList.Add(newItem);
                    }
                    // Recomputed after every change set, so removing the last window switches to
                    // the empty view and drops the selection.
                    if (_RemoteAppList.Count() > 0)
                    {
                        NoListVisible = false;
                        AppListVisible = true;
                    }
                    else
                    {
                        NoListVisible = true;
                        AppListVisible = false;
                        OldAppSourceViewHwnd = -1;
                        BindingAppItemSelectIndex = -1;
                    }
                    if (appWindowData.updateType == AppWindowHelpeUpdate_Type.RefreshAction)
                    {
                        if (OldAppSourceViewHwnd != -1)
                        {
                            int index = 0;
                            foreach (var p in _RemoteAppList)
                            {
                                if (p.ID == OldAppSourceViewHwnd)
                                {
                                    BindingAppItemSelectIndex = index;
                                    break;
                                }
                                index++;
                            }
                        }
                    }
                } //共享應用程式
            }
            catch (Exception e)
            {
                LogUtil.LogError(e);
            }

        }
        /// <summary>
        /// Hides the restore button on every app entry. Screen entries are left unchanged.
        /// </summary>
        public void ResetAllRestoreButtons()
        {
            try
            {
                foreach (var item in _RemoteAppList)
                {
                    item.IsShowRestoreButton = false;
                }
            }
            catch (Exception e)
            {
                LogUtil.LogError(e);
            }
        }

        /// <summary>
        /// Copies the minimized state, refreshes the thumbnail, and then decides whether the
        /// restore button shows. In the session-permission view, only the remembered shared window
        /// can show it and only while minimized. In other views, any minimized item shows it.
        /// </summary>
        private void UpdateItem(RemoteItem existingItem, RemoteItem newItem, AppWindowHelpeUpdate_Type updateType)
        {
            existingItem.IsMinimized = newItem.IsMinimized;
            UpdateThumbnail(existingItem);

            if (_callType == LocalShareListUseInfo.LocalShareList_Call_Type.MainUI_Call)
            {
                existingItem.IsSupportZoomIn = true;
            }
            LogUtil.LogInfo($"[ListViewModel] - Update window token:{TokenID}, hwnd:{newItem.ID}, name:{newItem.Name},Minimized:{newItem.IsMinimized}");
            if (_callType == LocalShareListUseInfo.LocalShareList_Call_Type.SessionPermission_Call)
            {
                // This special case applies only to minimize and normal responses. A RefreshAction
                // in the session-permission view falls through and hides the button.
                if (updateType == AppWindowHelpeUpdate_Type.UIMinimizedWindowResponse || updateType == AppWindowHelpeUpdate_Type.UINormalWindowResponse)
                {
                    if (OldAppSourceViewHwnd >= 0 && OldAppSourceViewHwnd == existingItem.ID)
                    {
                        LogUtil.LogInfo($"[ListViewModel] - Update window token:{TokenID}, hwnd:{newItem.ID}, name:{newItem.Name},Minimized:{newItem.IsMinimized} in SessionPermission_Call");
                        // For example, if window 42 is remembered and then minimized, its button
                        // shows. When it is restored, the button hides again.
                        if (existingItem.IsMinimized)
                        {
                            existingItem.IsShowRestoreButton = true;
                        }
                        else
                        {
                            existingItem.IsShowRestoreButton = false;
                        }
                        return;
                    }
                }
            }
            // Reached for every item that is not the remembered shared window.
            if (_callType == LocalShareListUseInfo.LocalShareList_Call_Type.SessionPermission_Call)
            {
                existingItem.IsShowRestoreButton = false;
            }
            else
            {
                if (existingItem.IsMinimized)
                {
                    existingItem.IsShowRestoreButton = true;
                }
                else
                {
                    existingItem.IsShowRestoreButton = false;
                }
            }
        }

        /// <summary>
        /// A null item is ignored. Otherwise IsMinimized alone decides between the placeholder
        /// image and a live thumbnail.
        /// </summary>
        private void UpdateThumbnail(RemoteItem item)
        {
            if (item != null)
            {
                if (item.IsMinimized)
                {
                    UpdateWindowToMinimized(item);
                }
                else
                {
                    UpdateWindowToNormal(item);
                }
            }
        }

        private void UpdateWindowToNormal(RemoteItem item)
        {
            try
            {
                // If GetThumbnail throws, the error is logged, the old thumbnail is kept, and
                // IsMinimized is left unchanged, because the exception skips the next line.
                item.Thumbnail = BusinessLogic.ScreenAndApplicationList.GetThumbnail((int)item.sourceViewType, item.ID);
                item.IsMinimized = false;
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }

        private void UpdateWindowToMinimized(RemoteItem item)
        {
            try
            {
                // The flag is set before the asset is loaded, so a failed load still leaves the
                // item marked as minimized.
                item.IsMinimized = true;
                // Each call decodes a new bitmap from the bundled asset. No instance is shared
                // between items.
                item.Thumbnail = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri("avares://SharedUI/Resource/Assets/thumbnailMinimize.png")));
                LogUtil.LogInfo($"[ListViewModel] - Get minimized thumbnail, hwnd:{item.ID}, title:{item.Name}");
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }
        /// <summary>
        /// Maps a call type to its enum name as text. Any unlisted value falls back to
        /// "MainUI_Call".
        /// </summary>
        private string GetCallTypeStr(LocalShareListUseInfo.LocalShareList_Call_Type callType)
        {
            string result = "";
            switch (callType)
            {
                case LocalShareListUseInfo.LocalShareList_Call_Type.MainUI_Call:
                    result = "MainUI_Call";
                    break;
                case LocalShareListUseInfo.LocalShareList_Call_Type.SessionPermission_Call:
                    result = "SessionPermission_Call";
                    break;
                case LocalShareListUseInfo.LocalShareList_Call_Type.AcceptShareWindow_Call:
                    result = "AcceptShareWindow_Call";
                    break;
                default:
                    result = "MainUI_Call";
                    break;
            }
            return result;
        }
        /// <summary>
        /// 清除數據
        /// </summary>
        public void ClearAllData()
        {
            ClearRemoteItemList(_RemoteDesktopList);
            ClearRemoteItemList(_RemoteAppList);
        }

        /// <summary>
        /// Disposes each item and then empties the list. If a Dispose throws, the error is logged,
        /// later items are not disposed, and the list is not cleared.
        /// </summary>
        private void ClearRemoteItemList(ObservableCollection<RemoteItem> list)
        {
            try
            {
                if (list != null)
                {
                    foreach (var item in list)
                    {
                        item.Dispose();
                    }
                    list.Clear();
                }
            }
            catch (Exception e)
            {
                LogUtil.LogError(e);
            }
        }


        #endregion
        /// <summary>
        /// Maps a remembered ID back to a list position. Values below 10 are looked up in the
        /// screen list. Larger values are looked up in the app list, where the window's process
        /// name must also contain appType, ignoring case.
        /// </summary>
        public int FindHistoryHwnd(int hwnd, string appType)
        {
            if (hwnd == -1) return -1;
            if (hwnd >= 0 && hwnd < 10) //snapshot, screenId is 0~9
            {
                int ix = 0;
                foreach (var item in _RemoteDesktopList)
                {
                    if (item.ID == hwnd)
                    {
                        return ix;
                    }
                    ix++;
                }
            }
            else //window handle
            {
                int cx = 0;
                foreach (var item in _RemoteAppList)
                {
                    if (item.ID == hwnd)
                    {
                        // The process name is looked up again from the live handle, so a handle
                        // now owned by a different process gives -1 even if the ID matches.
                        string hprocessName = Win32APIUtil.GetProcessNameByHwnd(new IntPtr(item.ID));
                        if (hprocessName.Contains(appType, StringComparison.OrdinalIgnoreCase))
                            return cx;
                        return -1; //can not find hwnd
                    }
                    cx++;
                }
            }
            return -1;
        }
    }
}
