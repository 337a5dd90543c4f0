using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace TALRORO.Common.Util
{
    /// <summary>
    /// Reads and writes single registry values. Off Windows there is no registry (the hive passed in
    /// is null): the values are kept in registry.ini (one "subKey\name=value" line each) in the
    /// program's settings folder, and the start with the session goes through an XDG autostart entry.
    /// </summary>
    public class RegistryHelper
    {
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private static readonly object _locker = new object();

        /// <summary>The value as text; "" when it is missing.</summary>
        public string GetStringValue(RegistryKey hive, string subKey, string name)
        {
            if (!OperatingSystem.IsWindows())
            {
                return ReadFileValue(subKey, name) ?? string.Empty;
            }
            using (RegistryKey key = hive.OpenSubKey(subKey))
            {
                return key?.GetValue(name)?.ToString() ?? string.Empty;
            }
        }

        public void SetStringValue(RegistryKey hive, string subKey, string name, string value)
        {
            if (!OperatingSystem.IsWindows())
            {
                WriteFileValue(subKey, name, value ?? string.Empty);
                return;
            }
            using (RegistryKey key = hive.CreateSubKey(subKey))
            {
                key.SetValue(name, value ?? string.Empty, RegistryValueKind.String);
            }
        }

        /// <summary>The DWORD value; 0 when it is missing or not a number.</summary>
        public uint GetDWORDValue(RegistryKey hive, string subKey, string name)
        {
            if (!OperatingSystem.IsWindows())
            {
                return uint.TryParse(ReadFileValue(subKey, name), out uint stored) ? stored : 0u;
            }
            using (RegistryKey key = hive.OpenSubKey(subKey))
            {
                object value = key?.GetValue(name);
                return value is int i ? unchecked((uint)i) : 0u;
            }
        }

        public void SetDWORDValue(RegistryKey hive, string subKey, string name, int value)
        {
            if (!OperatingSystem.IsWindows())
            {
                WriteFileValue(subKey, name, unchecked((uint)value).ToString());
                return;
            }
            using (RegistryKey key = hive.CreateSubKey(subKey))
            {
                key.SetValue(name, value, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Starts this program with the user's session (enable) or stops doing so, with arguments
        /// (e.g. "autorun") on its command line. Windows: the value appName under HKCU\...\Run;
        /// elsewhere ~/.config/autostart/&lt;appName&gt;.desktop.
        /// </summary>
        public static void RegisterInStartup(string appName, bool enable, string arguments = null)
        {
            string exePath = Environment.ProcessPath ?? Process.GetCurrentProcess().MainModule?.FileName;
            string command = "\"" + exePath + "\"";
            // Started through the dotnet host, the program is the entry assembly handed to it.
            if (Path.GetFileNameWithoutExtension(exePath) == "dotnet")
            {
                command += " \"" + System.Reflection.Assembly.GetEntryAssembly()?.Location + "\"";
            }
            if (!string.IsNullOrEmpty(arguments))
            {
                command += " " + arguments;
            }
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
                    {
                        if (enable)
                        {
                            key.SetValue(appName, command);
                        }
                        else if (key.GetValue(appName) != null)
                        {
                            key.DeleteValue(appName);
                        }
                    }
                    return;
                }
                string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                if (string.IsNullOrEmpty(configHome))
                {
                    configHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
                }
                string entry = Path.Combine(configHome, "autostart", appName + ".desktop");
                if (enable)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(entry));
                    File.WriteAllText(entry, "[Desktop Entry]\nType=Application\nName=" + appName + "\nExec=" + command + "\nX-GNOME-Autostart-enabled=true\n");
                }
                else if (File.Exists(entry))
                {
                    File.Delete(entry);
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError("RegisterInStartup " + appName + ": " + ex.Message);
            }
        }

        private static string StorePath
        {
            get
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "WellaNo", "CloudDrive");
                Directory.CreateDirectory(folder);
                return Path.Combine(folder, "registry.ini");
            }
        }

        private static Dictionary<string, string> ReadStore()
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string path = StorePath;
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int pos = line.IndexOf('=');
                    if (pos > 0)
                    {
                        values[line.Substring(0, pos)] = line.Substring(pos + 1);
                    }
                }
            }
            return values;
        }

        private static string ReadFileValue(string subKey, string name)
        {
            lock (_locker)
            {
                return ReadStore().TryGetValue(subKey + "\\" + name, out string value) ? value : null;
            }
        }

        private static void WriteFileValue(string subKey, string name, string value)
        {
            lock (_locker)
            {
                Dictionary<string, string> values = ReadStore();
                values[subKey + "\\" + name] = value.Replace("\r", "").Replace("\n", "");
                File.WriteAllLines(StorePath, values.Select(kv => kv.Key + "=" + kv.Value));
            }
        }
    }
}
