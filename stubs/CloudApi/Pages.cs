// Stand-in for the cloud API server: the .aspx pages, each answering in the clients' reply format,
// one "<p>RETURN_KEY=value</p>" line a value (lists as RETURN_X, RETURN_X_1, ... with the highest
// suffix in RETURN_X_NUM).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace CloudApi
{
    public partial class Pages
    {
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
        private readonly Store _store;
        private readonly object _lockLocker = new object();
        private readonly Dictionary<string, LockEntry> _locks = new Dictionary<string, LockEntry>(StringComparer.OrdinalIgnoreCase);

        private class LockEntry
        {
            public long CustomerID;
            public string CloudPath;
            public string LockType;
            public string LockScope;
            public DateTime LockTime;
            public DateTime Expires;
        }

        /// <summary>The reply of one page.</summary>
        private class Reply
        {
            public readonly List<KeyValuePair<string, string>> Values = new List<KeyValuePair<string, string>>();

            public Reply(int status, string descr = null)
            {
                Add("STATUS", status.ToString());
                if (descr != null)
                {
                    Add("STATUSDESCR", descr);
                }
            }

            public Reply Add(string key, object value, int index = 0)
            {
                string text = value is DateTime time ? time.ToString(TimeFormat, CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
                Values.Add(new KeyValuePair<string, string>("RETURN_" + key + (index == 0 ? "" : "_" + index), text ?? ""));
                return this;
            }
        }

        public Pages(Store store)
        {
            _store = store;
        }

        public void Map(WebApplication app)
        {
            Page(app, "/api/secure/apilogon.aspx", Logon);
            Page(app, "/api/secure/customerinfo.aspx", CustomerInfo);
            Page(app, "/api/secure/signup.aspx", Signup);
            Page(app, "/api/secure/verifydevice.aspx", VerifyDevice);
            Page(app, "/api/secure/accountbalance.aspx", ctx => WithSession(ctx, AccountBalance));
            Page(app, "/api/secure/changepassword.aspx", ctx => WithSession(ctx, ChangePassword));
            Page(app, "/api/secure/comparepassword.aspx", ctx => WithSession(ctx, ComparePassword));
            Page(app, "/api/secure/updatesecuritypassword.aspx", ctx => WithSession(ctx, UpdateSecurityPassword));
            Page(app, "/api/secure/sendemail.aspx", ctx => WithSession(ctx, SendEmail));
            Page(app, "/api/checkversion.aspx", ctx => Release(ctx.Request.Query["product"]));
            // The drive client also checks for updates from its log-on window, before it has a session.
            Page(app, "/api/mapdrive/update.aspx", ctx => Release("CloudDrive-" + ctx.Request.Query["version"]));
            Page(app, "/api/file/getfilefolderlist.aspx", ctx => WithSession(ctx, FileFolderList));
            Page(app, "/api/file/getfolderdetail.aspx", ctx => WithSession(ctx, FolderDetail));
            Page(app, "/api/file/getfiledetail.aspx", ctx => WithSession(ctx, FileDetail));
            Page(app, "/api/file/neweditfolder.aspx", ctx => WithSession(ctx, NewFolder));
            Page(app, "/api/file/renamefolder.aspx", ctx => WithSession(ctx, RenameFolder));
            Page(app, "/api/file/neweditfile.aspx", ctx => WithSession(ctx, RenameFile));
            Page(app, "/api/file/copy.aspx", ctx => WithSession(ctx, Copy));
            Page(app, "/api/file/upload.aspx", ctx => WithSession(ctx, Upload));
            Page(app, "/api/file/search.aspx", ctx => WithSession(ctx, Search));
            Page(app, "/api/file/getlockpathlist.aspx", ctx => WithSession(ctx, LockList));
            Page(app, "/api/file/editlockpathlist.aspx", ctx => WithSession(ctx, EditLock));
            Page(app, "/api/dropbox/uploadtodropbox.aspx", ctx => WithSession(ctx, UploadToDropBox));
            Page(app, "/api/group/getgroupmemberlist.aspx", ctx => WithSession(ctx, GroupMembers));
            app.MapMethods("/secure/mobiletfactorauthentication.aspx", new[] { "GET", "POST" }, DeviceCheckPage);
            app.MapGet("/api/mapdrive/settings.aspx", DriveSettings);
            Page(app, "/api/secure/getencryptkey.aspx", ctx => WithSession(ctx, EncryptKey));
            Page(app, "/api/sharing/publish.aspx", ctx => WithSession(ctx, Publish));
            app.MapGet("/publish/{id}", PublishedFile);
            MapSharePages(app);
            MapPreviewPages(app);
            MapWebPages(app);
        }

        private static void Page(WebApplication app, string path, Func<HttpContext, Reply> handler)
        {
            app.MapMethods(path, new[] { "GET", "POST" }, async ctx =>
            {
                if (ctx.Request.HasFormContentType)
                {
                    await ctx.Request.ReadFormAsync();
                }
                Reply reply = handler(ctx);
                StringBuilder sb = new StringBuilder("<html><body>\n");
                foreach (KeyValuePair<string, string> kv in reply.Values)
                {
                    // A value ends at the line's '<'; line breaks and '<' would cut it short.
                    sb.Append("<p>").Append(kv.Key).Append('=').Append(kv.Value.Replace('<', ' ').Replace('\r', ' ').Replace('\n', ' ')).Append("</p>\n");
                }
                sb.Append("</body></html>\n");
                byte[] body = Encoding.UTF8.GetBytes(sb.ToString());
                if (string.Equals(ctx.Request.Query["wellanozip"], "true", StringComparison.OrdinalIgnoreCase))
                {
                    MemoryStream zipped = new MemoryStream();
                    using (GZipStream gzip = new GZipStream(zipped, CompressionMode.Compress, true))
                    {
                        gzip.Write(body, 0, body.Length);
                    }
                    body = zipped.ToArray();
                    ctx.Response.ContentType = "application/octet-stream";
                }
                else
                {
                    ctx.Response.ContentType = "text/html; charset=utf-8";
                }
                ctx.Response.ContentLength = body.Length;
                await ctx.Response.Body.WriteAsync(body);
            });
        }

        private static string Param(HttpContext ctx, string name)
        {
            string value = ctx.Request.Query[name];
            if (value == null && ctx.Request.HasFormContentType)
            {
                value = ctx.Request.Form[name];
            }
            return value ?? "";
        }

        /// <summary>Runs page for the account of a valid, verified session; else status 1.</summary>
        private Reply WithSession(HttpContext ctx, Func<HttpContext, Account, Reply> page)
        {
            Session session = _store.GetSession(Param(ctx, "sesID"));
            Account account = session == null ? null : _store.Get(session.CustomerID);
            if (account == null || !session.Verified)
            {
                return new Reply(1, "Session ID invalid or expired.");
            }
            return page(ctx, account);
        }

        #region Account

        private Reply Logon(HttpContext ctx)
        {
            if (string.Equals(Param(ctx, "logoff"), "true", StringComparison.OrdinalIgnoreCase))
            {
                return _store.EndSession(Param(ctx, "sesID")) ? new Reply(0) : new Reply(1, "Session ID invalid or expired.");
            }
            Account account = _store.Find(Param(ctx, "username"));
            if (account == null || account.Password == null || account.Password != Param(ctx, "password"))
            {
                return new Reply(2, "Invalid user name or password.");
            }
            if (!account.Activated)
            {
                return new Reply(21, "The account is not activated.");
            }
            string deviceID = Param(ctx, "DeviceID");
            bool verified = !account.TwoFactor || account.VerifiedDevices.Contains(deviceID);
            Session session = _store.NewSession(account, deviceID, verified);
            Reply reply = new Reply(verified ? 0 : 69);
            reply.Add("SESSIONID", session.ID).Add("SUPPORTFULLTEXTSEARCH", account.SupportFullTextSearch ? 1 : 0).Add("CUSTOMERID", account.CustomerID)
                .Add("PARENTID", account.ParentID).Add("GROUPNAME", "").Add("SUBGROUPID", 0).Add("SUBGROUPNAME", "")
                .Add("USERNAME", account.Username).Add("USERTYPE", account.UserType).Add("FIRSTNAME", account.FirstName)
                .Add("LASTNAME", account.LastName).Add("HOMEPHONENUMBER", account.HomePhone);
            return reply;
        }

        private Reply CustomerInfo(HttpContext ctx)
        {
            return WithSession(ctx, (c, a) => new Reply(0)
                .Add("CUSTOMERID", a.CustomerID).Add("USERNAME", a.Username).Add("PASSWORD", a.Password).Add("EMAIL", a.Email)
                .Add("FIRSTNAME", a.FirstName).Add("LASTNAME", a.LastName).Add("ADDRESSLINE1", "").Add("ADDRESSLINE2", "")
                .Add("CITY", "").Add("STATEID", "").Add("ZIP", "").Add("COUNTRYID", "").Add("HOMEPHONENUMBER", a.HomePhone)
                .Add("CELLPHONENUMBER", "").Add("REFERALID", "").Add("USERTYPE", a.UserType).Add("PARENTID", a.ParentID)
                .Add("GROUPID", 0).Add("GROUPNAME", "").Add("SUBGROUPID", 0).Add("SUBGROUPNAME", "")
                .Add("CREATEDTIME", a.CreatedTime).Add("CASH", a.Cash));
        }

        private Reply Signup(HttpContext ctx)
        {
            string username = Param(ctx, "username");
            string email = Param(ctx, "email");
            string uniqueID = Param(ctx, "uniqueID");
            string expectedKey = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(uniqueID))).ToLowerInvariant();
            if (uniqueID.Length == 0 || !string.Equals(Param(ctx, "secureKey"), expectedKey, StringComparison.OrdinalIgnoreCase))
            {
                return new Reply(4, "The sign-up request is not valid.");
            }
            if (username.Length == 0 || Param(ctx, "password").Length == 0)
            {
                return new Reply(5, "A user name and a password are needed.");
            }
            if (_store.Find(username) != null)
            {
                return new Reply(2, "The user name is already taken.");
            }
            if (_store.FindByEmail(email) != null)
            {
                return new Reply(3, "The e-mail address is already used by another account.");
            }
            Account account = _store.Add(username, Param(ctx, "password"), email);
            return new Reply(0).Add("CUSTOMERID", account.CustomerID).Add("NEEDCONFIRM", account.Activated ? 0 : 1);
        }

        private Reply VerifyDevice(HttpContext ctx)
        {
            Session session = _store.GetSession(Param(ctx, "sesID"));
            if (session == null)
            {
                return new Reply(1, "Session ID invalid or expired.");
            }
            if (!string.Equals(session.DeviceID, Param(ctx, "DeviceID"), StringComparison.OrdinalIgnoreCase))
            {
                return new Reply(3, "The device is not the one that logged on.");
            }
            return session.Verified ? new Reply(0) : new Reply(2);
        }

        /// <summary>The device check page: a form that verifies the device, then tells the client's web view "PassedTFactAuthentication|sesID".</summary>
        private async Task DeviceCheckPage(HttpContext ctx)
        {
            string sesID = ctx.Request.Query["sesID"];
            string deviceID = ctx.Request.Query["DeviceID"];
            Session session = _store.GetSession(sesID);
            Account account = session == null ? null : _store.Get(session.CustomerID);
            string body;
            if (account == null)
            {
                body = "<p>The session is invalid or has expired. Please log on again.</p>";
            }
            else if (HttpMethods.IsPost(ctx.Request.Method) && session.DeviceID == deviceID)
            {
                session.Verified = true;
                if (!account.VerifiedDevices.Contains(deviceID))
                {
                    account.VerifiedDevices.Add(deviceID);
                    _store.Save();
                }
                string message = JsonSerializer.Serialize("PassedTFactAuthentication|" + sesID);
                body = "<p>This device is verified.</p><script>var m=" + message + ";"
                    + "if(window.invokeCSharpAction){window.invokeCSharpAction(m);}"
                    + "else if(window.chrome&&window.chrome.webview){window.chrome.webview.postMessage(m);}"
                    + "else if(window.webkit&&window.webkit.messageHandlers){for(var k in window.webkit.messageHandlers){window.webkit.messageHandlers[k].postMessage(m);}}</script>";
            }
            else
            {
                body = "<p>A log-on to " + WebUtility.HtmlEncode(account.Username) + " from the device "
                    + WebUtility.HtmlEncode(ctx.Request.Query["DeviceName"]) + " needs your approval.</p>"
                    + "<form method=\"post\" action=\"" + WebUtility.HtmlEncode(ctx.Request.Path + ctx.Request.QueryString) + "\"><button type=\"submit\">This is my device</button></form>";
            }
            ctx.Response.ContentType = "text/html; charset=utf-8";
            await ctx.Response.WriteAsync("<html><body>" + body + "</body></html>");
        }

        /// <summary>
        /// The drive-mapping settings: the WebDAVSettings.ini the client uploaded to
        /// \WellaNoData\WebDAV, as it is ("key=value" lines in blocks); empty when there is none.
        /// With mergeGroupSettings=true the group's settings come first, a blank line after them: the
        /// WebDAVSettings.ini in the group owner's \WellaNoData\GroupWebDAV (written by hand), apart
        /// from what a member uploads.
        /// </summary>
        private async Task DriveSettings(HttpContext ctx)
        {
            Session session = _store.GetSession(ctx.Request.Query["sesID"]);
            Account account = session == null || !session.Verified ? null : _store.Get(session.CustomerID);
            string file = account == null ? null : _store.LocalPath(account, "\\WellaNoData\\WebDAV\\WebDAVSettings.ini");
            Account owner = account == null ? null : account.ParentID == 0 ? account : _store.Get(account.ParentID);
            string groupFile = owner == null || !string.Equals(ctx.Request.Query["mergeGroupSettings"], "true", StringComparison.OrdinalIgnoreCase)
                ? null : _store.LocalPath(owner, "\\WellaNoData\\GroupWebDAV\\WebDAVSettings.ini");
            string text = (groupFile != null && File.Exists(groupFile) ? File.ReadAllText(groupFile) + "\n\n" : "") + (file != null && File.Exists(file) ? File.ReadAllText(file) : "");
            byte[] body = Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = account == null ? StatusCodes.Status403Forbidden : StatusCodes.Status200OK;
            ctx.Response.ContentType = "text/plain; charset=utf-8";
            ctx.Response.ContentLength = body.Length;
            await ctx.Response.Body.WriteAsync(body);
        }

        private Reply AccountBalance(HttpContext ctx, Account account)
        {
            return new Reply(0).Add("CASHBALANCE", account.Cash.ToString("0.00", CultureInfo.InvariantCulture))
                .Add("MAXSPACE", account.MaxSpace).Add("FILESPACEUSED", Store.SizeOf(_store.HomeOf(account)))
                .Add("MAXDOWNLOADBYTES", account.MaxDownloadBytes).Add("USEDDOWNLOADBYTES", account.UsedDownloadBytes);
        }

        private Reply ChangePassword(HttpContext ctx, Account account)
        {
            if (!string.Equals(Param(ctx, "username"), account.Username, StringComparison.OrdinalIgnoreCase) || Param(ctx, "oldPassword") != account.Password)
            {
                return new Reply(2, "The current password is not correct.");
            }
            if (Param(ctx, "newPassword").Length == 0)
            {
                return new Reply(3, "The new password is empty.");
            }
            account.Password = Param(ctx, "newPassword");
            _store.Save();
            return new Reply(0);
        }

        /// <summary>
        /// Both password types (0 log-on, 1 the one set for an account made through single sign-on) are
        /// the account's own password here; status 3 while the account has none set.
        /// </summary>
        private Reply ComparePassword(HttpContext ctx, Account account)
        {
            if (string.IsNullOrEmpty(account.Password))
            {
                return new Reply(3, "No password is set.");
            }
            return account.Password == Param(ctx, "password") ? new Reply(0) : new Reply(2, "The password is not correct.");
        }

        /// <summary>Sets the account's password; the old one must match unless none is set yet.</summary>
        private Reply UpdateSecurityPassword(HttpContext ctx, Account account)
        {
            if (!string.IsNullOrEmpty(account.Password) && account.Password != Param(ctx, "oldPassword"))
            {
                return new Reply(2, "The current password is not correct.");
            }
            if (Param(ctx, "newPassword").Length == 0)
            {
                return new Reply(3, "The new password is empty.");
            }
            account.Password = Param(ctx, "newPassword");
            _store.Save();
            return new Reply(0);
        }

        /// <summary>Puts the mail into &lt;data&gt;/mail as a text file (the stand-in's outbox).</summary>
        private Reply SendEmail(HttpContext ctx, Account account)
        {
            string to = Param(ctx, "to");
            if (!to.Contains('@'))
            {
                return new Reply(2, "The recipient's address is not valid.");
            }
            string folder = Path.Combine(_store.DataRoot, "mail");
            Directory.CreateDirectory(folder);
            string text = "From: " + account.Email + "\nTo: " + to + "\nSubject: " + Param(ctx, "subject") + "\nX-Source: " + Param(ctx, "source") + "\n\n" + Param(ctx, "body");
            File.WriteAllText(Path.Combine(folder, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".txt"), text);
            return new Reply(0);
        }

        /// <summary>The newest release of product from &lt;data&gt;/releases.json ({"product": {"Version": ..., "DownloadUrl": ...}}); none published gives an empty version.</summary>
        private Reply Release(string product)
        {
            string file = Path.Combine(_store.DataRoot, "releases.json");
            Dictionary<string, Dictionary<string, string>> releases = File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file))
                : new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> release = releases.FirstOrDefault(r => string.Equals(r.Key, product, StringComparison.OrdinalIgnoreCase)).Value
                ?? new Dictionary<string, string>();
            return new Reply(0).Add("VERSION", release.GetValueOrDefault("Version", "")).Add("DOWNLOADURL", release.GetValueOrDefault("DownloadUrl", ""))
                .Add("AUTOUPDATE", release.GetValueOrDefault("AutoUpdate", "false"));
        }

        /// <summary>The account's group: its owner (the account itself when it has no ParentID) and the accounts whose ParentID is that owner.</summary>
        private Reply GroupMembers(HttpContext ctx, Account account)
        {
            long owner = account.ParentID == 0 ? account.CustomerID : account.ParentID;
            List<Account> members = _store.All().Where(a => a.CustomerID == owner || a.ParentID == owner).ToList();
            Reply reply = new Reply(0);
            for (int i = 0; i < members.Count; i++)
            {
                reply.Add("CUSTOMERID", members[i].CustomerID, i).Add("USERNAME", members[i].Username, i).Add("EMAIL", members[i].Email, i)
                    .Add("PARENTID", members[i].ParentID, i).Add("SUBGROUPID", 0, i);
            }
            return reply.Add("OBJNAME_NUM", members.Count - 1);
        }

        /// <summary>The account's key pair (RSA, made on first use, kept in &lt;data&gt;/keys).</summary>
        private Reply EncryptKey(HttpContext ctx, Account account)
        {
            string folder = Path.Combine(_store.DataRoot, "keys");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, account.CustomerID + ".pem");
            lock (_lockLocker)
            {
                if (!File.Exists(file))
                {
                    using RSA rsa = RSA.Create(2048);
                    File.WriteAllText(file, Convert.ToBase64String(rsa.ExportRSAPrivateKey()) + "\n" + Convert.ToBase64String(rsa.ExportRSAPublicKey()));
                }
            }
            string[] keys = File.ReadAllLines(file);
            return new Reply(0).Add("PRIVATEKEY", keys[0]).Add("PUUBLICKEY", keys[1]);
        }

        #endregion

        #region Files

        /// <summary>Publishes the file Path: a link anyone can download it from (&lt;data&gt;/published.json maps link ids to files).</summary>
        private Reply Publish(HttpContext ctx, Account account)
        {
            string local = _store.LocalPath(account, Param(ctx, "Path"));
            if (local == null || !File.Exists(local))
            {
                return new Reply(3, "The file cannot be found.");
            }
            string file = Path.Combine(_store.DataRoot, "published.json");
            lock (_lockLocker)
            {
                Dictionary<string, string> published = File.Exists(file)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                    : new Dictionary<string, string>();
                string id = published.FirstOrDefault(p => p.Value == local).Key;
                if (id == null)
                {
                    id = Guid.NewGuid().ToString("N");
                    published[id] = local;
                    File.WriteAllText(file, JsonSerializer.Serialize(published));
                }
                return new Reply(0).Add("PUBLISHURL", ctx.Request.Scheme + "://" + ctx.Request.Host + "/publish/" + id);
            }
        }

        private async Task PublishedFile(HttpContext ctx)
        {
            string file = Path.Combine(_store.DataRoot, "published.json");
            Dictionary<string, string> published;
            lock (_lockLocker)
            {
                published = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
            }
            if (!published.TryGetValue((string)ctx.Request.RouteValues["id"], out string local) || !File.Exists(local))
            {
                ctx.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }
            ctx.Response.ContentType = "application/octet-stream";
            ctx.Response.Headers.ContentDisposition = "attachment; filename=\"" + Path.GetFileName(local) + "\"";
            await ctx.Response.SendFileAsync(local);
        }

        private static long IdOf(string cloudPath)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(cloudPath.ToLowerInvariant()));
            return BitConverter.ToInt32(hash, 0) & 0x7FFFFFFF;
        }

        /// <summary>The list fields of a file or folder at index; the account owns it, so its permission is full control (7).</summary>
        private void AddItem(Reply reply, Account account, FileSystemInfo info, int index)
        {
            string cloudPath = _store.CloudPath(account, info.FullName);
            bool folder = info is DirectoryInfo;
            reply.Add("OBJID", IdOf(cloudPath), index).Add("OBJNAME", cloudPath == "\\" ? "" : info.Name, index).Add("OBJPATH", cloudPath, index)
                .Add("OBJTYPE", folder ? 0 : 1, index).Add("OBJSIZE", Store.SizeOf(info.FullName), index)
                .Add("SUBFILESCOUNT", folder ? ((DirectoryInfo)info).GetFiles().Length : 0, index)
                .Add("SUBFOLDERSCOUNT", folder ? ((DirectoryInfo)info).GetDirectories().Length : 0, index)
                .Add("MODIFYTIME", info.LastWriteTimeUtc, index).Add("CREATETIME", info.CreationTimeUtc, index)
                .Add("SHAREID", 0, index).Add("PERMISSIONID", 7, index).Add("CREATEID", account.CustomerID, index)
                .Add("MD5CODE", folder ? "" : Convert.ToHexString(MD5.HashData(File.ReadAllBytes(info.FullName))).ToLowerInvariant(), index);
        }

        /// <summary>The folder itself at index 0, then its entries (all levels with recursive=1), at most fetchNumber; status 5 when nothing changed since lastModifyTimeInUTC.</summary>
        private Reply FileFolderList(HttpContext ctx, Account account)
        {
            string local = _store.LocalPath(account, Param(ctx, "parentpath"));
            if (local == null || !Directory.Exists(local))
            {
                return new Reply(3, "The parent folder does not exist.");
            }
            DirectoryInfo dir = new DirectoryInfo(local);
            string since = Param(ctx, "lastModifyTimeInUTC");
            if (since.Length > 0 && DateTime.TryParse(since, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime sinceTime)
                && dir.LastWriteTimeUtc <= sinceTime)
            {
                return new Reply(5);
            }
            int fetchNumber = int.TryParse(Param(ctx, "fetchNumber"), out int n) && n > 0 ? n : 3000;
            SearchOption option = Param(ctx, "recursive") == "1" ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            // fetchMethod 0 (the folder pickers) lists folders only; otherwise files and folders.
            IEnumerable<FileSystemInfo> found = Param(ctx, "fetchMethod") == "0" ? dir.EnumerateDirectories("*", option) : dir.EnumerateFileSystemInfos("*", option);
            List<FileSystemInfo> items = found.OrderBy(i => i is FileInfo).ThenBy(i => i.FullName, StringComparer.OrdinalIgnoreCase).Take(fetchNumber).ToList();
            Reply reply = new Reply(0);
            AddItem(reply, account, dir, 0);
            for (int i = 0; i < items.Count; i++)
            {
                AddItem(reply, account, items[i], i + 1);
            }
            return reply.Add("OBJNAME_NUM", items.Count);
        }

        private Reply FolderDetail(HttpContext ctx, Account account)
        {
            string local = _store.LocalPath(account, Param(ctx, "folderPath"));
            if (local == null || !Directory.Exists(local))
            {
                return new Reply(2, "The folder cannot be found.");
            }
            DirectoryInfo dir = new DirectoryInfo(local);
            string cloudPath = _store.CloudPath(account, local);
            return new Reply(0).Add("FOLDERID", IdOf(cloudPath)).Add("CUSTOMERID", account.CustomerID).Add("FOLDERNAME", cloudPath == "\\" ? "" : dir.Name)
                .Add("FOLDERCAPTION", "").Add("FOLDERDESCR", "").Add("CREATETIME", dir.CreationTimeUtc).Add("MODIFYTIME", dir.LastWriteTimeUtc)
                .Add("FOLDERSIZE", Store.SizeOf(local)).Add("CREATORID", account.CustomerID)
                .Add("SUBFILESCOUNT", dir.GetFiles().Length).Add("SUBFOLDERSCOUNT", dir.GetDirectories().Length);
        }

        private Reply FileDetail(HttpContext ctx, Account account)
        {
            string local = _store.LocalPath(account, Param(ctx, "filePath"));
            if (local == null || !File.Exists(local))
            {
                return new Reply(2, "The file cannot be found.");
            }
            FileInfo file = new FileInfo(local);
            return new Reply(0).Add("FILEID", IdOf(_store.CloudPath(account, local))).Add("CUSTOMERID", account.CustomerID).Add("FILENAME", file.Name)
                .Add("FILECAPTION", "").Add("FILEDESCR", "").Add("CREATETIME", file.CreationTimeUtc).Add("MODIFYTIME", file.LastWriteTimeUtc)
                .Add("FILESIZE", file.Length).Add("PHOTOWIDTH", 0).Add("PHOTOHEIGHT", 0).Add("CREATORID", account.CustomerID)
                .Add("MD5CODE", Convert.ToHexString(MD5.HashData(File.ReadAllBytes(local))).ToLowerInvariant()).Add("PERMISSION", 0);
        }

        private static bool ValidName(string name)
        {
            return name.Length > 0 && name.IndexOfAny(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }) < 0 && name != "." && name != "..";
        }

        private Reply NewFolder(HttpContext ctx, Account account)
        {
            string parent = _store.LocalPath(account, Param(ctx, "parentPath"));
            string name = Param(ctx, "folderName").Trim();
            if (parent == null || !Directory.Exists(parent))
            {
                return new Reply(3, "The parent folder does not exist.");
            }
            if (!ValidName(name))
            {
                return new Reply(4, "The folder name is not valid.");
            }
            string path = Path.Combine(parent, name);
            if (Directory.Exists(path) || File.Exists(path))
            {
                return new Reply(2, "A folder of that name already exists.");
            }
            Directory.CreateDirectory(path);
            return new Reply(0).Add("FOLDERID", IdOf(_store.CloudPath(account, path)));
        }

        private Reply RenameFolder(HttpContext ctx, Account account)
        {
            return Rename(account, _store.LocalPath(account, Param(ctx, "folderPath")), Param(ctx, "newName").Trim(), true, false);
        }

        private Reply RenameFile(HttpContext ctx, Account account)
        {
            Reply reply = Rename(account, _store.LocalPath(account, Param(ctx, "filePath")), Param(ctx, "newName").Trim(), false,
                string.Equals(Param(ctx, "overwrite"), "true", StringComparison.OrdinalIgnoreCase));
            return reply;
        }

        private Reply Rename(Account account, string local, string newName, bool folder, bool overwrite)
        {
            if (local == null || local == _store.HomeOf(account) || !(folder ? Directory.Exists(local) : File.Exists(local)))
            {
                return new Reply(3, "The item cannot be found.");
            }
            if (!ValidName(newName))
            {
                return new Reply(4, "The name is not valid.");
            }
            string target = Path.Combine(Path.GetDirectoryName(local), newName);
            if (string.Equals(target, local, StringComparison.Ordinal))
            {
                return new Reply(0);
            }
            if (Directory.Exists(target) || (File.Exists(target) && !(overwrite && !folder)))
            {
                return new Reply(2, "An item of that name already exists.");
            }
            if (folder)
            {
                Directory.Move(local, target);
            }
            else
            {
                File.Move(local, target, overwrite);
            }
            return new Reply(0);
        }

        private static void CopyFolder(string source, string target, bool overwrite)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), overwrite);
            }
            foreach (string dir in Directory.GetDirectories(source))
            {
                CopyFolder(dir, Path.Combine(target, Path.GetFileName(dir)), overwrite);
            }
        }

        private Reply Copy(HttpContext ctx, Account account)
        {
            bool isFile = Param(ctx, "filePath").Length > 0;
            string source = _store.LocalPath(account, isFile ? Param(ctx, "filePath") : Param(ctx, "folderPath"));
            string dest = _store.LocalPath(account, Param(ctx, "destFolderPath"));
            bool move = string.Equals(Param(ctx, "isMove"), "true", StringComparison.OrdinalIgnoreCase);
            bool overwrite = string.Equals(Param(ctx, "overwrite"), "all", StringComparison.OrdinalIgnoreCase);
            if (source == null || !(isFile ? File.Exists(source) : Directory.Exists(source)))
            {
                return new Reply(3, "The source cannot be found.");
            }
            if (dest == null || !Directory.Exists(dest))
            {
                return new Reply(4, "The destination folder cannot be found.");
            }
            string target = Path.Combine(dest, Path.GetFileName(source));
            if (!overwrite && (File.Exists(target) || Directory.Exists(target)))
            {
                return new Reply(2, "An item of that name already exists in the destination.");
            }
            if (!isFile && (target + Path.DirectorySeparatorChar).StartsWith(source + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                return new Reply(5, "A folder cannot be copied into itself.");
            }
            if (isFile)
            {
                if (move)
                {
                    File.Move(source, target, overwrite);
                }
                else
                {
                    File.Copy(source, target, overwrite);
                }
            }
            else
            {
                CopyFolder(source, target, overwrite);
                if (move)
                {
                    Directory.Delete(source, true);
                }
            }
            return new Reply(0);
        }

        /// <summary>Writes the body into parentPath\fileName from offset; 2 when the file exists and overwrite is off.</summary>
        private Reply Upload(HttpContext ctx, Account account)
        {
            string parent = _store.LocalPath(account, Param(ctx, "parentPath"));
            if (parent == null)
            {
                return new Reply(3, "The folder does not exist.");
            }
            return WriteUpload(ctx, account, parent, string.Equals(Param(ctx, "AutoCreateParentFolder"), "true", StringComparison.OrdinalIgnoreCase));
        }

        private Reply WriteUpload(HttpContext ctx, Account account, string parent, bool createParent)
        {
            string name = Param(ctx, "fileName");
            if (!ValidName(name))
            {
                return new Reply(4, "The file name is not valid.");
            }
            if (!Directory.Exists(parent))
            {
                if (!createParent)
                {
                    return new Reply(3, "The folder does not exist.");
                }
                Directory.CreateDirectory(parent);
            }
            string path = Path.Combine(parent, name);
            long offset = long.TryParse(Param(ctx, "offset"), out long o) ? o : 0;
            bool overwrite = string.Equals(Param(ctx, "overwrite"), "true", StringComparison.OrdinalIgnoreCase);
            if (offset == 0 && File.Exists(path) && !overwrite)
            {
                return new Reply(2, "The file already exists.");
            }
            using (FileStream fs = new FileStream(path, offset == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
            {
                fs.SetLength(offset);
                fs.Seek(offset, SeekOrigin.Begin);
                ctx.Request.Body.CopyToAsync(fs).GetAwaiter().GetResult();
            }
            DateTime modify;
            if (DateTime.TryParse(Param(ctx, "modifyTime"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out modify) && modify.Year > 1900)
            {
                File.SetLastWriteTimeUtc(path, modify);
            }
            return new Reply(0).Add("FILEID", IdOf(path)).Add("FILESIZE", new FileInfo(path).Length);
        }

        /// <summary>An upload into a drop box's folder, under Subfolder.</summary>
        private Reply UploadToDropBox(HttpContext ctx, Account account)
        {
            string id = Param(ctx, "dropboxID");
            string[] sub = Param(ctx, "Subfolder").Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (!ValidName(id) || sub.Any(s => s == ".." || s == "."))
            {
                return new Reply(3, "The drop box does not exist.");
            }
            // A drop box made by createdropbox.aspx is a folder of its owner; another one (the support
            // drop box the logs go to) is kept under <data>/dropbox.
            DropBoxRecord box = _store.WithRecords(r => r.DropBoxes.FirstOrDefault(d => d.DropBoxID == id), false);
            Account owner = box == null ? null : _store.Get(box.CustomerID);
            string parent = owner != null ? _store.LocalPath(owner, box.Path + "\\" + string.Join("\\", sub))
                : Path.Combine(new[] { _store.DataRoot, "dropbox", id }.Concat(sub).ToArray());
            return WriteUpload(ctx, account, parent, string.Equals(Param(ctx, "AutoCreateParentFolder"), "true", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Files and folders under parentPath whose name holds objName (any case), whose text holds
        /// fullTextKeywords, within the size (0 = no bound) and UTC time bounds; one page of them.
        /// </summary>
        private Reply Search(HttpContext ctx, Account account)
        {
            string local = _store.LocalPath(account, Param(ctx, "parentPath"));
            if (local == null || !Directory.Exists(local))
            {
                return new Reply(3, "The folder does not exist.");
            }
            string name = Param(ctx, "objName");
            string keywords = Param(ctx, "fullTextKeywords");
            long minSize = long.TryParse(Param(ctx, "minSize"), out long min) ? min : 0;
            long maxSize = long.TryParse(Param(ctx, "maxSize"), out long max) ? max : 0;
            DateTime after = DateTime.TryParse(Param(ctx, "afterDate"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime a) ? a : DateTime.MinValue;
            DateTime before = DateTime.TryParse(Param(ctx, "beforeDate"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime b) ? b : DateTime.MaxValue;
            int page = int.TryParse(Param(ctx, "page"), out int p) && p > 0 ? p : 1;
            int pageSize = int.TryParse(Param(ctx, "pageSize"), out int s) && s > 0 ? s : 100;
            List<FileSystemInfo> hits = new DirectoryInfo(local).EnumerateFileSystemInfos("*", SearchOption.AllDirectories)
                .Where(i => name.Length == 0 || i.Name.Contains(name, StringComparison.OrdinalIgnoreCase))
                .Where(i => keywords.Length == 0 || (i is FileInfo && File.ReadAllText(i.FullName).Contains(keywords, StringComparison.OrdinalIgnoreCase)))
                .Where(i => (minSize <= 0 || Store.SizeOf(i.FullName) >= minSize) && (maxSize <= 0 || Store.SizeOf(i.FullName) <= maxSize))
                .Where(i => i.LastWriteTimeUtc >= after && i.LastWriteTimeUtc <= before)
                .OrderBy(i => i.FullName, StringComparer.OrdinalIgnoreCase).ToList();
            List<FileSystemInfo> pageHits = hits.Skip((page - 1) * pageSize).Take(pageSize).ToList();
            Reply reply = new Reply(0).Add("TOTAL", hits.Count);
            for (int i = 0; i < pageHits.Count; i++)
            {
                AddItem(reply, account, pageHits[i], i);
            }
            return reply.Add("OBJNAME_NUM", Math.Max(0, pageHits.Count - 1));
        }

        private void AddLock(Reply reply, LockEntry entry, int index)
        {
            Account owner = _store.Get(entry.CustomerID);
            string name = entry.CloudPath.Substring(entry.CloudPath.LastIndexOf('\\') + 1);
            reply.Add("OBJNAME", name, index).Add("OBJPATH", entry.CloudPath, index).Add("OBJOWNER", entry.CustomerID, index)
                .Add("OBJOWNERNAME", owner?.Username, index).Add("OBJLOCKEDBY", owner?.Username, index).Add("OBJLOCKTIME", entry.LockTime, index)
                .Add("OBJEXPIREATIONTIME", entry.Expires, index).Add("OBJTYPE", 1, index).Add("OBJLOCKTYPE", entry.LockType, index)
                .Add("OBJLOCKSCROPE", entry.LockScope, index);
        }

        /// <summary>The locks under parentPath (deeper too with isRecursive=true); status 30 when there are none.</summary>
        private Reply LockList(HttpContext ctx, Account account)
        {
            string parent = Param(ctx, "parentPath").TrimEnd('\\');
            bool recursive = string.Equals(Param(ctx, "isRecursive"), "true", StringComparison.OrdinalIgnoreCase);
            List<LockEntry> found;
            lock (_lockLocker)
            {
                found = _locks.Values.Where(l => l.CustomerID == account.CustomerID && l.Expires > DateTime.UtcNow && l.CloudPath.StartsWith(parent + "\\", StringComparison.OrdinalIgnoreCase)
                    && (recursive || l.CloudPath.LastIndexOf('\\') == parent.Length)).ToList();
            }
            if (found.Count == 0)
            {
                return new Reply(30);
            }
            Reply reply = new Reply(0);
            for (int i = 0; i < found.Count; i++)
            {
                AddLock(reply, found[i], i);
            }
            return reply.Add("OBJNAME_NUM", found.Count - 1);
        }

        /// <summary>action lock/unlock of objPath: 5 when the file is not there, 4 when someone else holds the lock.</summary>
        private Reply EditLock(HttpContext ctx, Account account)
        {
            string cloudPath = "\\" + Param(ctx, "objPath").Trim('\\');
            string local = _store.LocalPath(account, cloudPath);
            if (local == null || !File.Exists(local))
            {
                return new Reply(5, "The file cannot be found.");
            }
            lock (_lockLocker)
            {
                string key = account.CustomerID + cloudPath;
                _locks.TryGetValue(key, out LockEntry entry);
                if (entry != null && entry.Expires <= DateTime.UtcNow)
                {
                    _locks.Remove(key);
                    entry = null;
                }
                if (string.Equals(Param(ctx, "action"), "unlock", StringComparison.OrdinalIgnoreCase))
                {
                    if (entry == null)
                    {
                        return new Reply(30);
                    }
                    _locks.Remove(key);
                    Reply unlocked = new Reply(0);
                    AddLock(unlocked, entry, 0);
                    return unlocked;
                }
                if (entry != null)
                {
                    return new Reply(4, "The file is locked by another user.");
                }
                int timeout = int.TryParse(Param(ctx, "timeout"), out int t) && t > 0 ? t : 3600;
                entry = new LockEntry { CustomerID = account.CustomerID, CloudPath = cloudPath, LockType = Param(ctx, "lockType"), LockScope = Param(ctx, "lockScope"), LockTime = DateTime.UtcNow, Expires = DateTime.UtcNow.AddSeconds(timeout) };
                _locks[key] = entry;
                Reply reply = new Reply(0);
                AddLock(reply, entry, 0);
                return reply;
            }
        }

        #endregion
    }
}
