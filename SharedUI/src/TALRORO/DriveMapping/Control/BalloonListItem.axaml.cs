/*
 * Shows a newest-first list of balloon notification entries built from TransferItem records,
 * trimming the oldest entry once a limit is passed. CountAdd is the entry point: it trims one
 * entry, then AddItem either reloads the entry whose TransferItemID matches or wraps the record in
 * an info-only or file entry and inserts it at the top.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Styling;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using DataContract.Command;

namespace TALRORO.DriveMapping.Control
{
    public partial class BalloonListItem : ListBox
    {

        protected override Type StyleKeyOverride
        {
            get
            {
                // 使用原始的 ListBox 样式
                return typeof(ListBox);
            }
        }

        /// <summary>
        /// Backing collection for ItemsSource; being observable, its inserts and removals update
        /// the list without reassigning ItemsSource.
        /// </summary>
        ObservableCollection<BalloonDataItem> DataItemList =
            new ObservableCollection<BalloonDataItem>();

        public BalloonListItem()
        {
            InitializeComponent();            
            this.ItemsSource = DataItemList;
        }
        private void AddItem(TransferItem listitem)
        {
            // A missing name is taken from the text after the last '/': "a/b/c.txt" gives lastChar
            // 3, length 9, Substring(4, 5) = "c.txt"; a path with no '/' gives lastChar -1 and
            // keeps the whole path. This writes into the caller's TransferItem.
            if (string.IsNullOrEmpty(listitem.ObjName) && !string.IsNullOrEmpty(listitem.ObjPath))
            {
                var lastChar = listitem.ObjPath.LastIndexOf('/');
                var strlength = listitem.ObjPath.Length;
                listitem.ObjName = listitem.ObjPath.Substring(lastChar + 1, strlength - lastChar - 1);
            }

            BalloonDataItem taskItem = null;
            // An exception while scanning is logged and leaves taskItem null, so the record is
            // then added as a new entry.
            try
            {
                foreach (BalloonDataItem _taskItem in DataItemList)
                {
                    if (_taskItem != null && _taskItem._listItem != null &&
                        _taskItem._listItem.TransferItemID == listitem.TransferItemID)
                    {
                        taskItem = _taskItem;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.LogError($"{e.Message}---{e.StackTrace}");
            }

            if (taskItem == null)
            {
                BalloonDataItem dataItem = null;
                // These device, shutdown, reboot and endpoint actions become info-only entries;
                // every other action gets a file entry.
                if (listitem.Action == TransferAction.DEVICE_JOIN || listitem.Action == TransferAction.DEVICE_LEFT
                                                                  || listitem.Action == TransferAction.USER_SHUTDONW || listitem.Action == TransferAction.USER_REBOOT
                                                                  || listitem.Action == TransferAction.ENDPOINT_REGISTER_SUCCED ||
                                                                  listitem.Action == TransferAction.ENDPOINT_REGISTER_FAILED 
                                                                  || listitem.Action == TransferAction.ENDPOINT_UPDATE_REQUEST)
                {
                    dataItem = new BalloonDataItemInfoOnly(listitem);
                }
                else
                {
                    dataItem = new BalloonDataItemFile(listitem);
                }
                
                dataItem.Height = 40;
                // Inserting at 0 keeps the newest first, which is why CountAdd trims from the end.
                DataItemList.Insert(0,dataItem);
            }
            else
            {
                // A match keeps its position; its record is replaced and LoadData reloads it.
                taskItem._listItem = listitem;
                taskItem.LoadData();
            }
        }

        public void CountAdd( TransferItem listitem)
        {
            // The check is strictly greater and removes one entry before adding: with the default
            // limit 1, a list of 2 drops its oldest, then a new record brings it back to 2. The
            // trim also runs when the incoming record only updates an existing entry.
            if (DataItemList.Count > _limitQuntity)
            {
                int lastIndex = DataItemList.Count-1;
                var item =DataItemList[lastIndex];
                if (item != null)
                {
                    try
                    {
                        DataItemList.Remove(item);
                    }
                    catch
                    {
                    }
                }
            }

            AddItem(listitem);
        }

        public void Clear()
        {
            DataItemList.Clear();
        }

        public void refresh()
        {
            this.InvalidateVisual();
        }

        /// <summary>
        /// Trim threshold read by CountAdd; changing it through SetLimitQutity does not trim
        /// existing entries by itself.
        /// </summary>
        private int _limitQuntity = 1;  
        public void SetLimitQutity(int qutity)
        {
            this._limitQuntity = qutity;
        }
        
    }


}
