using System;
using System.Collections.Generic;

namespace TALRORO.Common.Util
{
    /// <summary>
    /// The API library's texts ("API.*" keys) and a few values the clients read by name. A value
    /// that the dictionary lacks is read from the environment variable WELLANO_&lt;KEY&gt; (e.g.
    /// WELLANO_HOST), so a run can point "host" at another machine.
    /// </summary>
    public static class DictUtil
    {
        private static readonly Dictionary<string, string> _dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "API.Successful", "Successful." },
            { "API.Error", "The server returned an error. Please try again later." },
            { "API.ServerUnknowError", "The server returned an unknown reply. Please try again later." },
            { "API.Network.Error", "The network is unavailable or the server did not respond. Please check your connection and try again." },
            { "API.NotLogOn", "You are not logged on or your session has expired. Please log on again." },
            { "API.LogonFailed", "Log on failed." },
            { "API.NeedConfirm", "The server asks you to confirm this operation." },
            { "API.Permission", "You do not have permission for this operation." },
            { "API.FileNotExist", "The file or folder does not exist." },
            { "API.File_NotFind", "The file cannot be found." },
            { "API.File_Denied", "Access to the file is denied." },
            { "API.File_LoadFailed", "The file information could not be loaded." },
            { "API.Folder_NotFind", "The folder cannot be found." },
            { "API.Folder_Denied", "Access to the folder is denied." },
            { "API.Folder_LoadFailed", "The folder information could not be loaded." },
            { "API.Folder_NullInfo", "The folder has no information." },
            { "API.FolderList_NullParent", "The parent folder does not exist." },
            { "API.NoCamera", "The camera cannot be found." },
            { "API.NoCameraPath", "The camera path is missing." },
            { "API.VerifyDeviceStatusCode2", "This device has not been verified yet. Please verify it first." },
        };

        /// <summary>The text of key; the key itself when there is none.</summary>
        public static string GetResource(string key)
        {
            string value = GetValue(key);
            return string.IsNullOrEmpty(value) ? key : value;
        }

        /// <summary>The value of key; "" when there is none.</summary>
        public static string GetValue(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }
            if (_dict.TryGetValue(key, out string value))
            {
                return value;
            }
            return Environment.GetEnvironmentVariable("WELLANO_" + key.Replace('.', '_').ToUpperInvariant()) ?? string.Empty;
        }

        public static string GetValueWithDefault(string key, string defaultValue)
        {
            string value = GetValue(key);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
