/*
 * Builds the list of shareable sources, grouped by display category. SetupModel scans screens and
 * then application windows on a worker task and posts each item to the UI thread. There,
 * AddGroupItem files the item into a group and creates the group on first use. RemoveFileItem
 * takes an item out again and drops its group once the group is empty. Sources without a thumbnail
 * are left out, and so are windows whose title contains a filter string.
 */
using Avalonia.Data.Converters;
using ReactiveUI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia;
using Avalonia.Threading;
using TALRORO.Common.Util;
using SharedUI.Model;
using SharedUI.Resource;

namespace SharedUI.ViewModels;

public class ShareViewModel : ReactiveObject
{
    public ObservableCollection<ViewGroup> ViewGroups
    {
        get { return _viewGroups; }
        set => this.RaiseAndSetIfChanged(ref _viewGroups, value);
    }
    private ObservableCollection<ViewGroup> _viewGroups = new ObservableCollection<ViewGroup>();

    /// <summary>
    /// Substrings of window titles to hide from the list; filled once in the constructor.
    /// </summary>
    private List<string> filterTitleList;

    public ShareViewModel()
    {
        filterTitleList = new List<string>();
        filterTitleList.Add(AppResource.TitleName);
        filterTitleList.Add("OLEChannelWnd");
    }

    // Mapping for type display names
    private static readonly Dictionary<string, string> TypeMapping = new Dictionary<string, string>
    {
        {"Screen", "Screen"},
        {"Word", "Document Files"},
        {"PNG", "Image Files"},
        { "PDF", "PDF Files" }
    };
    /// <summary>
    /// 增加共享项
    /// </summary>
    /// <param name="remoteItem"></param>
    public void AddGroupItem(RemoteItem remoteItem)
    {
        if (remoteItem == null)
        {
            return;
        }

        var apptype = remoteItem.AppType;
        string groupName = apptype;
        // Lookup is case-sensitive, and any type not listed goes to Others, including the empty
        // AppType given to windows. For example, "Word" becomes "Document Files" and "word"
        // becomes "Others".
        if (TypeMapping.ContainsKey(apptype))
        {
            groupName = TypeMapping[apptype];
        }else
        {
            groupName = "Others";
        }

        // Matching ignores case, so an existing group is reused even when its stored name differs
        // only in case.
        var closeGroup = ViewGroups.FirstOrDefault(g => g.GroupName.Equals(groupName, StringComparison.OrdinalIgnoreCase));
        if (closeGroup == null) {
            closeGroup = new ViewGroup() {GroupName = groupName};
            ViewGroups.Add(closeGroup);
        }
        
        closeGroup.Items.Add(remoteItem);
    }

    /// <summary>
    /// 删除共享项
    /// </summary>
    /// <param name="item"></param>
    public void RemoveFileItem(RemoteItem item)
    {
        if (item != null)
        {
            string groupName = TypeMapping.ContainsKey(item.AppType) ? TypeMapping[item.AppType] : "Others";

            // Uses exact comparison, which finds the group AddGroupItem used because both names
            // come from the same mapping. If no group is found nothing changes, since a null count
            // is not equal to 0.
            var closeGroup = ViewGroups.FirstOrDefault(g => g.GroupName == groupName);
            closeGroup?.Items.Remove(item);

            if (closeGroup?.Items.Count == 0)
            {
                ViewGroups.Remove(closeGroup);
            }
        }
    }

    /// <summary>
    /// Scans on a worker thread and posts ViewGroups changes to the UI thread. Screens are added before
    /// windows.
    /// </summary>
    public void SetupModel()
    {
        // Nothing is cleared first, so calling this again adds every source a second time.
        System.Threading.Tasks.Task.Run(() =>
        {
            ScanSceen();
            ScanAppWnd();
        });
    }


    void ScanSceen()
    {
        var screenDevices = BusinessLogic.ScreenAndApplicationList.GetScreenList(0);
        if (screenDevices == null)
        {
            LogUtil.LogInfo("No Screen");
            return;
        }

        // An exception ends the scan without logging, and items already posted stay in the list.
        try
        {
            foreach (var temp in screenDevices)
            {
                // A screen that has no thumbnail is skipped; the later screens are still listed.
                if (temp.Thumbnail == null)
                {
                    continue;
                }

                var ri = new RemoteItem();
                ri.Name = temp.Name;
                ri.ID = temp.ID;
                ri.Thumbnail = temp.Thumbnail;
                ri.AppType = "Screen";
                // AddGroupItem changes bound collections, so it must run on the UI thread. Because
                // ri is declared inside the loop, each posted lambda captures its own item.
                Dispatcher.UIThread.Post(() => AddGroupItem(ri));
                
            }
        }
        catch (Exception ex)
        {
        }
    }

    void ScanAppWnd()
    {
        var appWnds = BusinessLogic.ScreenAndApplicationList.GetScreenList(1);
        if (appWnds == null)
        {
            LogUtil.LogInfo("No App Windows");
            return;
        }

        try
        {
            foreach (var temp in appWnds)
            {
                if (!FilterEVROVIAWnd(temp.Name) && temp.Thumbnail != null)
                {
                    var ri = new RemoteItem();
                    ri.Name = temp.Name;
                    ri.ID = temp.ID;
                    ri.Thumbnail = temp.Thumbnail;
                    ri.AppType = "";
                    Dispatcher.UIThread.Post(() => AddGroupItem(ri));
                }
            }
        }
        catch (Exception ex)
        {

        }
    }

    private bool FilterEVROVIAWnd(string title)
    {
        var ret = false;
        if (string.IsNullOrEmpty(title))
        {
            return false;
        }
        // Does not stop at the first match. The result is true when any filter is a case-sensitive
        // substring of the title; an empty or null title is never filtered.
        foreach (var titleFilter in filterTitleList)
        {
            if (title.Contains(titleFilter))
            {
                ret = true;
            }
        }
        return ret;
    }
}

public class ViewGroup : ReactiveObject
{
    public ObservableCollection<RemoteItem> Items { get; set; } = new ObservableCollection<RemoteItem>();
    public string GroupName { get; set; }

    public ViewGroup()
    {
        GroupName = "";
    }
}
