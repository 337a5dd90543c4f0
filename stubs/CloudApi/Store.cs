// Stand-in for the cloud API server: its accounts (kept in <data>/accounts.json), the sessions of
// the signed-in clients, and each account's cloud drive as a folder on disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace CloudApi
{
    public class Account
    {
        public long CustomerID { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string HomePhone { get; set; } = "";
        public string UserType { get; set; } = "Individual";
        public bool Activated { get; set; } = true;
        /// <summary>A log-on from a device not yet verified needs the device check (status 69).</summary>
        public bool TwoFactor { get; set; }
        public List<string> VerifiedDevices { get; set; } = new List<string>();
        public double Cash { get; set; }
        public long MaxSpace { get; set; } = 10L * 1024 * 1024 * 1024;
        public long MaxDownloadBytes { get; set; } = 50L * 1024 * 1024 * 1024;
        public long UsedDownloadBytes { get; set; }
        public DateTime CreatedTime { get; set; } = DateTime.UtcNow;
        /// <summary>The group's owner (a customer ID) for a member of a group; 0 for an owner or an account on its own (kept by hand in accounts.json).</summary>
        public long ParentID { get; set; }
        /// <summary>Whether the search looks into file contents (SUPPORTFULLTEXTSEARCH at log-on).</summary>
        public bool SupportFullTextSearch { get; set; } = true;
        /// <summary>The address book: group name to the e-mail addresses in it (kept by hand in accounts.json).</summary>
        public Dictionary<string, List<string>> Contacts { get; set; } = new Dictionary<string, List<string>>();
    }

    /// <summary>A share or a quick link of a file or folder (a quick link has a password and no users).</summary>
    public class ShareRecord
    {
        public long ShareID { get; set; }
        public long CustomerID { get; set; }
        public string ObjPath { get; set; }
        public int ObjType { get; set; }
        public string Name { get; set; } = "";
        public string Descr { get; set; } = "";
        public string Password { get; set; } = "";
        /// <summary>User names or e-mail addresses (',' or ';' between them), or ALL_MEMBERS / GROUP_MEMBERS.</summary>
        public string Users { get; set; } = "";
        public double PermissionID { get; set; }
        public string Filters { get; set; } = "";
        public string ExpirationDate { get; set; } = "";
        public long ChgNotification { get; set; }
        public long ReShare { get; set; }
        public string DisableComment { get; set; } = "0";
        public string Searchable { get; set; } = "N";
        public int CatID { get; set; }
        public int SubCatID { get; set; }
        public double PricePerFile { get; set; }
        public DateTime CreateTime { get; set; } = DateTime.UtcNow;
        public DateTime ModifyTime { get; set; } = DateTime.UtcNow;
    }

    /// <summary>A folder of an account that others upload into.</summary>
    public class DropBoxRecord
    {
        public string DropBoxID { get; set; }
        public long CustomerID { get; set; }
        public string Path { get; set; }
        public DateTime CreateTime { get; set; } = DateTime.UtcNow;
    }

    /// <summary>What the server keeps besides the accounts (in &lt;data&gt;/records.json).</summary>
    public class Records
    {
        public List<ShareRecord> Shares { get; set; } = new List<ShareRecord>();
        public List<DropBoxRecord> DropBoxes { get; set; } = new List<DropBoxRecord>();
        /// <summary>Device ID to the access code given to it.</summary>
        public Dictionary<string, string> DeviceCodes { get; set; } = new Dictionary<string, string>();
    }

    public class Session
    {
        public string ID { get; set; }
        public long CustomerID { get; set; }
        public string DeviceID { get; set; }
        /// <summary>False until the device check of a two-factor account is passed.</summary>
        public bool Verified { get; set; }
    }

    public class Store
    {
        private readonly object _locker = new object();
        private readonly string _accountsFile;
        private readonly List<Account> _accounts;
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        private readonly string _recordsFile;
        private readonly Records _records;

        public string DataRoot { get; }

        public Store(string dataRoot)
        {
            DataRoot = Path.GetFullPath(dataRoot);
            Directory.CreateDirectory(DataRoot);
            _accountsFile = Path.Combine(DataRoot, "accounts.json");
            _accounts = File.Exists(_accountsFile)
                ? JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(_accountsFile)) ?? new List<Account>()
                : new List<Account>();
            _recordsFile = Path.Combine(DataRoot, "records.json");
            _records = File.Exists(_recordsFile) ? JsonSerializer.Deserialize<Records>(File.ReadAllText(_recordsFile)) ?? new Records() : new Records();
        }

        /// <summary>Runs use on the records under the lock, then writes them when save is set.</summary>
        public T WithRecords<T>(Func<Records, T> use, bool save)
        {
            lock (_locker)
            {
                T result = use(_records);
                if (save)
                {
                    File.WriteAllText(_recordsFile, JsonSerializer.Serialize(_records, new JsonSerializerOptions { WriteIndented = true }));
                }
                return result;
            }
        }

        public Account EnsureAccount(string username, string password, bool twoFactor)
        {
            lock (_locker)
            {
                Account account = Find(username);
                if (account == null)
                {
                    account = Add(username, password, username + "@example.test");
                }
                account.Password = password;
                account.TwoFactor = twoFactor;
                Save();
                return account;
            }
        }

        public Account Find(string username)
        {
            lock (_locker)
            {
                return _accounts.FirstOrDefault(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase));
            }
        }

        public Account FindByEmail(string email)
        {
            lock (_locker)
            {
                return _accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
            }
        }

        public Account Get(long customerID)
        {
            lock (_locker)
            {
                return _accounts.FirstOrDefault(a => a.CustomerID == customerID);
            }
        }

        public IEnumerable<Account> All()
        {
            lock (_locker)
            {
                return _accounts.ToList();
            }
        }

        public Account Add(string username, string password, string email)
        {
            lock (_locker)
            {
                Account account = new Account
                {
                    CustomerID = _accounts.Count == 0 ? 1001 : _accounts.Max(a => a.CustomerID) + 1,
                    Username = username,
                    Password = password,
                    Email = email,
                };
                _accounts.Add(account);
                // Every drive holds the system folder \WellaNoData, where the clients keep their settings.
                Directory.CreateDirectory(Path.Combine(HomeOf(account), "WellaNoData"));
                Save();
                return account;
            }
        }

        /// <summary>Writes the accounts after a change.</summary>
        public void Save()
        {
            lock (_locker)
            {
                File.WriteAllText(_accountsFile, JsonSerializer.Serialize(_accounts, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        /// <summary>Deletes the account: its sessions, shares, drop boxes and drive go with it.</summary>
        public void Remove(Account account)
        {
            lock (_locker)
            {
                _accounts.Remove(account);
                foreach (string id in _sessions.Where(s => s.Value.CustomerID == account.CustomerID).Select(s => s.Key).ToList())
                {
                    _sessions.Remove(id);
                }
                Save();
                WithRecords(r => r.Shares.RemoveAll(s => s.CustomerID == account.CustomerID) + r.DropBoxes.RemoveAll(d => d.CustomerID == account.CustomerID), true);
                if (Directory.Exists(HomeOf(account)))
                {
                    Directory.Delete(HomeOf(account), true);
                }
            }
        }

        public Session NewSession(Account account, string deviceID, bool verified)
        {
            lock (_locker)
            {
                Session session = new Session { ID = Guid.NewGuid().ToString("N"), CustomerID = account.CustomerID, DeviceID = deviceID ?? "", Verified = verified };
                _sessions[session.ID] = session;
                return session;
            }
        }

        public Session GetSession(string sesID)
        {
            lock (_locker)
            {
                return sesID != null && _sessions.TryGetValue(sesID, out Session session) ? session : null;
            }
        }

        public bool EndSession(string sesID)
        {
            lock (_locker)
            {
                return sesID != null && _sessions.Remove(sesID);
            }
        }

        /// <summary>The folder that holds the account's cloud drive.</summary>
        public string HomeOf(Account account)
        {
            return Path.Combine(DataRoot, "files", account.CustomerID.ToString());
        }

        /// <summary>
        /// The local path of a cloud path ("\a\b", "/a/b", "a\b"); null when it would leave the
        /// account's folder.
        /// </summary>
        public string LocalPath(Account account, string cloudPath)
        {
            string home = HomeOf(account);
            Directory.CreateDirectory(home);
            string[] parts = (cloudPath ?? "").Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Any(p => p == ".." || p == "."))
            {
                return null;
            }
            return parts.Length == 0 ? home : Path.Combine(home, Path.Combine(parts));
        }

        /// <summary>The cloud path ("\a\b") of a local path of the account.</summary>
        public string CloudPath(Account account, string localPath)
        {
            string relative = Path.GetRelativePath(HomeOf(account), localPath);
            return relative == "." ? "\\" : "\\" + relative.Replace(Path.DirectorySeparatorChar, '\\');
        }

        public static long SizeOf(string localPath)
        {
            if (File.Exists(localPath))
            {
                return new FileInfo(localPath).Length;
            }
            return Directory.Exists(localPath) ? Directory.EnumerateFiles(localPath, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length) : 0;
        }
    }
}
