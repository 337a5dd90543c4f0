using System;
using System.IO;
using Microsoft.Win32;

namespace TALRORO.Common.Util
{
    /// <summary>The id this machine logs on with: the prefix plus the MD5 of the operating system's machine id.</summary>
    public static class UACCheckUtil
    {
        /// <summary>Stays the same across restarts and users of one machine; e.g. "WIN_DMT_" + 32 hex digits.</summary>
        public static string GetMachineDeviceID(string prefix)
        {
            return (prefix ?? string.Empty) + StringUtil.GetMd5HashString(GetMachineId()).ToUpperInvariant();
        }

        private static string GetMachineId()
        {
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                    {
                        string guid = key?.GetValue("MachineGuid")?.ToString();
                        if (!string.IsNullOrEmpty(guid))
                        {
                            return guid;
                        }
                    }
                }
                else
                {
                    foreach (string path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                    {
                        if (File.Exists(path))
                        {
                            string id = File.ReadAllText(path).Trim();
                            if (id.Length > 0)
                            {
                                return id;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError("GetMachineDeviceID: " + ex.Message);
            }
            return Environment.MachineName;
        }
    }
}
