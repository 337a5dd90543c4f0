/*
 * Keeps a newest-first list of transfer progress rows bound to this list box, merging repeated
 * updates that share a transfer ID into one row. Calls made off the UI thread are reposted to it
 * before the collection is touched. Download rows also add or remove their real cloud path in a
 * shared download tracker as they start, finish or report 404.
 */
#nullable enable annotations
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using DataContract.Command;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.MainUI.Search;
using TALRORO.DriveMapping.MainUI.ShellMenu;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TALRORO.DriveMapping.Control;

public partial class ListDataView : ListBox
{
    protected override Type StyleKeyOverride => typeof(ListBox);
    public int ItemCount => this.DataItemList.Count;

    /// <summary>
    /// Bound as ItemsSource in the constructor, so inserts and removals here show up in the list
    /// directly.
    /// </summary>
    private readonly ObservableCollection<DataItems> DataItemList = new ObservableCollection<DataItems>();
    private int _limitQuntity = 100;

    public ListDataView()
    {
        InitializeComponent();
        this.ItemsSource = this.DataItemList;
    }

    public void CountAdd(TransferItem listitem)
    {
        if (!Dispatcher.CheckAccess())
        {
            // post any operation that should be done in the 
            //  ui thread so that all stuff works fine 
            Dispatcher.UIThread.Post(() => CountAdd(listitem));
            return;
        }
        // Drops the last row, which is the oldest because new rows are inserted at index 0. With
        // the limit at 100, a list of 101 falls to 100 and a new insert brings it back to 101, so
        // the list settles at limit+1 rows. The trim also runs when the update only refreshes an
        // existing row.
        if (this.DataItemList.Count > _limitQuntity)
        {
            int ii = this.DataItemList.Count - 1;
            DataItems? di = this.DataItemList[ii];
            if (di != null)
            {
                try
                {
                    this.DataItemList.Remove(di);
                }
                catch
                {
                    //skip
                }
            }
        }

        this.AddItem(listitem);
    }

    private void AddItem(TransferItem listitem)
    {
        // A nameless item shows its full path as its name, or an empty string when the path is
        // null.
        if (string.IsNullOrEmpty(listitem.ObjName))
        {
            string fullname = listitem.ObjPath ?? string.Empty;

            int filenamestart = fullname.LastIndexOfAny(new char[] { '/', '\\' });
            int len = fullname.Length;
            listitem.ObjName = fullname;
        }

        DataItems? dataitem = null;
        try
        {
            dataitem = this.DataItemList.Where(a => a._listItem.TransferItemID == listitem.TransferItemID).FirstOrDefault();
        }
        catch (Exception ex)
        {
            LogUtil.LogError(ex.Message + "---" + ex.StackTrace);
        }

        if (dataitem == null)//item is new
        {
            // A 404 download with no existing row is ignored, so it creates neither a row nor a
            // tracker entry.
            if ((listitem.Action == TransferAction.Download)
                    && (listitem.Precentage == 404))
            {
                return;
            }
            if (listitem.Action == TransferAction.Mkdir || listitem.Action == TransferAction.Export || listitem.Action == TransferAction.DriveSpace
                || listitem.Action == TransferAction.UserInfo || listitem.Action == TransferAction.OnlineUsers || listitem.Action == TransferAction.Log
                || listitem.Action == TransferAction.Logout)
            {
                dataitem = new DataItemsInfoOnly(listitem);
            }
            else
            {
                dataitem = new DataItemsFileRelated(listitem);
            }
            dataitem.Height = 40;
            dataitem.Margin = new Thickness(0, 1, 0, 1);
            this.DataItemList.Insert(0, dataitem);

            // An unfinished download registers its real cloud path in the tracker. The 404 and 100
            // branches below remove it.
            if ((listitem.Action == TransferAction.Download)
                    && (listitem.Precentage != 100))
            {
                string rpath = MapPathConversionHelper.ConvertMappedCloudPathToRealCloudPath(listitem.ObjPath);
                DownloadFileTrackerHelper.downloadTracker.Add(rpath);
            }
        }
        else
        {
            try
            {
                if ((listitem.Action == TransferAction.Download) && (listitem.Precentage == 404))
                {
                    string rpath = MapPathConversionHelper.ConvertMappedCloudPathToRealCloudPath(listitem.ObjPath);
                    DownloadFileTrackerHelper.downloadTracker.Remove(rpath);

                    // An existing download row that reports 404 is removed from the list, not
                    // updated.
                    DataItemList.Remove(dataitem);
                }
                else
                {
                    // Progress never moves backwards. A lower percentage is accepted only if it
                    // carries a message, so 40 arriving after 60 is dropped, but 40 with a message
                    // replaces the row.
                    if (listitem.Precentage >= dataitem._listItem.Precentage
                        || !string.IsNullOrEmpty(listitem.Message))
                    {
                        dataitem._listItem = listitem;
                        dataitem.LoadData();
                    }
                }
                if ((listitem.Action == TransferAction.Download) && (listitem.Precentage == 100))
                {
                    string rpath = MapPathConversionHelper.ConvertMappedCloudPathToRealCloudPath(listitem.ObjPath);
                    DownloadFileTrackerHelper.downloadTracker.Remove(rpath);
                }

            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message + "---" + ex.Source);
            }
        }

    }

    public void Clear()
    {
        this.DataItemList.Clear();
    }

    public void refresh()
    {
        this.InvalidateVisual();
    }

    /// <summary>
    /// The new limit applies from the next CountAdd call and removes at most one row per call.
    /// </summary>
    public void SetLimitQutity(int qutity)
    {
        this._limitQuntity = qutity;
    }
}
