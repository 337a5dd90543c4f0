using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TALRORO.Common.Util;

namespace TALRORO.Common.Encryption
{
    /// <summary>
    /// The user's keys for encrypted cloud folders: the main key, which new files are encrypted
    /// with, and the keys used before it (history), which older files may still need. Kept in the
    /// client's settings (EncMainKey, EncHistoryKeys).
    /// </summary>
    public class EncKeyManager : Singleton<EncKeyManager>
    {
        private const string MainKeyName = "EncMainKey";
        private const string HistoryKeysName = "EncHistoryKeys";
        private readonly object _locker = new object();

        /// <summary>The main key; "" when none is set.</summary>
        public string GetMainKey()
        {
            return WebDAVConfigHelper.Singleleton.GetValue(MainKeyName);
        }

        /// <summary>
        /// Sets key as the main key. A different main key set before it goes into the history, so the
        /// files encrypted with it can still be opened.
        /// </summary>
        public void SetMainKey(string key)
        {
            lock (_locker)
            {
                string oldKey = GetMainKey();
                if (!string.IsNullOrEmpty(oldKey) && oldKey != key)
                {
                    SaveHistoryKey(oldKey);
                }
                WebDAVConfigHelper.Singleleton.SetValue(MainKeyName, key);
            }
        }

        /// <summary>True when key may be the main key: none is set yet, or it is the one set.</summary>
        public bool CheckIfIsMainKey(string key)
        {
            string mainKey = GetMainKey();
            return string.IsNullOrEmpty(mainKey) || mainKey == key;
        }

        /// <summary>Adds key to the history keys unless it is there already.</summary>
        public void SaveHistoryKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            lock (_locker)
            {
                List<string> keys = GetHistoryKeys();
                if (!keys.Contains(key))
                {
                    keys.Add(key);
                    WebDAVConfigHelper.Singleleton.SetValue(HistoryKeysName, JsonConvert.SerializeObject(keys));
                }
            }
        }

        private List<string> GetHistoryKeys()
        {
            string stored = WebDAVConfigHelper.Singleleton.GetValue(HistoryKeysName);
            try
            {
                return string.IsNullOrEmpty(stored) ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(stored) ?? new List<string>();
            }
            catch (JsonException ex)
            {
                LogUtil.LogError("EncKeyManager, history keys unreadable: " + ex.Message);
                return new List<string>();
            }
        }
    }
}
