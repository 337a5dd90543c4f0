using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TALRORO.Common.Util
{
    /// <summary>
    /// The client's settings, one key=value line each, in a file per user and window session
    /// (ApplicationData/WellaNo/CloudDrive/Settings&lt;ssid&gt;.ini). Every SetValue writes the file, so a
    /// value survives a restart.
    /// </summary>
    public class WebDAVConfigHelper : Singleton<WebDAVConfigHelper>
    {
        private readonly object _locker = new object();
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private string _path;

        public static WebDAVConfigHelper Singleleton
        {
            get { return Instance; }
        }

        public bool EnableNewCacheEngine
        {
            get { return StrToBool(GetValue("EnableNewCacheEngine")); }
            set { SetValue("EnableNewCacheEngine", value.ToString()); }
        }

        protected override void Initilize()
        {
            SwitchSettingPath("");
        }

        /// <summary>Reads the settings file of this window session, making its folder if needed.</summary>
        public void SwitchSettingPath(string ssid)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "WellaNo", "CloudDrive");
            Directory.CreateDirectory(folder);
            lock (_locker)
            {
                _path = Path.Combine(folder, "Settings" + ssid + ".ini");
                _values.Clear();
                if (File.Exists(_path))
                {
                    foreach (string line in File.ReadAllLines(_path))
                    {
                        int pos = line.IndexOf('=');
                        if (pos > 0)
                        {
                            _values[line.Substring(0, pos)] = line.Substring(pos + 1);
                        }
                    }
                }
            }
        }

        /// <summary>An unknown key gives an empty string.</summary>
        public string GetValue(string key)
        {
            lock (_locker)
            {
                return _values.TryGetValue(key, out string value) ? value : string.Empty;
            }
        }

        public void SetValue(string key, string value)
        {
            lock (_locker)
            {
                _values[key] = (value ?? string.Empty).Replace("\r", "").Replace("\n", "");
                File.WriteAllLines(_path, _values.Select(kv => kv.Key + "=" + kv.Value));
            }
        }

        private static bool StrToBool(string value)
        {
            return bool.TryParse(value, out bool result) && result;
        }
    }
}
