using System;
using System.Collections.Generic;
using System.IO;

namespace TALRORO.Common.Util
{
    /// <summary>
    /// The settings of the versions before settings were kept per window session: the file
    /// Settings.ini (key=value lines) in the folder WebDAVConfigHelper uses. Read once, read only;
    /// the log-on takes the old user name, password and mapping state from it.
    /// </summary>
    public class ConfigHelper : Singleton<ConfigHelper>
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        protected override void Initilize()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WellaNo", "CloudDrive", "Settings.ini");
            try
            {
                if (File.Exists(path))
                {
                    foreach (string line in File.ReadAllLines(path))
                    {
                        int pos = line.IndexOf('=');
                        if (pos > 0)
                        {
                            _values[line.Substring(0, pos)] = line.Substring(pos + 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError("ConfigHelper, reading " + path + ": " + ex.Message);
            }
        }

        /// <summary>An unknown key gives an empty string.</summary>
        public string GetValue(string key)
        {
            return _values.TryGetValue(key, out string value) ? value : string.Empty;
        }
    }
}
