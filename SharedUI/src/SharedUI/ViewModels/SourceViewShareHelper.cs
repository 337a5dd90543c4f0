/*
 * Keeps two observable lists of shareable sources, screens and application windows, in step with
 * what the platform's window manager reports, and exposes lookups over them by handle and index.
 * Refresh and FristLoad run a scan on a thread-pool task under a shared lock; each scan builds a
 * temporary list, diffs it by ID against the current list into removals, updates and additions,
 * applies them in place, then disposes the temporary items. Thumbnails come from the window
 * manager, or from a bundled placeholder image for minimized windows, and are refetched once an
 * item's timestamp has lapsed. The public lookup and mutation methods take the same lock as the
 * scans.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using BusinessLogic.Utils;
using BusinessLogic.WebRTC.VideoSources;
using TALRORO.Common.Util;
using PlatformAbstraction;
using ReactiveUI;
using SharedUI.Controls;
using SharedUI.ExtensionWindow;
using SharedUI.Model;

namespace SharedUI.ViewModels; 

/// <summary>
/// Plain holder of per-view UI state; the handle fields start at -1, the same value the helper's
/// lookups treat as no window.
/// </summary>
public class SourceViewUIStatus
{
    public int Hwnd = -1;
    public int SelectedHwnd = -1;
    public bool IsMinimized = false;
    public bool IsZoomIn = false;
    public bool IsShowShareIconOverlay = false;
} 

/// <summary>
/// Process-wide holder of the screen and app-window lists bound by the share views; use Instance,
/// built once on first access by the Lazy field at the end of the class.
/// </summary>
public class SourceViewShareHelper : ReactiveObject
{
    public static SourceViewShareHelper Instance => _lazySourceViewShare.Value; 
    /// <summary>
    /// Raised from the thread-pool task after a Refresh scan completes, including when the scan
    /// logged an exception, but not when the refresh was skipped.
    /// </summary>
    public event EventHandler RefreshFinishedEvent;
    /// <summary>
    /// Raised from the thread-pool task after FristLoad's first scan of screens and app windows.
    /// </summary>
    public event EventHandler LoadFinishedEvent;
	
	/// <summary>
	/// Serialises scans with the public lookup and mutation methods, so a list is never walked
	/// while a scan is changing it.
	/// </summary>
	private readonly object _lockObject = new object();
    
    // all screens and windows
    private ObservableCollection<RemoteItem> _RemoteDesktopList = new ObservableCollection<RemoteItem>();
    /// <summary>
    /// The setter raises a change notification only when a different collection is assigned; scans
    /// change the existing collection in place instead.
    /// </summary>
    public ObservableCollection<RemoteItem> RemoteDesktopList
    {
        get { return _RemoteDesktopList; }
        set
        {
            this.RaiseAndSetIfChanged(ref _RemoteDesktopList, value);
        }
    }

    private ObservableCollection<RemoteItem> _RemoteAppList = new ObservableCollection<RemoteItem>();
    public ObservableCollection<RemoteItem> RemoteAppList
    {
        get { return _RemoteAppList; }
        set
        {
            this.RaiseAndSetIfChanged(ref _RemoteAppList, value);
        }
    }

    private bool _NoListVisible = false;
    /// <summary>
    /// Set together with AppListVisible at the end of each app-window scan, so exactly one of the
    /// two is true after any scan that completes.
    /// </summary>
    public bool NoListVisible
    {
        get { return _NoListVisible; }
        set
        {
            this.RaiseAndSetIfChanged(ref _NoListVisible, value);
        }
    }
    
    private bool _AppListVisible = true;
    public bool AppListVisible
    {
        get { return _AppListVisible; }
        set
        {
            this.RaiseAndSetIfChanged(ref _AppListVisible, value);
        }
    }
    /// <summary>
    /// Title fragments whose windows are never added to the app list; matched as case-sensitive
    /// substrings by FilterEVROVIAWnd.
    /// </summary>
    private List<string> filterTitleList = new List<string>();
    
    /// <summary>
    /// Handles below this value are treated as screen IDs by RemoveWindow and FindHistoryHwnd, and
    /// handles at or above it as app windows.
    /// </summary>
    private int InvalidMaxSceenHwnd = 10;
    /// <summary>
    /// Seconds added to the current time to set an item's LastGetThumbnailTime, which
    /// IsTimeoutThumbnail later compares against.
    /// </summary>
    private int AppThumbnailTimeInterval = 30;
    /// <summary>
    /// Set and cleared inside ScanWindows, and read by Refresh to drop a request while a scan is
    /// running.
    /// </summary>
    private bool isRefresh;
    /// <summary>
    /// Passed to the window manager when app windows are listed.
    /// </summary>
    public uint ProcessID = 0; 

    public SourceViewShareHelper()
    {
        SetupTitleFilterList();
    }

    private void SetupTitleFilterList()
    {
        // Entries mix resource strings with fixed window titles; a title matching any of them
        // anywhere is filtered out.
        filterTitleList.Add(SharedUI.Resource.AppResource.TitleName);
        filterTitleList.Add("OLEChannelWnd");
        filterTitleList.Add("PopupThumbnailWindow");
        filterTitleList.Add("Voice Request Window");
        filterTitleList.Add("Manage Permissions Window"); 
        filterTitleList.Add("Message Box");
        filterTitleList.Add("EVROVIAExtensionWindow");
        filterTitleList.Add("ExtensionWindowBorder");
        filterTitleList.Add("ExtensionShareWindow");
        filterTitleList.Add(SharedUI.Resource.AppResource.AppName + " - ");
        filterTitleList.Add("Accept Share Window");
        filterTitleList.Add("Manage Devices");
        filterTitleList.Add("Voice Request Window");
        filterTitleList.Add(SharedUI.Resource.AppResource.AppStoreTitle);
        filterTitleList.Add("Clipboard Handler Window"); 
    }

    /// <summary>
    /// Returns at once and does the work on the thread pool; a call made while isRefresh is set
    /// only logs and returns.
    /// </summary>
    public void Refresh()
    {
        Task.Run(() =>
        {
            LogUtil.LogInfo($"[SourceViewHelper] - Start Refresh");
            {
                if (isRefresh)
                {
                    LogUtil.LogInfo("[SourceViewHelper] - Skipping refresh because the previous refresh has not yet completed");
                    return;
                }
                // Scans screens and then app windows under the lock, and the event below follows
                // once both are done.
                ScanWindows();
                RefreshFinishedEvent?.Invoke(this, EventArgs.Empty);
            }
        });
    }

    /// <summary>
    /// Used for the first population of both lists; it ignores isRefresh.
    /// </summary>
    public void FristLoad()
    {
        Task.Run(() =>
        {
            lock (_lockObject)
            { 
                // Screen thumbnails are fetched only when the permission check passes.
                ScanScreens(AppWindowHelpeUpdate_Type.RefreshAction, CheckPermission.Instance.CheckScreenAndAudioPermission());
                // App windows are listed without thumbnails here; a later ScanWindows fills in
                // every app item whose Thumbnail is still null.
                ScanAppWindows(AppWindowHelpeUpdate_Type.RefreshAction, false);
            }
            LoadFinishedEvent?.Invoke(this, EventArgs.Empty);
        });
    }

    public void ScanWindows()
    {
        try
        {
            lock (_lockObject)
            {
                // isRefresh is cleared only when both scans return normally, and each scan catches
                // and logs its own exceptions.
                isRefresh = true;

                LogUtil.LogInfo($"[SourceViewHelper] - Refresh all screens"); 
                ScanScreens(AppWindowHelpeUpdate_Type.RefreshAction, CheckPermission.Instance.CheckScreenAndAudioPermission());
                
                LogUtil.LogInfo($"[SourceViewHelper] - Refresh all application windows"); 
                // The permission check runs again, so screens and apps can see different results
                // if the permission changes between the two calls.
                ScanAppWindows(AppWindowHelpeUpdate_Type.RefreshAction, CheckPermission.Instance.CheckScreenAndAudioPermission());

                isRefresh = false;
            }
        }
        catch (Exception ex)
        {
            LogUtil.LogError(ex);
        }
    }
    
    /// <summary>
    /// The type argument is not read here; getThumbnail only controls whether screens added in this
    /// pass get a thumbnail.
    /// </summary>
    private void ScanScreens(AppWindowHelpeUpdate_Type type, bool getThumbnail = true)
    {
        try
        {
            var serverWindow = AppWindowManager.GetInstance().GetScreenWindows(); 

            // A null result leaves RemoteDesktopList unchanged.
            if (serverWindow == null)
            {
                LogUtil.LogInfo($"[SourceViewHelper] - No Screen");  
                return;
            }

            // Only its three item lists are filled, to hold the diff between the fresh scan and
            // RemoteDesktopList.
            var windowData = new AppWindowData();
            var newDesktopList = new ObservableCollection<RemoteItem>();

            // Builds a temporary item per reported screen. IsMinimized is never set here, so
            // screen items are always compared as not minimized.
            foreach (var window in serverWindow)
            {
                var newItem = new RemoteItem();
                newItem.Name = window.Title;
                newItem.ID = window.Id;
                newItem.AppTileTip = window.Title;
                newItem.IsNeedUpdate = true;
                newItem.sourceViewType = VideoSrcType.DESKTOP; 
                // Sets the thumbnail timestamp 30 seconds ahead, the same way UpdateThumbnail
                // does.
                newItem.LastGetThumbnailTime = DateTime.Now.AddSeconds(AppThumbnailTimeInterval);
                
                newDesktopList.Add(newItem);
                LogUtil.LogInfo($"[SourceViewHelper] - Screen hwnd:{newItem.ID}, name:{newItem.Name}"); 
            }

            // Empties the list the window manager returned once its data has been copied into
            // newDesktopList.
            ClearRemoteDesktopItemList(serverWindow);

            // Items whose ID is missing from the new scan, to be disposed and removed after
            // updates and additions.
            windowData.itemsToRemove = RemoteDesktopList
                .Where((RemoteItem d) => !newDesktopList.Any((RemoteItem n) => n.ID == d.ID))
                .ToList();

            // Items present in both lists for which HasChanges holds, either a changed minimized
            // state or a lapsed thumbnail timestamp.
            windowData.itemsToUpdate = newDesktopList.Where((RemoteItem d) =>
                RemoteDesktopList.Any((RemoteItem e) => e.ID == d.ID)
                && HasChanges(d, RemoteDesktopList.FirstOrDefault((RemoteItem e) => e.ID == d.ID))).ToList();
            
            // Copies fields onto the existing list item, so the bound object stays the same and
            // only its properties change.
            foreach (var item in windowData.itemsToUpdate)
            {
                var updateItem = RemoteDesktopList.FirstOrDefault((RemoteItem e) => e.ID == item.ID);

                if (updateItem != null)
                {
                    LogUtil.LogInfo($"[SourceViewHelper] - Update hwnd:{item.ID}, name:{item.Name}"); 
                    UpdateItem(updateItem, item);
                }
            }

            // Find new windows
            windowData.itemsToAdd = newDesktopList.Where((RemoteItem d) =>
                !RemoteDesktopList.Any((RemoteItem e) => e.ID == d.ID)).ToList();
            
            // Additions are copied into fresh RemoteItem objects because ClearRemoteItemList
            // disposes every item in newDesktopList at the end of the scan.
            foreach (var item in windowData.itemsToAdd)
            {
                LogUtil.LogInfo($"[SourceViewHelper] - Add hwnd:{item.ID}, name:{item.Name}");
                
                 var newItem = new RemoteItem()
                {
                    Name = item.Name,
                    ID = item.ID,
                    IsShowRestoreButton = false,
                    IsMinimized = item.IsMinimized,
                    AppName = item.AppName,
                    AppTileTip = item.AppTileTip,
                    sourceViewType = item.sourceViewType,
                    LastGetThumbnailTime = item.LastGetThumbnailTime,
                };

                 // When false the screen is listed with no thumbnail; unlike ScanAppWindows, this
                 // method has no later pass that fills missing screen thumbnails.
                 if (getThumbnail)
                {
                    UpdateThumbnail(newItem);
                }
                
                RemoteDesktopList.Add(newItem);
            }

            // Removes after updates and additions; the removal list was computed beforehand, so
            // nothing just added can be in it.
            RemoveMonitorItemsFromList(windowData.itemsToRemove, RemoteDesktopList);

            // Must run last: updates and additions read from these temporary items, which are
            // disposed here.
            ClearRemoteItemList(newDesktopList);
        }
        catch (Exception ex)
        {
            LogUtil.LogError(ex); 
        }
    } 
    
    /// <summary>
    /// The restore button is shown exactly when the item is minimized, and zoom-in is enabled for
    /// every item passed in.
    /// </summary>
    private void UpdateUIButtonStatus(RemoteItem item)
    {
        if (item == null)
        {
            return;
        }
        
        item.IsShowRestoreButton = (item.IsMinimized) ? true : false;
        item.IsSupportZoomIn = true;  
    }

    /// <summary>
    /// Uses the same diff pattern as ScanScreens, but checks titles against filterTitleList before
    /// adding, registers additions with ExtendingWindowManager, and sets the visibility flags at
    /// the end.
    /// </summary>
    private void ScanAppWindows(AppWindowHelpeUpdate_Type type, bool isGetThumbnail = true)
    {
        try
        {
            // The result is iterated without a null check; a null result throws, the catch logs
            // it, and the lists and visibility flags keep their previous state.
            var appWindow = AppWindowManager.GetInstance().GetAppWindows((int)ProcessID); 
            
            var windowData = new AppWindowData();
            var newAppWndList = new ObservableCollection<RemoteItem>();

            foreach (var window in appWindow)
            {
                var newItem = new RemoteItem()
                {
                    Name = window.Title,
                    ID = window.Id,
                    AppTileTip = window.Title,
                    IsMinimized = window.IsMinimized,
                    IsNeedUpdate = true,
                    LastGetThumbnailTime = DateTime.Now.AddSeconds(AppThumbnailTimeInterval)
                };

                newAppWndList.Add(newItem);
                LogUtil.LogInfo($"[SourceViewHelper] - App has thumbnail hwnd:{newItem.ID}, name:{newItem.Name}");
            }

            // Existing items are removed, or updated below, whatever their title, because the
            // title filter applies only to additions.
            windowData.itemsToRemove = RemoteAppList
                .Where(d => !newAppWndList.Any(n => n.ID == d.ID)).ToList();
            
            // An update needs an existing item with the same ID and a result from HasChanges; an
            // unchanged, minimized item is left untouched.
            windowData.itemsToUpdate = newAppWndList.Where(d => RemoteAppList.Any(e => e.ID == d.ID) && HasChanges(d, RemoteAppList.FirstOrDefault(e => e.ID == d.ID))).ToList();
            foreach (var item in windowData.itemsToUpdate)
            {
                var updateItem = RemoteAppList.FirstOrDefault((RemoteItem e) => e.ID == item.ID);

                if (updateItem != null)
                {
                    LogUtil.LogInfo($"[SourceViewHelper] - Update hwnd:{item.ID}, name:{item.Name}");
                    UpdateItem(updateItem, item);
                }
            }

            // Find new windows
            windowData.itemsToAdd = newAppWndList.Where(d => !RemoteAppList.Any(e => e.ID == d.ID)).ToList();
            foreach (var item in windowData.itemsToAdd)
            {
                LogUtil.LogInfo($"[SourceViewHelper] - Add hwnd:{item.ID}, name:{item.Name}");
                
                // True means the title contains a filtered fragment, so the window is logged as an
                // addition but never enters RemoteAppList.
                if (!FilterEVROVIAWnd(item.Name, item.ID))
                {
                    var newItem = new RemoteItem()
                    {
                        Name = item.Name,
                        ID = item.ID,
                        IsShowRestoreButton = false,
                        IsMinimized = item.IsMinimized,
                        AppName = item.AppName,
                        AppTileTip = item.AppTileTip,
                        sourceViewType = item.sourceViewType,
                        LastGetThumbnailTime = item.LastGetThumbnailTime,
                    }; 
                    
                    if (isGetThumbnail)
                    {
                        UpdateThumbnail(newItem);
                    }
                    
                    RemoteAppList.Add(newItem);
                    // Additions are registered here, and removals are unregistered in
                    // RemoveMonitorItemsFromList, so the manager follows the list's membership.
                    ExtendingWindowManager.Instance.AddProcess(newItem);
                } 
            }

            // Fills thumbnails for items added during an earlier scan that skipped them, such as
            // FristLoad. It runs before removals, so items about to be removed can also get a
            // thumbnail.
            foreach (var item in RemoteAppList)
            {
                if (item.Thumbnail == null && isGetThumbnail)
                {
                    UpdateThumbnail(item);
                }
            }
            
            // Records a snapshot of the list before removals, together with the window type and
            // the update type passed in.
            windowData.sourceViewList = RemoteAppList.ToList();
            windowData.windowType = VideoSrcType.APP;
            windowData.updateType = type;
            
            RemoveMonitorItemsFromList(windowData.itemsToRemove, RemoteAppList);
            // Must follow the update and add loops, which read from these temporary items.
            ClearRemoteItemList(newAppWndList);

            // An empty list after removals shows the "no list" view instead of the app list.
            if (RemoteAppList.Count > 0)
            {
                NoListVisible = false;
                AppListVisible = true;
            }
            else
            {
                LogUtil.LogInfo($"[SourceViewHelper] - No App Windows");
                NoListVisible = true;
                AppListVisible = false;
            }
        } 
        catch (Exception ex)
        {
            LogUtil.LogError(ex); 
        }
    }

    /// <summary>
    /// Clears whichever list is passed in, and errors are logged rather than thrown.
    /// </summary>
    private void ClearRemoteDesktopItemList(IList<PlatformAbstraction.AppWindow> list)
    {
        try
        {
            if (list != null)
            {
                list.Clear();
            } 
        } 
        catch (Exception ex)
        { 
            LogUtil.LogError(ex);
        }
    }

    /// <summary>
    /// Returns true for a minimized-state change, or for two non-minimized items when the new item
    /// is marked for update and the old item's thumbnail timestamp has lapsed. A null old item
    /// counts as unchanged.
    /// </summary>
    private bool HasChanges(RemoteItem newItem, RemoteItem oldItem)
    {
        if (oldItem == null)
        {
            return false;
        }
        
        // For example, a window reported minimized while the stored item is not yields true, so
        // UpdateItem refreshes it and shows the placeholder image.
        if (newItem.ID == oldItem.ID && newItem.IsMinimized != oldItem.IsMinimized)
        {
            return true;
        }
        
        // IsTimeoutThumbnail is evaluated last, and only when the earlier conditions hold, because
        // it can modify oldItem's timestamp.
        if (newItem.ID == oldItem.ID 
            && newItem.IsMinimized == false 
            && oldItem.IsMinimized == false
            && newItem.IsNeedUpdate == true
            && IsTimeoutThumbnail(oldItem))
        {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Returns true when the title contains any filter fragment; a null or empty title is never
    /// filtered. The hwnd argument is not used in the check.
    /// </summary>
    private bool FilterEVROVIAWnd(string title, int hwnd)
    {
        if (string.IsNullOrEmpty(title))
        {
            return false;
        }

        foreach (var item in filterTitleList)
        {
            if (title.Contains((string) item))
            { 
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A null item or a past timestamp counts as lapsed. Otherwise the timestamp is moved back by
    /// the interval. For example, with a thumbnail taken at T, the stamp is T+30; a check at T+5
    /// finds it still ahead and moves it to T; a check at T+10 then finds it lapsed.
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
        else
        {
            // This side effect makes a thumbnail become due after at most two checks, even when
            // checks come sooner than 30 seconds apart.
            item.LastGetThumbnailTime = item.LastGetThumbnailTime.AddSeconds(-AppThumbnailTimeInterval);
        }

        return false;
    }

    /// <summary>
    /// For each item to delete, disposes and removes the matching entry in sourceList and
    /// unregisters its ID with ExtendingWindowManager; this runs for screen lists as well as app
    /// lists.
    /// </summary>
    private void RemoveMonitorItemsFromList(List<RemoteItem> deleteList, ObservableCollection<RemoteItem> sourceList)
    {
        if (sourceList == null || deleteList == null)
        {
            return;
        }
        
        foreach (var remove in deleteList)
        {
            LogUtil.LogInfo($"[SourceViewHelper] - Try deleting hwnd:{remove.ID}, name:{remove.Name}");
            RemoveItemFromMemory(remove.ID, sourceList);
            // Runs whether or not the item was found in sourceList.
            ExtendingWindowManager.Instance.RemoveProcess(remove.ID);
        }
    }
    
    /// <summary>
    /// Only the first item with the given ID is disposed and removed; if none matches, the list is
    /// left unchanged.
    /// </summary>
    private void RemoveItemFromMemory(int deleteHwnd, ObservableCollection<RemoteItem> list)
    {
        try
        {
            int index = -1;
            bool bFind = false;
            foreach (var item in list)
            {
                index++;
                if (item.ID == deleteHwnd)
                {
                    bFind = true;  
                    item.Dispose();
                    LogUtil.LogInfo($"[SourceViewHelper] - Successfully deleted hwnd:{item.ID}, name:{item.Name} from memory");
                    break;
                }
            }

            // bFind guards the removal: after a full loop with no match, index points at the last
            // item and must not be removed.
            if ((index >= 0) & (bFind == true))
            {
                list.RemoveAt(index);
            }
        }
        catch (Exception ex)
        { 
            LogUtil.LogError(ex);
        }
    }
    
    /// <summary>
    /// Disposes every item and then empties the list; used for the temporary lists built by the
    /// scans.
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
        catch (Exception ex)
        { 
            LogUtil.LogError(ex);
        }
    }

    /// <summary>
    /// Refreshes the button flags, sets the thumbnail according to IsMinimized, and restarts the
    /// 30-second thumbnail timer.
    /// </summary>
    private void UpdateThumbnail(RemoteItem item)
    {
        if (item != null)
        {
            UpdateUIButtonStatus(item);

            // Minimized windows get the bundled placeholder image rather than a capture from the
            // window manager.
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
    /// Replaces the thumbnail with one from the window manager, keyed by the item's source type as
    /// an int and its handle; on an exception the old thumbnail is kept.
    /// </summary>
    private void UpdateWindowToNormal(int hwnd, RemoteItem item)
    {
        try
        {
            var appWindowMgr = PlatformAbstraction.AppWindowManager.GetInstance();
            item.Thumbnail = appWindowMgr.GetThumbnail((int)item.sourceViewType, hwnd);
        }
        catch (Exception ex)
        {
            LogUtil.LogError(ex); 
        }
    }

    /// <summary>
    /// Marks the item minimized and swaps its existing thumbnail for the bundled placeholder. An
    /// item with no thumbnail keeps none, which ScanAppWindows later treats as a missing thumbnail.
    /// </summary>
    private void UpdateWindowToMinimized(int hwnd, RemoteItem item)
    {
        try
        {
            item.IsMinimized = true;
                
            if (item.Thumbnail != null)
            {
                item.Thumbnail = 
                    new Bitmap(AssetLoader.Open(new Uri("avares://SharedUI/Resource/Assets/thumbnailMinimize.png")));
            }
            
            LogUtil.LogInfo($"[SourceViewHelper] - successfully Minimized hwnd:{hwnd}, title:{item.Name}");
        }
        catch (Exception ex)
        { 
            LogUtil.LogError(ex);
        }
    }

    /// <summary>
    /// Copies the scanned values onto the bound item, clears IsNeedUpdate, and then fetches a new
    /// thumbnail.
    /// </summary>
    private void UpdateItem(RemoteItem existingItem, RemoteItem newItem)
    {
        existingItem.Name = newItem.Name;
        existingItem.ID = newItem.ID;
        existingItem.AppName = newItem.AppName;
        
        // For example, Name "Report" with AppName "Editor" gives the tip "Report (Editor)". The
        // scans never set AppName, so their updates set the tip to the name alone.
        if (existingItem.AppName != null)
        {
            existingItem.AppTileTip = newItem.Name + " (" + newItem.AppName + ")";
        }
        else
        {
            existingItem.AppTileTip = newItem.Name;
        }
        
        existingItem.IsMinimized = newItem.IsMinimized;
        existingItem.IsNeedUpdate = false;
        existingItem.LastGetThumbnailTime = DateTime.Now.AddSeconds(AppThumbnailTimeInterval);
        
        // Called after IsMinimized is copied, so the thumbnail matches the new state.
        UpdateThumbnail(existingItem);
    }  

    /// <summary>
    /// Checks both lists because a handle may belong to a screen or an app window; the first match
    /// in each list is un-minimized and gets a new thumbnail.
    /// </summary>
    public void RestoreWindowFromMinimized(int hwnd)
    {
        try
        {
            lock (_lockObject)
            {
                foreach (var item in _RemoteDesktopList)
                {
                    if ((item != null) && (item.ID == hwnd))
                    {
                        item.IsMinimized = false;
                        UpdateThumbnail(item);
                        break;
                    }
                }

                foreach (var item in _RemoteAppList)
                {
                    if ((item != null) && (item.ID == hwnd))
                    {
                        item.IsMinimized = false;
                        UpdateThumbnail(item);
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        { 
            LogUtil.LogError(ex);
        }
    }
    
    /// <summary>
    /// Chooses the list by handle value alone: below InvalidMaxSceenHwnd means screens, otherwise
    /// apps. Unlike a scan, it does not unregister the handle from ExtendingWindowManager.
    /// </summary>
    public void RemoveWindow(int hwnd)
    {
        try
        {
            lock (_lockObject)
            {
                if (hwnd < InvalidMaxSceenHwnd)
                {
                    RemoveItemFromMemory(hwnd, _RemoteDesktopList);
                }
                else
                {
                    RemoveItemFromMemory(hwnd, _RemoteAppList);
                }
            }
        }
        catch (Exception ex)
        { 
            LogUtil.LogError(ex);
        }
    }
    
    /// <summary>
    /// Only app windows are searched; a screen handle is ignored.
    /// </summary>
    public void MinimizedWindow(int hwnd)
    {
        try
        {
            lock (_lockObject)
            {
                foreach (var item in _RemoteAppList)
                {
                    if ((item != null) && (item.ID == hwnd))
                    {
                        item.IsMinimized = true;
                        UpdateThumbnail(item);
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        { 
            LogUtil.LogError(ex);
        }
    }

    /// <summary>
    /// Updates the first item with this handle, searching screens and then apps; showing the
    /// overlay also copies the item's name into RemoteNameTip.
    /// </summary>
    public void UpdateShareIconOverlay(int hwnd, bool bShow)
    {
        try
        {
            lock (_lockObject)
            { 
                // -1 is treated as no window, and nothing is changed.
                if (hwnd == -1)
                {
                    return;
                }

                foreach (var item in _RemoteDesktopList)
                {
                    if (item.ID == hwnd)
                    { 
                        item.IsShowIconOverlay = bShow;
                        if (bShow)
                        {
                            item.RemoteNameTip = item.Name;
                        }
                        return;
                    }
                }
                
                foreach (var item in _RemoteAppList)
                {
                    if (item.ID == hwnd)
                    { 
                        item.IsShowIconOverlay = bShow;
                        if (bShow) 
                        {
                            item.RemoteNameTip = item.Name;
                        }
                        return;
                    }
                }
            }
        }
        catch (Exception ex)
        { 
            LogUtil.LogError(ex);
        }
    }

    /// <summary>
    /// Returns the list index of a handle, or -1. Screens are found only for DESKTOP with a handle
    /// in 0 to 9; any other handle with DESKTOP returns -1.
    /// </summary>
    public int FindHistoryHwnd(int hwnd, string appType, VideoSrcType type)
    {
        try
        {
            lock (_lockObject)
            {
                if (hwnd == -1)
                {
                    return -1;
                }
                
                if ((hwnd >= 0 && hwnd < InvalidMaxSceenHwnd) && type == VideoSrcType.DESKTOP)
                {
                    int index = 0;
                    foreach (var item in _RemoteDesktopList)
                    {
                        if (item.ID == hwnd)
                        {
                            return index;
                        }
                        index++;
                    }
                }
                else
                {
                    if (type == VideoSrcType.APP)
                    {
                        int index = 0;
                        foreach (var item in _RemoteAppList)
                        {
                            if (item.ID == hwnd)
                            {
                                // An app handle counts only if its process name contains appType,
                                // ignoring case; a matching handle in a different process returns
                                // -1 without searching further.
                                if (AppWindowManager.GetInstance().GetProcessName(item.ID).Contains(appType,
                                        StringComparison.OrdinalIgnoreCase))
                                {
                                    return index;
                                }

                                return -1;
                            }
                            index++;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogUtil.LogError(ex); 
        }
        
        return -1;
    }
    
    /// <summary>
    /// Any type other than DESKTOP or APP gives 0, as does an exception.
    /// </summary>
    public int GetCount(VideoSrcType type)
    {
        try
        {
            lock (_lockObject)
            {
                if (type == VideoSrcType.DESKTOP)
                {
                    return _RemoteDesktopList.Count;
                }
                else if (type == VideoSrcType.APP)
                {
                    return _RemoteAppList.Count;
                }
            }
        }
        catch (Exception ex)
        {
            LogUtil.LogError(ex); 
        }
        
        return 0;
    }

    /// <summary>
    /// Returns the ID and name at an index in the chosen list; an index past the end, or an unknown
    /// type, gives (-1, "").
    /// </summary>
    public (int, string) GetHWndAndName(VideoSrcType type, int index)
    {
        try
        {
            lock (_lockObject)
            {
                if (type == VideoSrcType.DESKTOP)
                {
                    if ((_RemoteDesktopList.Count - 1) >= index)
                    {
                        var item = _RemoteDesktopList[index];
                        if (item != null)
                        {
                            return (item.ID, item.Name);
                        }
                    }
                }
                else if (type == VideoSrcType.APP)
                {
                    if ((_RemoteAppList.Count - 1) >= index)
                    { 
                        var item = _RemoteAppList[index];
                        if (item != null)
                        {
                            return (item.ID, item.Name);
                        }
                    }
                } 
            } 
        }
        catch (Exception ex)
        { 
            LogUtil.LogError(ex);
        }
        
        return (-1, "");
    }

    /// <summary>
    /// Like FindHistoryHwnd but with no range or process-name check: any non-negative handle is
    /// searched in the list the type selects.
    /// </summary>
    public int GetHwndIndex(int hwnd, VideoSrcType type)
    {
        if (hwnd < 0)
        {
            return -1;
        }
        
        try
        {
            lock (_lockObject)
            {
                if (type == VideoSrcType.DESKTOP)
                {
                    int index = 0;
                    foreach (var item in RemoteDesktopList)
                    {
                        if (item.ID == hwnd)
                        {
                            return index;
                        }
                        index++;
                    }
                }
                else if (type == VideoSrcType.APP)
                {
                    int index = 0;
                    foreach (var item in RemoteAppList)
                    {
                        if (item.ID == hwnd)
                        {
                            return index;
                        }
                        index++;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogUtil.LogError(ex); 
        }
        
        return -1;
    }
    
    /// <summary>
    /// Lazy's default mode is thread-safe, so the first concurrent calls to Instance still create a
    /// single helper.
    /// </summary>
    private static readonly Lazy<SourceViewShareHelper> _lazySourceViewShare =
        new Lazy<SourceViewShareHelper>(() => new SourceViewShareHelper());
} 
