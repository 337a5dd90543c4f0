/*
 * Keeps the list of recently used remote connections, loaded from and saved back to
 * AppDataPath.Instance.Setting. UpdateHistoryList adds or refreshes an entry matched by its
 * space-stripped ID, CheckListCount then orders entries newest first and trims the list, and
 * SaveSetting writes it back. UpdateHistoryListStatus changes a matching entry's status and also
 * saves.
 */
using TALRORO.Common.Share;
using ReactiveUI;
using SharedUI.Resource;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace SharedUI.ViewModels
{
    public class HistoryListViewModel : ReactiveObject
    {
        private ObservableCollection<RemoteUser> _HistoryList = new ObservableCollection<RemoteUser>();
        /// <summary>
        /// When no saved list exists, the empty collection from the field initializer is kept.
        /// </summary>
        public HistoryListViewModel()
        {
            if (AppDataPath.Instance.Setting.HistoryList != null)
            {
                HistoryList = AppDataPath.Instance.Setting.HistoryList;
            }
        }

        public ObservableCollection<RemoteUser> HistoryList
        {
            get
            {
                return _HistoryList;
            }
            set { this.RaiseAndSetIfChanged(ref _HistoryList, value); }
        }

        public void UpdateHistoryList(string name, string remoteID, string remotePassword)
        {
            // Matching ignores spaces on both sides, so "123 456" and "123456" refer to the same
            // entry. A new entry stores the stripped form.
            remoteID = remoteID.Replace(" ", string.Empty) ?? string.Empty;
            bool bExist = false;
            foreach (var item in HistoryList)
            {
                var remoteAuthCode = item.RemoteAuthCode.Replace(" ", string.Empty) ?? string.Empty;
                if (remoteAuthCode == (remoteID.Replace(" ", string.Empty) ?? string.Empty))
                {
                    bExist = true;

                    // An existing entry keeps its stored password when none is given. A new entry
                    // always stores the encrypted form of whatever was passed, including an empty
                    // string.
                    if (!String.IsNullOrEmpty(remotePassword))
                    {
                        item.RemotePassword = AppDataPath.Instance.EncryptPassword(remotePassword);
                    }

                    item.PcName = name;
                    item.RemoteName = name;
                    item.LastSaveTime = DateTime.Now;
                    item.UpdateOnlineStatus(AppResource.Online);
                    break;
                }
            }

            if (!bExist)
            {
                var newItem = new RemoteUser();
                newItem.RemoteAuthCode = remoteID;
                newItem.PcName = name;
                newItem.RemoteName = name;
                newItem.TipStr = name + "\n" + remoteID;
                newItem.Status = AppResource.Online;
                newItem.LastSaveTime = DateTime.Now;
                newItem.RemotePassword = AppDataPath.Instance.EncryptPassword(remotePassword);
                newItem.UpdateOnlineStatus(AppResource.Online);
                HistoryList.Add(newItem);
            }


            CheckListCount();
            SaveSetting();
        }

        private void CheckListCount()
        {
            // Rebuilding with Clear and Add raises a reset and then one add per item. The entry
            // just touched has the latest LastSaveTime, so it comes first.
            var sortedList = HistoryList.OrderByDescending(item => item.LastSaveTime).ToList();
            HistoryList.Clear();
            foreach(var item in sortedList)
            {
                HistoryList.Add(item);
            }
            // Removes one entry, the oldest after sorting. A list of 20 that gains a 21st entry
            // drops back to 20.
            if (HistoryList.Count > 20)
            {
                HistoryList.RemoveAt(HistoryList.Count - 1);
            }
        }

        public void UpdateHistoryListStatus(string id, string status)
        {
            foreach (var item in HistoryList)
            {
                var remoteAuthCode = item.RemoteAuthCode.Replace(" ", string.Empty) ?? string.Empty;
                if (remoteAuthCode == (id.Replace(" ", string.Empty) ?? string.Empty))
                {
                    item.UpdateOnlineStatus(status);
                    item.Status = status;
                    break;
                }
            }
            // Saves even when no entry matches id.
            SaveSetting();
        }

        public void SaveSetting()
        {
            AppDataPath.Instance.Setting.HistoryList = HistoryList;
            AppDataPath.Instance.SaveSetting();
        }
    }
}
