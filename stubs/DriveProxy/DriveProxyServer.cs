// Stand-in for the local drive proxy service of the cloud-drive client (the service that mounts the
// mapped drives): it listens on 127.<SSID>.254.254:<port> (commands), 127.<SSID>.0.1:<port> (the
// NOTIFY push channel) and on each mapped drive's host 127.<SSID>.<a>.<b>:<port>, and answers the
// client's pseudo-HTTP requests: REGISTER/UNREGISTER tokens (CONNECTTEST, DELETESESSIONID, LOGOFF,
// DELETEREG), EXECUTE of the drive manager's commands (DRIVEMGR_MAPD/UPDA/UMAP/REPAIR..., STOPTRANSFER,
// CLEARCACHE, CLEARDB, LOCKACTION, ORIGINALNAME), PROPFIND and CLIENTSEARCH (the local search) of a mapped
// drive, both from the cloud API stand-in's folder (<data>/files/<customerID>). The drives it was told of are kept in a state file.
// PUSH (used by the --push option) hands a message to every client on the push channel. Off Windows a
// mapped drive's local path "<letter>:" in the working folder is linked to its cloud folder.
// Start: dotnet stubs/DriveProxy/bin/Debug/net10.0/DriveProxy.dll <port> [--data <cloud stand-in data dir>] [--ssid 0] [--state <file>]
//   (the client starts it itself through its ProxyProcessPath setting, passing the port; --data and --ssid
//   then come from the environment variables DRIVEPROXY_DATA and DRIVEPROXY_SSID)
// Try the monitor and the key dialogs:
//   dotnet DriveProxy.dll <port> --push transfer "\folder\file.txt" [percent]
//   dotnet DriveProxy.dll <port> --push key "\folder\file.txt" [action: 1 asks for a decryption key]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;
using DirInfo = TALRORO.Common.WebDAV.DirInfo;

namespace DriveProxy
{
    /// <summary>A drive the client mapped: its record, the host it is served on, and whether it is mounted.</summary>
    public class MappedDrive
    {
        public DirInfo Drive { get; set; }
        public string Host { get; set; }
        public bool Mounted { get; set; }
    }

    /// <summary>What the proxy keeps between runs.</summary>
    public class ProxyState
    {
        /// <summary>"customerID|cloud path" → the host its latest REGISTER token named.</summary>
        public Dictionary<string, string> Registrations { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public List<MappedDrive> Drives { get; set; } = new List<MappedDrive>();
        /// <summary>File path → the encryption key the client gave for it.</summary>
        public Dictionary<string, string> Keys { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The cloud paths the client unlocked (LOCKACTION).</summary>
        public List<string> Unlocked { get; set; } = new List<string>();
    }

    public class DriveProxyServer
    {
        private readonly int _port;
        private readonly string _ssid;
        private readonly string _dataRoot;
        private readonly string _stateFile;
        private readonly object _lock = new object();
        private readonly Dictionary<string, TcpListener> _listeners = new Dictionary<string, TcpListener>();
        private readonly List<StreamWriter> _notifyClients = new List<StreamWriter>();
        /// <summary>Transfers pushed to the clients, by TransferItemID, for STOPTRANSFER.</summary>
        private readonly Dictionary<string, JObject> _transfers = new Dictionary<string, JObject>();
        /// <summary>Key requests pushed to the clients, by SesID, for the answer.</summary>
        private readonly Dictionary<string, JObject> _keyRequests = new Dictionary<string, JObject>();
        private ProxyState _state = new ProxyState();

        public DriveProxyServer(int port, string ssid, string dataRoot, string stateFile)
        {
            _port = port;
            _ssid = string.IsNullOrEmpty(ssid) ? "0" : ssid;
            _dataRoot = dataRoot;
            _stateFile = stateFile;
        }

        public string CommandHost { get { return "127." + _ssid + ".254.254"; } }

        public static void Main(string[] args)
        {
            if (args.Length == 0 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: DriveProxy <port> [--data <dir>] [--ssid <n>] [--state <file>] | <port> --push transfer|key <path> [value]");
                Environment.Exit(2);
                return;
            }
            string ssid = Option(args, "--ssid") ?? Environment.GetEnvironmentVariable("DRIVEPROXY_SSID") ?? "0";
            int push = Array.IndexOf(args, "--push");
            if (push > 0)
            {
                Environment.Exit(Push(port, ssid, args.Skip(push + 1).ToArray()) ? 0 : 1);
                return;
            }
            string data = Option(args, "--data") ?? Environment.GetEnvironmentVariable("DRIVEPROXY_DATA");
            string state = Option(args, "--state") ?? Path.Combine(Path.GetTempPath(), "DriveProxy-" + ssid + "-" + port + ".json");
            DriveProxyServer server = new DriveProxyServer(port, ssid, data, state);
            server.Start();
            Console.WriteLine($"Drive proxy on {server.CommandHost}:{port}, data={data}, state={state}");
            Thread.Sleep(Timeout.Infinite);
        }

        private static string Option(string[] args, string name)
        {
            int i = Array.IndexOf(args, name);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }

        public void Start()
        {
            if (File.Exists(_stateFile))
            {
                _state = JsonConvert.DeserializeObject<ProxyState>(File.ReadAllText(_stateFile)) ?? new ProxyState();
            }
            Listen(CommandHost);
            Listen("127." + _ssid + ".0.1");
            foreach (MappedDrive d in _state.Drives.Where(d => d.Host != null))
            {
                Listen(d.Host);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                foreach (TcpListener l in _listeners.Values)
                {
                    l.Stop();
                }
                _listeners.Clear();
                foreach (StreamWriter w in _notifyClients)
                {
                    w.BaseStream.Close();
                }
                _notifyClients.Clear();
            }
        }

        /// <summary>The drives the proxy keeps, as the client told it of them.</summary>
        public List<MappedDrive> Drives
        {
            get { lock (_lock) { return _state.Drives.ToList(); } }
        }

        private void Listen(string host)
        {
            IPAddress address = IPAddress.Parse(host);
            if (address.GetAddressBytes()[0] != 127)
            {
                throw new ArgumentException("The stand-in listens on 127.x.x.x only: " + host);
            }
            TcpListener listener;
            lock (_lock)
            {
                if (_listeners.ContainsKey(host))
                {
                    return;
                }
                listener = new TcpListener(address, _port);
                listener.Start();
                _listeners[host] = listener;
            }
            new Thread(() => Accept(listener)) { IsBackground = true, Name = "Accept " + host }.Start();
        }

        private void Accept(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            bool keepOpen = false;
            try
            {
                string requestLine = ReadLine(stream);
                if (string.IsNullOrEmpty(requestLine))
                {
                    return;
                }
                Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string line;
                while (!string.IsNullOrEmpty(line = ReadLine(stream)))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0)
                    {
                        headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                }
                string body = "";
                if (headers.TryGetValue("Content-Length", out string length) && int.TryParse(length, out int count) && count > 0)
                {
                    byte[] buffer = new byte[count];
                    int read = 0;
                    while (read < count)
                    {
                        int n = stream.Read(buffer, read, count - read);
                        if (n <= 0)
                        {
                            break;
                        }
                        read += n;
                    }
                    body = Encoding.UTF8.GetString(buffer, 0, read);
                }

                // "VERB target HTTP/1.1"; a target (a cloud path in a token) may hold spaces.
                int space = requestLine.IndexOf(' ');
                string verb = space < 0 ? requestLine : requestLine.Substring(0, space);
                string target = space < 0 ? "" : requestLine.Substring(space + 1);
                if (target.EndsWith(" HTTP/1.1"))
                {
                    target = target.Substring(0, target.Length - " HTTP/1.1".Length);
                }
                target = target.TrimStart('/');
                string localHost = ((IPEndPoint)client.Client.LocalEndPoint).Address.ToString();
                Console.WriteLine($"{localHost} {verb} {target}");

                switch (verb)
                {
                    case "REGISTER":
                        Write(stream, Register(target) ? "100\r\n" : "400\r\n");
                        break;
                    case "UNREGISTER":
                        Write(stream, Unregister(target) ? "100\r\n" : "400\r\n");
                        break;
                    case "EXECUTE":
                        string text = string.IsNullOrEmpty(body) ? "" : StringUtil.DecryptCustomString(body);
                        FuncResult<bool> executed = Execute(target, text);
                        // ORIGINALNAME answers with the path line itself, the other methods with FuncResult JSON.
                        Write(stream, (target == "ORIGINALNAME" ? executed.Description : JsonConvert.SerializeObject(executed)) + "\r\n");
                        break;
                    case "PROPFIND":
                        Write(stream, PropFind(localHost, Uri.UnescapeDataString("/" + target)));
                        break;
                    case "CLIENTSEARCH":
                        Write(stream, ClientSearch(localHost, Uri.UnescapeDataString("/" + target), body));
                        break;
                    case "NOTIFY":
                        keepOpen = true;
                        Notify(stream);
                        break;
                    case "PUSH":
                        Broadcast(body);
                        Write(stream, "100\r\n");
                        break;
                    default:
                        Write(stream, "HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\n\r\n");
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("DriveProxy: " + ex.Message);
            }
            finally
            {
                if (!keepOpen)
                {
                    client.Close();
                }
            }
        }

        /// <summary>One line of ASCII header text, read byte by byte so the body stays in the stream.</summary>
        private static string ReadLine(Stream stream)
        {
            List<byte> bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == '\n')
                {
                    break;
                }
                if (b != '\r')
                {
                    bytes.Add((byte)b);
                }
            }
            return b < 0 && bytes.Count == 0 ? null : Encoding.UTF8.GetString(bytes.ToArray());
        }

        private static void Write(Stream stream, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        private void Save()
        {
            File.WriteAllText(_stateFile, JsonConvert.SerializeObject(_state, Formatting.Indented));
        }

        private static string Key(string customerID, string cloudPath)
        {
            return customerID + "|" + NormalizePath(cloudPath);
        }

        /// <summary>"\a\b\", "/a/b" and "a/b" all give "/a/b"; the root gives "/".</summary>
        public static string NormalizePath(string path)
        {
            string[] parts = (path ?? "").Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            return "/" + string.Join("/", parts);
        }

        /// <summary>
        /// PASSTOKEN_&lt;host&gt;_&lt;hash&gt;_&lt;customerID&gt;_&lt;cloud path&gt;: the drive of that path is to be
        /// served on host; CONNECTTEST and DELETESESSIONID come with the UNREGISTER verb.
        /// </summary>
        private bool Register(string token)
        {
            string[] parts = token.Split('_', 5);
            if (parts.Length < 5 || parts[0] != "PASSTOKEN" || !IPAddress.TryParse(parts[1], out _))
            {
                return false;
            }
            Listen(parts[1]);
            lock (_lock)
            {
                _state.Registrations[Key(parts[3], parts[4])] = parts[1];
                Save();
            }
            return true;
        }

        private bool Unregister(string token)
        {
            if (token == "CONNECTTEST" || token == "DELETESESSIONID")
            {
                return true;
            }
            // PASSTOKEN_<action>_<customerID>: LOGOFF unmounts the customer's drives, DELETEREG also
            // forgets them and their registrations.
            string[] parts = token.Split('_');
            if (parts.Length != 3 || parts[0] != "PASSTOKEN")
            {
                return false;
            }
            string customerID = parts[2];
            lock (_lock)
            {
                foreach (MappedDrive d in _state.Drives.Where(d => d.Drive.customerID == customerID))
                {
                    d.Mounted = false;
                }
                if (parts[1] == "DELETEREG")
                {
                    _state.Drives.RemoveAll(d => d.Drive.customerID == customerID);
                    foreach (string key in _state.Registrations.Keys.Where(k => k.StartsWith(customerID + "|")).ToList())
                    {
                        _state.Registrations.Remove(key);
                    }
                }
                Save();
            }
            return true;
        }

        private FuncResult<bool> Execute(string method, string body)
        {
            switch (method)
            {
                case "DRIVEMGR_MAPD":
                case "DRIVEMGR_UPDA":
                case "DRIVEMGR_UMAP":
                case "DRIVEMGR_REPAIR_DRIVE_COMPOMENT":
                    return DriveCommand(method, string.IsNullOrEmpty(body) ? null : JsonConvert.DeserializeObject<DirInfo>(body));
                case "STOPTRANSFER":
                    return StopTransfer(body);
                case "CLEARCACHE":
                case "CLEARDB":
                case "LOCKACTION":
                    return Keep(method, body);
                case "ORIGINALNAME":
                    // "<cloud path>|<customer ID>": no name is changed on the way, so the path is its own original.
                    return new FuncResult<bool> { Result = true, Description = body.Split('|')[0] };
                default:
                    return new FuncResult<bool> { Description = "Unknown command " + method };
            }
        }

        /// <summary>
        /// CLEARCACHE ("&lt;cache root&gt;|&lt;customer ID&gt;") forgets the transfers and key requests it
        /// keeps in memory; CLEARDB forgets the saved keys and unlocks; LOCKACTION records an unlock.
        /// </summary>
        private FuncResult<bool> Keep(string method, string body)
        {
            lock (_lock)
            {
                if (method == "CLEARCACHE")
                {
                    _transfers.Clear();
                    _keyRequests.Clear();
                    return new FuncResult<bool> { Result = true };
                }
                if (method == "CLEARDB")
                {
                    _state.Keys.Clear();
                    _state.Unlocked.Clear();
                }
                else
                {
                    _state.Unlocked.Add(body);
                }
                Save();
                return new FuncResult<bool> { Result = true };
            }
        }

        /// <summary>
        /// MAPD mounts a drive on the host its cloud path was registered with (the path must be a
        /// folder of the customer); UPDA changes the record of a drive it keeps; UMAP unmounts it;
        /// the repair without a drive checks all drives can still be served.
        /// </summary>
        public FuncResult<bool> DriveCommand(string method, DirInfo di)
        {
            lock (_lock)
            {
                if (di == null)
                {
                    return new FuncResult<bool> { Result = method == "DRIVEMGR_REPAIR_DRIVE_COMPOMENT" };
                }
                MappedDrive known = _state.Drives.FirstOrDefault(d => d.Drive.customerID == di.customerID && string.Equals(d.Drive.driveLetter, di.driveLetter, StringComparison.OrdinalIgnoreCase));
                switch (method)
                {
                    case "DRIVEMGR_MAPD":
                    case "DRIVEMGR_REPAIR_DRIVE_COMPOMENT":
                        if (!_state.Registrations.TryGetValue(Key(di.customerID, di.cloudPath), out string host))
                        {
                            return new FuncResult<bool> { Description = "The path " + di.cloudPath + " is not registered." };
                        }
                        string folder = LocalPath(di.customerID, di.cloudPath);
                        if (_dataRoot != null && (folder == null || !Directory.Exists(folder)))
                        {
                            return new FuncResult<bool> { Description = "The cloud folder " + di.cloudPath + " does not exist." };
                        }
                        if (known == null)
                        {
                            known = new MappedDrive();
                            _state.Drives.Add(known);
                        }
                        known.Drive = di;
                        known.Host = host;
                        known.Mounted = true;
                        Link(di.driveLetter, folder);
                        break;
                    case "DRIVEMGR_UPDA":
                        if (known == null)
                        {
                            return new FuncResult<bool> { Description = "The drive " + di.driveLetter + " is not mapped." };
                        }
                        known.Drive = di;
                        break;
                    case "DRIVEMGR_UMAP":
                        if (known == null)
                        {
                            return new FuncResult<bool> { Description = "The drive " + di.driveLetter + " is not mapped." };
                        }
                        known.Mounted = false;
                        break;
                }
                Save();
                return new FuncResult<bool> { Result = true };
            }
        }

        /// <summary>
        /// Off Windows a mapped drive's local path is the folder "&lt;letter&gt;:" in the working folder
        /// (the client's, when it starts the proxy): it is made a link to the drive's cloud folder.
        /// </summary>
        private static void Link(string driveLetter, string folder)
        {
            DirectoryInfo link = new DirectoryInfo(driveLetter + ":");
            if (OperatingSystem.IsWindows() || folder == null || link.Exists && link.LinkTarget == null)
            {
                return;
            }
            if (link.LinkTarget != null)
            {
                link.Delete();
            }
            Directory.CreateSymbolicLink(link.FullName, folder);
        }

        private string LocalPath(string customerID, string cloudPath)
        {
            if (_dataRoot == null)
            {
                return null;
            }
            string[] parts = NormalizePath(cloudPath).Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Any(p => p == ".." || p == "."))
            {
                return null;
            }
            return Path.Combine(_dataRoot, "files", customerID, Path.Combine(parts));
        }

        /// <summary>
        /// A WebDAV PROPFIND (depth 1) of a mounted drive, by the host it is served on (drives another
        /// account left there are unmounted): path is the cloud path when it lies in a drive's folder
        /// (the drive of the longest such folder), else a path inside the host's drive.
        /// </summary>
        public string PropFind(string host, string path)
        {
            string cloudPath = NormalizePath(path);
            MappedDrive drive;
            lock (_lock)
            {
                List<MappedDrive> onHost = _state.Drives.Where(d => d.Host == host && d.Mounted).ToList();
                drive = onHost.Where(d => (cloudPath + "/").StartsWith(NormalizePath(d.Drive.cloudPath).TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(d => NormalizePath(d.Drive.cloudPath).Length).FirstOrDefault();
                if (drive == null)
                {
                    drive = onHost.FirstOrDefault(d => d.Mounted);
                    cloudPath = drive == null ? cloudPath : NormalizePath(drive.Drive.cloudPath + "/" + cloudPath);
                }
            }
            string folder = drive == null ? null : LocalPath(drive.Drive.customerID, cloudPath);
            if (drive == null || !drive.Mounted || (_dataRoot != null && (folder == null || !Directory.Exists(folder) && !File.Exists(folder))))
            {
                return "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n";
            }
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<D:multistatus xmlns:D=\"DAV:\">\n");
            AppendResponse(xml, cloudPath, folder == null ? null : (FileSystemInfo)new DirectoryInfo(folder));
            if (folder != null && Directory.Exists(folder))
            {
                foreach (FileSystemInfo item in new DirectoryInfo(folder).EnumerateFileSystemInfos())
                {
                    AppendResponse(xml, NormalizePath(cloudPath + "/" + item.Name), item);
                }
            }
            xml.Append("</D:multistatus>\n");
            byte[] body = Encoding.UTF8.GetBytes(xml.ToString());
            return "HTTP/1.1 207 Multi-Status\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + body.Length + "\r\n\r\n" + xml;
        }

        /// <summary>
        /// A search in a mounted drive (path inside the drive) by the conditions of the HTML body
        /// ("&lt;p&gt;KEY=value&lt;/p&gt;": SEARCHNAME, SEARCHCONTEXT, ISINCLUDESUBFOLDERS, ISFILTERTIME with
        /// MODIFYTIMESTART/END, ISFILTERSIZE with MINSIZE/MAXSIZE, PAGE, PAGESIZE), answered as
        /// RETURN_ lines (entry i as KEY_i), gzip-packed in base64.
        /// </summary>
        public string ClientSearch(string host, string path, string body)
        {
            Dictionary<string, string> cond = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(body ?? "", "<p>(\\w+)=([^<]*)</p>"))
            {
                cond[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            }
            string Cond(string key) => cond.TryGetValue(key, out string v) ? v : "";
            MappedDrive drive;
            lock (_lock)
            {
                drive = _state.Drives.FirstOrDefault(d => d.Mounted && d.Host == host);
            }
            string root = drive == null ? null : NormalizePath(drive.Drive.cloudPath + "/" + path);
            string folder = root == null ? null : LocalPath(drive.Drive.customerID, root);
            StringBuilder html = new StringBuilder("<html><body>\n");
            if (folder == null || !Directory.Exists(folder))
            {
                html.Append("<p>RETURN_STATUS=1</p>\n");
            }
            else
            {
                string name = Cond("SEARCHNAME"), text = Cond("SEARCHCONTEXT");
                bool sub = string.Equals(Cond("ISINCLUDESUBFOLDERS"), "True", StringComparison.OrdinalIgnoreCase);
                bool byTime = string.Equals(Cond("ISFILTERTIME"), "True", StringComparison.OrdinalIgnoreCase);
                bool bySize = string.Equals(Cond("ISFILTERSIZE"), "True", StringComparison.OrdinalIgnoreCase);
                DateTime.TryParse(Cond("MODIFYTIMESTART"), null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out DateTime start);
                DateTime.TryParse(Cond("MODIFYTIMEEND"), null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out DateTime end);
                long.TryParse(Cond("MINSIZE"), out long min);
                long.TryParse(Cond("MAXSIZE"), out long max);
                List<FileSystemInfo> found = new DirectoryInfo(folder).EnumerateFileSystemInfos("*", sub ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                    .Where(i => name.Length == 0 || i.Name.Contains(name, StringComparison.OrdinalIgnoreCase))
                    .Where(i => text.Length == 0 || i is FileInfo && File.ReadAllText(i.FullName).Contains(text, StringComparison.OrdinalIgnoreCase))
                    .Where(i => !byTime || i.LastWriteTimeUtc >= start && i.LastWriteTimeUtc <= end)
                    .Where(i => !bySize || i is FileInfo f && f.Length >= min && (max <= 0 || f.Length <= max))
                    .OrderBy(i => i.FullName, StringComparer.OrdinalIgnoreCase).ToList();
                int pageSize = int.TryParse(Cond("PAGESIZE"), out int ps) && ps > 0 ? ps : found.Count;
                int page = int.TryParse(Cond("PAGE"), out int pg) && pg > 1 ? pg : 1;
                List<FileSystemInfo> shown = found.Skip((page - 1) * pageSize).Take(pageSize).ToList();
                html.Append("<p>RETURN_STATUS=0</p>\n");
                string home = Path.Combine(_dataRoot, "files", drive.Drive.customerID);
                for (int i = 0; i < shown.Count; i++)
                {
                    FileSystemInfo item = shown[i];
                    string suffix = i == 0 ? "" : "_" + i;
                    string cloud = "\\" + Path.GetRelativePath(home, item.FullName).Replace('/', '\\');
                    DirectoryInfo dir = item as DirectoryInfo;
                    void Add(string key, object value) => html.Append("<p>RETURN_").Append(key).Append(suffix).Append('=').Append(WebUtility.HtmlEncode(value.ToString())).Append("</p>\n");
                    // The client reads RETURN_TOTAL as the number of entries in this reply.
                    Add("TOTAL", shown.Count);
                    Add("OBJID", Math.Abs(cloud.ToLowerInvariant().GetHashCode()));
                    Add("OBJNAME", item.Name);
                    Add("OBJPATH", cloud);
                    Add("OBJTYPE", dir == null ? 1 : 0);
                    Add("OBJSIZE", dir == null ? ((FileInfo)item).Length : 0);
                    Add("SUBFILESCOUNT", dir == null ? 0 : dir.GetFiles().Length);
                    Add("SUBFOLDERSCOUNT", dir == null ? 0 : dir.GetDirectories().Length);
                    Add("MODIFYTIME", item.LastWriteTimeUtc.ToString("yyyy-MM-dd HH:mm:ss"));
                    Add("CREATETIME", item.CreationTimeUtc.ToString("yyyy-MM-dd HH:mm:ss"));
                    Add("PERMISSIONID", 7);
                    Add("SHAREID", 0);
                }
                if (shown.Count == 0)
                {
                    html.Append("<p>RETURN_TOTAL=0</p>\n");
                }
            }
            html.Append("</body></html>\n");
            MemoryStream packed = new MemoryStream();
            using (System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream(packed, System.IO.Compression.CompressionMode.Compress, true))
            {
                byte[] data = Encoding.UTF8.GetBytes(html.ToString());
                gzip.Write(data, 0, data.Length);
            }
            string reply = Convert.ToBase64String(packed.ToArray());
            return "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + reply.Length + "\r\n\r\n" + reply;
        }

        private static void AppendResponse(StringBuilder xml, string path, FileSystemInfo item)
        {
            bool folder = item == null || item is DirectoryInfo;
            string href = string.Join("/", path.Split('/').Select(Uri.EscapeDataString)) + (folder && path != "/" ? "/" : "");
            xml.Append("<D:response><D:href>").Append(SecurityElement.Escape(href)).Append("</D:href><D:propstat><D:prop>");
            xml.Append("<D:displayname>").Append(SecurityElement.Escape(path == "/" ? "" : path.Substring(path.LastIndexOf('/') + 1))).Append("</D:displayname>");
            xml.Append(folder ? "<D:resourcetype><D:collection/></D:resourcetype>" : "<D:resourcetype/><D:getcontentlength>" + ((FileInfo)item).Length + "</D:getcontentlength>");
            if (item != null)
            {
                xml.Append("<D:getlastmodified>").Append(item.LastWriteTimeUtc.ToString("R")).Append("</D:getlastmodified>");
            }
            xml.Append("</D:prop><D:status>HTTP/1.1 200 OK</D:status></D:propstat></D:response>\n");
        }

        /// <summary>
        /// The push channel: the client's messages come one JSON line each; the answer to a key
        /// (EncryptionKeyMessage with NewKey) goes back under its SesID. The dialog's "_CANCELLED_"
        /// notice (no NewKey) ends its key request and is not answered: the dialog waits for none.
        /// </summary>
        private void Notify(NetworkStream stream)
        {
            StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
            lock (_lock)
            {
                writer.WriteLine("HTTP/1.1 200 OK");
                _notifyClients.Add(writer);
            }
            new Thread(() =>
            {
                try
                {
                    string line;
                    while ((line = ReadLine(stream)) != null)
                    {
                        if (!line.StartsWith("{"))
                        {
                            continue;
                        }
                        JObject msg = JObject.Parse(line);
                        if ((string)msg["Command"] == "EncryptionKeyMessage")
                        {
                            string key = (string)msg["NewKey"];
                            JObject answer = new JObject { ["Command"] = "EncryptionKeyMessage", ["SesID"] = msg["SesID"] };
                            lock (_lock)
                            {
                                if (string.IsNullOrEmpty(key))
                                {
                                    _keyRequests.Remove((string)msg["SesID"] ?? "");
                                    continue;
                                }
                                answer["Result"] = CheckKey((string)msg["SesID"], key);
                                writer.WriteLine(answer.ToString(Formatting.None));
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                lock (_lock)
                {
                    _notifyClients.Remove(writer);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The answer to the key request sesID: a new encryption key (action 0) is saved for the
        /// file, "OK"; a decryption key (action 1) is "OK" when it is the key saved for the file. The
        /// request stays open until a key is taken or the dialog cancels it.
        /// </summary>
        private string CheckKey(string sesID, string key)
        {
            if (!_keyRequests.TryGetValue(sesID ?? "", out JObject request))
            {
                return "NO_REQUEST";
            }
            string file = (string)request["FileName"];
            if ((int)request["Action"] != 1)
            {
                _state.Keys[file] = key;
                Save();
            }
            else if (!_state.Keys.TryGetValue(file, out string saved) || saved != key)
            {
                return "INCORRECT";
            }
            _keyRequests.Remove(sesID);
            return "OK";
        }

        /// <summary>
        /// A pushed transfer's size is its file's in a mounted drive's cloud folder, the done part
        /// its percentage of that, the speed the done part gained since the push before.
        /// </summary>
        private void Measure(JObject msg)
        {
            string file = _state.Drives.Where(d => d.Mounted).Select(d => LocalPath(d.Drive.customerID, (string)msg["ObjPath"])).FirstOrDefault(File.Exists);
            long size = file == null ? 0 : new FileInfo(file).Length;
            long done = (long)(size * (double)msg["Precentage"] / 100);
            double speed = 0;
            if (_transfers.TryGetValue((string)msg["TransferItemID"], out JObject before) && (DateTime)msg["TransferTime"] > (DateTime)before["TransferTime"])
            {
                speed = (done - (long)before["ObjDoneSize"]) / ((DateTime)msg["TransferTime"] - (DateTime)before["TransferTime"]).TotalSeconds;
            }
            msg["ObjSize"] = size;
            msg["ObjDoneSize"] = done;
            msg["Speed"] = StringUtil.FormatSize(Math.Max(0, speed)) + "/s";
        }

        /// <summary>Sends each JSON line of text to every client on the push channel; transfers are kept for STOPTRANSFER.</summary>
        public void Broadcast(string text)
        {
            foreach (string line in text.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("{")))
            {
                JObject msg = JObject.Parse(line);
                lock (_lock)
                {
                    if ((string)msg["Command"] == "TransferItem" && msg["TransferItemID"] != null)
                    {
                        if (msg["ObjSize"] == null)
                        {
                            Measure(msg);
                        }
                        _transfers[(string)msg["TransferItemID"]] = msg;
                    }
                    else if ((string)msg["Command"] == "EncryptionKeyMessage")
                    {
                        _keyRequests[(string)msg["SesID"]] = msg;
                    }
                    foreach (StreamWriter w in _notifyClients.ToList())
                    {
                        try
                        {
                            w.WriteLine(msg.ToString(Formatting.None));
                        }
                        catch (Exception)
                        {
                            _notifyClients.Remove(w);
                        }
                    }
                }
            }
        }

        /// <summary>A transfer the proxy pushed ends as failed, "Stopped", and the clients are told.</summary>
        private FuncResult<bool> StopTransfer(string transferItemID)
        {
            JObject item;
            lock (_lock)
            {
                if (!_transfers.TryGetValue(transferItemID ?? "", out item))
                {
                    return new FuncResult<bool> { Description = "No transfer " + transferItemID };
                }
                item = (JObject)item.DeepClone();
            }
            item["Action"] = 11; // TransferAction.Fail
            item["Message"] = "Stopped";
            item["TransferTime"] = DateTime.Now;
            Broadcast(item.ToString(Formatting.None));
            return new FuncResult<bool> { Result = true };
        }

        /// <summary>The --push option: a TransferItem (action Upload) or an EncryptionKeyMessage sent to the running proxy.</summary>
        private static bool Push(int port, string ssid, string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("--push transfer <path> [percent] | --push key <file> [action]");
                return false;
            }
            JObject msg;
            string path = args[1];
            if (args[0] == "transfer")
            {
                double percent = args.Length > 2 ? double.Parse(args[2], System.Globalization.CultureInfo.InvariantCulture) : 100;
                // The proxy adds the size, done size and speed (Measure).
                msg = new JObject
                {
                    ["Command"] = "TransferItem",
                    ["TransferItemID"] = StringUtil.GetMd5HashString(path),
                    ["Action"] = 0, // TransferAction.Upload
                    ["ObjName"] = path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1),
                    ["ObjPath"] = path,
                    ["Precentage"] = percent,
                    ["Status"] = 0,
                    ["Message"] = "",
                    ["TransferTime"] = DateTime.Now,
                };
            }
            else if (args[0] == "key")
            {
                msg = new JObject { ["Command"] = "EncryptionKeyMessage", ["SesID"] = Guid.NewGuid().ToString("N"), ["FileName"] = path, ["Action"] = args.Length > 2 ? int.Parse(args[2]) : 0 };
            }
            else
            {
                Console.Error.WriteLine("unknown message " + args[0]);
                return false;
            }
            using (TcpClient client = new TcpClient())
            {
                client.Connect("127." + ssid + ".254.254", port);
                byte[] body = Encoding.UTF8.GetBytes(msg.ToString(Formatting.None));
                NetworkStream stream = client.GetStream();
                Write(stream, "PUSH / HTTP/1.1\r\nContent-Length: " + body.Length + "\r\n\r\n");
                stream.Write(body, 0, body.Length);
                return ReadLine(stream) == "100";
            }
        }
    }
}
