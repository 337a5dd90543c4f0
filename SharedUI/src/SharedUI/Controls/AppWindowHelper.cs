/*
 * Keeps the lists of shareable screens and application windows as observable collections on one
 * lazily created instance, and reports changes to listeners through
 * AppWindowHelperDataUpdatedAction as AppWindowData packets. UI commands arrive through
 * UIUpdateSourceViewAction, which routes them to handlers that change an item's minimized state,
 * remove an item, or start a rescan. The state and removal handlers hold _lockObject while they
 * edit the lists and raise the event. Each packet carries a ToList snapshot of the affected list
 * plus the items to update or remove, tagged with the source type and update kind. Per-item
 * thumbnails carry a deadline in LastGetThumbnailTime that HasChanges and IsTimeoutThumbnail
 * consult.
 */
using TALRORO.Common.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BusinessLogic;
using System.Threading.Tasks;
using BusinessLogic.WebRTC.VideoSources;
using SharedUI.Model;
using EVROVIAWndInfo = BusinessLogic.WebRTC.VideoSources.EVROVIAWndInfo;
using ReactiveUI;
using SharedUI.Resource;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace SharedUI.Controls
{
    public class AppWindowHelper : ReactiveObject
    {
        /// <summary>
        /// Lazy&lt;T&gt; with the default mode runs the factory at most once, even when several
        /// threads read Instance at the same time.
        /// </summary>
        private static readonly Lazy<AppWindowHelper> _lazy = new Lazy<AppWindowHelper>(() => {
            return new AppWindowHelper();
        });

        public static AppWindowHelper Instance => _lazy.Value;

        /// <summary>
        /// Taken by the restore, minimize and remove handlers, so two UI commands cannot edit the
        /// lists and raise the event at the same time.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// Substrings of window titles that FilterEVROVIAWnd matches, filled once by the
        /// constructor.
        /// </summary>
        private List<string> filterTitleList = new List<string>();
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
        /// Raised with one AppWindowData per list change; it runs on the thread that made the
        /// change, which is a thread-pool task for UILoaded and the scans, and inside the lock for
        /// the UI-command handlers.
        /// </summary>
        public event Action<AppWindowData> AppWindowHelperDataUpdatedAction;

        /// <summary>
        /// Window IDs below this value are treated as screens in UIRemoveHwnd; IDs of 10 and above
        /// go to the application list.
        /// </summary>
        private int _maxSceenHwn = 10;
        /// <summary>
        /// Seconds added to the current time to form a thumbnail deadline in UpdateThumbnail and
        /// UpdateItem.
        /// </summary>
        private int AppThumbnailTimeInterval = 30;

        /// <summary>
        /// Read as a skip guard by Refresh, ScanWindows and UILoaded, and cleared at the end of
        /// each of their tasks.
        /// </summary>
        private bool isRefresh;

        public AppWindowHelper()
        {
            SetupTitleFilterList();
        }

        /// <summary>
        /// Returns at once; the screen scan and then the application scan run on a thread-pool
        /// task, both tagged RefreshAction.
        /// </summary>
        public void Refresh()
        {
            Task.Run(() => {
                if (isRefresh)
                    return;

                LogUtil.LogInfo("[HelperScreen] - Respond to UI commands (refresh windows)");
                ScanScreens(AppWindowHelpeUpdate_Type.RefreshAction);

                LogUtil.LogInfo("[HelperAppWindow] - Respond to UI commands (refresh windows)");
                ScanAppWindows(AppWindowHelpeUpdate_Type.RefreshAction);

                isRefresh = false;
            });
        }

        /// <summary>
        /// Same sequence as Refresh, but tagged InitData so listeners treat the results as a first
        /// load rather than a refresh.
        /// </summary>
        public void ScanWindows()
        {
            Task.Run(() => {

                if (isRefresh)
                    return;

                ScanScreens(AppWindowHelpeUpdate_Type.InitData);
                ScanAppWindows(AppWindowHelpeUpdate_Type.InitData);

                isRefresh = false;
            });
        }

        /// <summary>
        /// Titles are matched as substrings, so any window whose title contains one of these
        /// entries counts as a match.
        /// </summary>
        private void SetupTitleFilterList() {
            filterTitleList.Add(AppResource.TitleName);
            filterTitleList.Add("OLEChannelWnd");
            filterTitleList.Add("PopupThumbnailWindow");
            filterTitleList.Add("Voice Request Window");
            filterTitleList.Add("Manage Permissions Window");
            filterTitleList.Add("Message Box");
            filterTitleList.Add("ManageShareAppToTokenWindow");
        }

        private void ScanScreens(AppWindowHelpeUpdate_Type type)
        { }

        private void ScanAppWindows(AppWindowHelpeUpdate_Type type) { }

        /// <summary>
        /// Removes each item of deleteList from sourceList by ID, one at a time through
        /// RemoveItemFromMemory; a null list on either side makes it a no-op.
        /// </summary>
        private void RemoveMonitorItemsFromList(List<RemoteItem> deleteList, ObservableCollection<RemoteItem> sourceList)
        {
            if (sourceList == null || deleteList == null)
            {
                return;
            }

            foreach (var item in deleteList)
            {
                LogUtil.LogInfo($"[AppWindowHelper] - Try deleting hwnd:{item.ID}, name:{item.Name}");
                RemoveItemFromMemory(item.ID, sourceList);
            }
        }

        /// <summary>
        /// Counts the position while walking the list and stops at the first matching ID, so index
        /// then points at that item. It disposes the item before removing it. With no match, or
        /// with an empty list that leaves index at -1, nothing is removed. Removal happens after
        /// the loop because changing an ObservableCollection while enumerating it throws. Any
        /// exception, such as one from Dispose, is logged, and the item then stays in the list.
        /// </summary>
        private void RemoveItemFromMemory(int deleteHwnd, ObservableCollection<RemoteItem> list)
        {
            try
            {
                int index = -1;
                bool isExist = false;

                foreach (var item in list)
                {
                    index++;

                    if (item.ID == deleteHwnd)
                    {
                        isExist = true;
                        item.Dispose();

                        LogUtil.LogInfo($"[AppWindowHelper] - Successfully deleted hwnd:{item.ID}, name:{item.Name} from memory");
                        break;
                    }
                }

                if (index >= 0 && isExist)
                    list.RemoveAt(index);
            }
            catch (Exception e)
            {
                LogUtil.LogError(e);
            }
        }

        /// <summary>
        /// Replays the current contents to listeners, screens first and then applications, both
        /// tagged InitData. ToList hands out a copy of each collection, so later list edits do not
        /// change the packet; the items themselves are shared.
        /// </summary>
        public void UILoaded()
        {
            Task.Run(() => {
                if (isRefresh)
                    return;

                AppWindowData sendObj1 = new AppWindowData();
                sendObj1.sourceViewList = _RemoteDesktopList.ToList();
                sendObj1.windowType = VideoSrcType.SCREEN;
                sendObj1.updateType = AppWindowHelpeUpdate_Type.InitData;
                AppWindowHelperDataUpdatedAction?.Invoke(sendObj1);

                AppWindowData sendObj2 = new AppWindowData();
                sendObj2.sourceViewList = _RemoteAppList.ToList();
                sendObj2.windowType = VideoSrcType.Application;
                sendObj2.updateType = AppWindowHelpeUpdate_Type.InitData;
                AppWindowHelperDataUpdatedAction?.Invoke(sendObj2);

                isRefresh = false;
            });
        }

        /// <summary>
        /// Commands are matched only against these four values; any other type is ignored. The
        /// Refresh command ignores hwnd.
        /// </summary>
        public void UIUpdateSourceViewAction(int hwnd, UIUpdateSourceView_Type type) {
            switch (type)
            {
                case UIUpdateSourceView_Type.RestoreWindowFromMinimized:
                    UIRestoreWindowFromMinimized(hwnd);
                    break;
                case UIUpdateSourceView_Type.DeleteWindow:
                    UIRemoveHwnd(hwnd);
                    break;
                case UIUpdateSourceView_Type.Refresh:
                    UIRefresh();
                    break;
                case UIUpdateSourceView_Type.MinimizedWindow:
                    UIMinimizedWindow(hwnd);
                    break;
                    
            }
        }

        /// <summary>
        /// Searches only the application list. The condition after the loop holds on every path, so
        /// a packet is sent even when no item matches; in that case itemsToUpdate is empty.
        /// itemsToRemove is always empty here.
        /// </summary>
        private void UIRestoreWindowFromMinimized(int hwnd)
        {
            try
            {
                lock (_lockObject)
                {
                    VideoSrcType videoSrcType = VideoSrcType.Application;

                    List<RemoteItem> itemsToUpdate = new List<RemoteItem>();
                    List<RemoteItem> itemsToRemove = new List<RemoteItem>();

                    foreach (var item in _RemoteAppList)
                    {
                        if (item != null && item.ID == hwnd)
                        {
                            videoSrcType = VideoSrcType.Application;
                            // IsMinimized is set before UpdateThumbnail because that method picks
                            // the live capture or the placeholder image from this flag.
                            item.IsMinimized = false;
                            UpdateThumbnail(item);
                            itemsToUpdate.Add(item);
                            break;
                        }
                    }

                    if (videoSrcType == VideoSrcType.Application)
                    {
                        LogUtil.LogInfo("[HelperAppWindow] - Respond to UI commands (restore minimized windows)");
                        AppWindowData sendObj = new AppWindowData();
                        sendObj.sourceViewList = _RemoteAppList.ToList();
                        sendObj.itemsToUpdate = itemsToUpdate;
                        sendObj.itemsToRemove = itemsToRemove;
                        sendObj.windowType = videoSrcType;
                        sendObj.updateType = AppWindowHelpeUpdate_Type.UINormalWindowResponse;
                        AppWindowHelperDataUpdatedAction?.Invoke(sendObj);
                    }
                }
            }
            catch(Exception exception)
            {
                LogUtil.LogError(exception);
            }
        }

        /// <summary>
        /// Mirror of UIRestoreWindowFromMinimized: it marks the matching application item as
        /// minimized, swaps its thumbnail through UpdateThumbnail, and sends the update tagged
        /// UIMinimizedWindowResponse.
        /// </summary>
        private void UIMinimizedWindow(int hwnd)
        {
            try
            {
                lock (_lockObject)
                {
                    VideoSrcType videoSrcType = VideoSrcType.Application;

                    List<RemoteItem> itemsToUpdate = new List<RemoteItem>();
                    List<RemoteItem> itemsToRemove = new List<RemoteItem>();

                    foreach (var item in _RemoteAppList)
                    {
                        if (item != null && item.ID == hwnd)
                        {
                            videoSrcType = VideoSrcType.Application;
                            item.IsMinimized = true;
                            UpdateThumbnail(item);
                            itemsToUpdate.Add(item);
                            break;
                        }
                    }

                    if (videoSrcType == VideoSrcType.Application)
                    {
                        LogUtil.LogInfo("[HelperAppWindow] - Respond to UI commands (restore minimized windows)");
                        AppWindowData sendObj = new AppWindowData();
                        sendObj.sourceViewList = _RemoteAppList.ToList();
                        sendObj.itemsToUpdate = itemsToUpdate;
                        sendObj.itemsToRemove = itemsToRemove;
                        sendObj.windowType = videoSrcType;
                        sendObj.updateType = AppWindowHelpeUpdate_Type.UIMinimizedWindowResponse;
                        AppWindowHelperDataUpdatedAction?.Invoke(sendObj);
                    }
                }
            }
            catch (Exception exception)
            {
                LogUtil.LogError(exception);
            }
        }

        private void UIRefresh() {
            Refresh();
        }

        /// <summary>
        /// Picks the list from the size of the ID: for example, hwnd 3 is below 10 and is removed
        /// from the screen list, while hwnd 65538 is removed from the application list. The
        /// packet's itemsToRemove holds a new RemoteItem that carries only the ID, so listeners
        /// must match by ID. The packet is sent even if the ID was not in the list.
        /// </summary>
        private void UIRemoveHwnd(int hwnd)
        {
            try
            {
                lock (_lockObject)
                {
                    List<RemoteItem> itemsToUpdate = new List<RemoteItem>();
                    List<RemoteItem> itemsToRemove = new List<RemoteItem>();
                    itemsToRemove.Add(new RemoteItem() { ID = hwnd });

                    if (hwnd < _maxSceenHwn)
                    {
                        RemoveItemFromMemory(hwnd, _RemoteDesktopList);
                        LogUtil.LogInfo("[HelperScreen] - Respond to UI commands (remove window handle)");
                        AppWindowData sendObj = new AppWindowData();
                        sendObj.sourceViewList = _RemoteDesktopList.ToList();
                        sendObj.itemsToUpdate = itemsToUpdate;
                        sendObj.itemsToRemove = itemsToRemove;
                        sendObj.windowType = VideoSrcType.SCREEN;
                        sendObj.updateType = AppWindowHelpeUpdate_Type.UIDeleteWindowResponse;
                        AppWindowHelperDataUpdatedAction?.Invoke(sendObj);
                    }
                    else
                    {
                        RemoveItemFromMemory(hwnd, _RemoteAppList);
                        LogUtil.LogInfo("[HelperAppWindow] - Respond to UI commands (remove window handle)");
                        AppWindowData sendObj = new AppWindowData();
                        sendObj.sourceViewList = _RemoteAppList.ToList();
                        sendObj.itemsToUpdate = itemsToUpdate;
                        sendObj.itemsToRemove = itemsToRemove;
                        sendObj.windowType = VideoSrcType.Application;
                        sendObj.updateType = AppWindowHelpeUpdate_Type.UIDeleteWindowResponse;
                        AppWindowHelperDataUpdatedAction?.Invoke(sendObj);
                    }
                }
            }
            catch (Exception exception)
            {
                LogUtil.LogError(exception);
            }
        }

        /// <summary>
        /// Refreshes the thumbnail to match IsMinimized, then stamps a deadline 30 seconds ahead.
        /// For example, a call at 12:00:00 sets LastGetThumbnailTime to 12:00:30, which
        /// IsTimeoutThumbnail later compares with the current time.
        /// </summary>
        private void UpdateThumbnail(RemoteItem item)
        {
            if (item != null)
            {
                if (item.IsMinimized)
                {
                    UpdateWindowToMinimized(item.ID, item);
                }
                else
                {
                    UpdateWindowToNormal(item.ID, item);
                }
                item.LastGetThumbnailTime = DateTime.Now.AddSeconds(AppThumbnailTimeInterval);
            }
        }

        /// <summary>
        /// Captures a fresh thumbnail through ScreenAndApplicationList.GetThumbnail, using the
        /// item's source type as an int and the window ID. A failed capture is logged, and the old
        /// thumbnail and flag stay as they were.
        /// </summary>
        private void UpdateWindowToNormal(int hwnd, RemoteItem item)
        {
            try
            {
                item.Thumbnail = ScreenAndApplicationList.GetThumbnail((int)item.sourceViewType, hwnd);
                item.IsMinimized = false;
                LogUtil.LogInfo($"[HelperAppWindow] - successfully restored minimized hwnd:{hwnd}, title:{item.Name}");
            }
            catch(Exception exception)
            {
                LogUtil.LogError(exception);
            }
        }

        /// <summary>
        /// Swaps in the bundled minimize placeholder only when the item already has a thumbnail; an
        /// item with a null thumbnail keeps null. The flag is set before the image load, so it
        /// holds even if loading the asset throws.
        /// </summary>
        private void UpdateWindowToMinimized(int hwnd, RemoteItem item)
        {
            try
            {
                item.IsMinimized = true;
                if (item.Thumbnail != null)
                {
                    item.Thumbnail = new Avalonia.Media.Imaging.Bitmap(AssetLoader.Open(new Uri("avares://SharedUI/Resource/Assets/thumbnailMinimize.png")));
                }
                LogUtil.LogInfo($"[HelperAppWindow] - successfully Minimized hwnd:{hwnd}, title:{item.Name}");
            }
            catch (Exception exception)
            {
                LogUtil.LogError(exception);
            }
        }

        /// <summary>
        /// Copies the identifying and state fields from newItem and clears IsNeedUpdate. The
        /// deadline set here is overwritten by UpdateThumbnail, which stamps a fresh one after
        /// fetching the image.
        /// </summary>
        private void UpdateItem(RemoteItem existingItem, RemoteItem newItem)
        {
            existingItem.Name = newItem.Name;
            existingItem.ID = newItem.ID;
            existingItem.AppName = newItem.AppName;
            existingItem.IsMinimized = newItem.IsMinimized;
            existingItem.IsNeedUpdate = false;
            existingItem.LastGetThumbnailTime = DateTime.Now.AddSeconds(AppThumbnailTimeInterval);
            UpdateThumbnail(existingItem);
        }

        /// <summary>
        /// Reports a change when the same ID flips between minimized and normal. It also reports
        /// one when both versions are normal, the new one is flagged IsNeedUpdate, and the old
        /// thumbnail's deadline has passed. A null oldItem counts as no change. Different IDs
        /// always give false.
        /// </summary>
        private bool HasChanges(RemoteItem newItem, RemoteItem oldItem)
        {
            if (oldItem == null)
            {
                return false;
            }

            if (newItem.ID == oldItem.ID && newItem.IsMinimized != oldItem.IsMinimized)
            {
                return true;
            }

            if (newItem.ID == oldItem.ID && !newItem.IsMinimized && !oldItem.IsMinimized && newItem.IsNeedUpdate)
            {
                // IsTimeoutThumbnail can move oldItem's deadline, so calling HasChanges also
                // changes state.
                if (IsTimeoutThumbnail(oldItem))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the title contains any entry of filterTitleList; a null or empty title is
        /// never matched.
        /// </summary>
        private bool FilterEVROVIAWnd(string title)
        {
            if (string.IsNullOrEmpty(title))
                return false;

            foreach (var filter in this.filterTitleList)
            {
                if (title.Contains(filter))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A null item counts as timed out. When the deadline has not passed, it is moved 30
        /// seconds earlier, so repeated checks reach the timeout sooner. For example, with a
        /// deadline of 12:00:30, a check at 12:00:05 returns false and sets the deadline to
        /// 12:00:00, and a check at 12:00:06 then returns true.
        /// </summary>
        private bool IsTimeoutThumbnail(RemoteItem item)
        {
            if (item == null)
            {
                return true;
            }

            if (item.LastGetThumbnailTime < DateTime.Now)
            {
                return true;
            }
            item.LastGetThumbnailTime = item.LastGetThumbnailTime.AddSeconds(-AppThumbnailTimeInterval);
            return false;
        }

        /// <summary>
        /// Disposes every item and then empties the list. If a Dispose throws, the error is logged,
        /// the remaining items are not disposed, and the list is not cleared.
        /// </summary>
        private void ClearRemoteDesktopItemList(ObservableCollection<RemoteDesktopItem> list)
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

        /// <summary>
        /// Same disposal and clearing as ClearRemoteDesktopItemList, for RemoteItem lists such as
        /// RemoteDesktopList and RemoteAppList.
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
    }
}
