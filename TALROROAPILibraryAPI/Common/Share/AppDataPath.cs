using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using TALRORO.Common.Util;

namespace TALRORO.Common.Share
{
    /// <summary>
    /// The data folder of a program (ApplicationData/WellaNo/&lt;AssemName&gt;) and the two files kept in it:
    /// Setting.json (Setting) and Config.json (Conf). Both are read on first use; setting AssemName
    /// points them at that program's folder, so the service reads the settings of the app it watches.
    /// </summary>
    public class AppDataPath : Singleton<AppDataPath>
    {
        private readonly object _locker = new object();
        private string _assemName = (Assembly.GetEntryAssembly() ?? typeof(AppDataPath).Assembly).GetName().Name;
        private Setting _setting;
        private AppConfig _conf;

        public string AssemName
        {
            get { return _assemName; }
            set
            {
                lock (_locker)
                {
                    _assemName = value;
                    _setting = null;
                    _conf = null;
                }
            }
        }

        public string AssemVersion
        {
            get { return (Assembly.GetEntryAssembly() ?? typeof(AppDataPath).Assembly).GetName().Version?.ToString(); }
        }

        public string DataFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "WellaNo", AssemName); }
        }

        public Setting Setting
        {
            get
            {
                lock (_locker)
                {
                    return _setting ??= Read<Setting>("Setting.json");
                }
            }
        }

        public AppConfig Conf
        {
            get
            {
                lock (_locker)
                {
                    return _conf ??= Read<AppConfig>("Config.json");
                }
            }
        }

        public void SaveSetting()
        {
            Write("Setting.json", Setting);
        }

        public void SaveConfig()
        {
            Write("Config.json", Conf);
        }

        /// <summary>The full path of fileName under the data folder (and the user's sub folder); its folder is made if needed.</summary>
        public string GetUserFilePath(string user, string fileName)
        {
            string path = Path.Combine(DataFolder, user ?? string.Empty, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        /// <summary>AES with a key of this machine; the result is Base64 of the IV and the cipher text.</summary>
        public string EncryptPassword(string password)
        {
            using (Aes aes = CreateAes())
            {
                byte[] plain = Encoding.UTF8.GetBytes(password ?? string.Empty);
                byte[] cipher = aes.EncryptCbc(plain, aes.IV);
                byte[] all = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(all, 0);
                cipher.CopyTo(all, aes.IV.Length);
                return Convert.ToBase64String(all);
            }
        }

        /// <summary>The plain text of EncryptPassword's result; an empty or unreadable value gives "".</summary>
        public string DecryptPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return string.Empty;
            }
            try
            {
                byte[] all = Convert.FromBase64String(password);
                using (Aes aes = CreateAes())
                {
                    byte[] iv = all.AsSpan(0, 16).ToArray();
                    return Encoding.UTF8.GetString(aes.DecryptCbc(all.AsSpan(16).ToArray(), iv));
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException || ex is ArgumentException)
            {
                LogUtil.LogError("DecryptPassword: " + ex.Message);
                return string.Empty;
            }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes("WellaNo|" + Environment.MachineName));
            return aes;
        }

        private T Read<T>(string fileName) where T : new()
        {
            string path = Path.Combine(DataFolder, fileName);
            try
            {
                if (File.Exists(path))
                {
                    return JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) ?? new T();
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError("Unable to read " + path + ": " + ex.Message);
            }
            return new T();
        }

        private void Write(string fileName, object value)
        {
            lock (_locker)
            {
                Directory.CreateDirectory(DataFolder);
                File.WriteAllText(Path.Combine(DataFolder, fileName), JsonConvert.SerializeObject(value, Formatting.Indented));
            }
        }
    }
}
