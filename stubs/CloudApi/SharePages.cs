// Stand-in for the cloud API server: the share, quick-link, drop-box, contact and device-code pages,
// answered from the records the stand-in keeps (<data>/records.json) and the accounts' address books.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace CloudApi
{
    public partial class Pages
    {
        private void MapSharePages(WebApplication app)
        {
            Page(app, "/api/sharing/createalink.aspx", ctx => WithSession(ctx, CreateALink));
            Page(app, "/api/sharing/editshare.aspx", ctx => WithSession(ctx, EditShare));
            Page(app, "/api/sharing/getsharelistdetail.aspx", ctx => WithSession(ctx, ShareList));
            Page(app, "/api/sharing/getsharemoreinfo.aspx", ctx => WithSession(ctx, ShareMoreInfo));
            Page(app, "/api/dropbox/createdropbox.aspx", ctx => WithSession(ctx, CreateDropBox));
            Page(app, "/api/dropbox/getdropboxpathlist.aspx", ctx => WithSession(ctx, DropBoxList));
            Page(app, "/api/contacts/getcontactgroups.aspx", ctx => WithSession(ctx, ContactGroups));
            Page(app, "/api/contacts/getcontacts.aspx", ctx => WithSession(ctx, Contacts));
            Page(app, "/api/evrovia/getdeviceauthcode.aspx", DeviceAuthCode);
            app.MapGet("/sharing/ShareLogon.aspx", SharedItem);
        }

        private static string HostUrl(HttpContext ctx)
        {
            return ctx.Request.Scheme + "://" + ctx.Request.Host;
        }

        private static bool SharedWith(ShareRecord share, Account account)
        {
            return share.Users.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Any(u => string.Equals(u, account.Username, StringComparison.OrdinalIgnoreCase) || string.Equals(u, account.Email, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A share's fields at index as account sees it; the list leaves a received share's path out (withPath false).</summary>
        private static void AddShare(HttpContext ctx, Reply reply, ShareRecord s, Account account, int index, bool withPath)
        {
            reply.Add("SHAREID", s.ShareID, index).Add("SHARENAME", s.Name, index).Add("SHAREDESCR", s.Descr, index).Add("SHAREPASSWORD", s.Password, index)
                .Add("VISITNUM", 0, index).Add("CREATETIME", s.CreateTime, index).Add("MODIFYTIME", s.ModifyTime, index).Add("USERS", s.Users, index)
                .Add("CATID", s.CatID, index).Add("SUBCATID", s.SubCatID, index).Add("PRICEPERFILE", s.PricePerFile, index).Add("SEARCHABLE", s.Searchable, index)
                .Add("OBJID", IdOf(s.ObjPath), index).Add("OBJTYPEID", s.ObjType, index).Add("PERMISSIONID", s.PermissionID, index).Add("ACCESSTIMES", 0, index)
                .Add("OBJPATH", withPath ? s.ObjPath : "", index).Add("SHARESTATUS", "Y", index).Add("SHARECHGNOTIFICATION", s.ChgNotification, index)
                .Add("FILTERS", s.Filters, index).Add("RESHARE", s.ReShare, index).Add("CREATORID", s.CustomerID, index).Add("CUSTOMERID", account.CustomerID, index)
                .Add("DISABLECOMMENT", s.DisableComment, index).Add("EXPIRATIONDATE", s.ExpirationDate, index)
                .Add("SHAREURL", HostUrl(ctx) + "/sharing/ShareLogon.aspx?key=" + s.ShareID + "/" + s.Password, index);
        }

        /// <summary>The cloud path of an existing file or folder of the account; null when there is none.</summary>
        private string ExistingPath(Account account, string cloudPath, out bool folder)
        {
            string local = _store.LocalPath(account, cloudPath);
            folder = local != null && Directory.Exists(local);
            return local != null && (folder || File.Exists(local)) ? _store.CloudPath(account, local) : null;
        }

        /// <summary>A new share of path with a random password and no users: a quick link.</summary>
        private Reply CreateALink(HttpContext ctx, Account account)
        {
            string path = ExistingPath(account, Param(ctx, "path"), out bool folder);
            if (path == null)
            {
                return new Reply(2, "The file or folder cannot be found.");
            }
            ShareRecord share = _store.WithRecords(r =>
            {
                ShareRecord s = new ShareRecord
                {
                    ShareID = r.Shares.Count == 0 ? 1 : r.Shares.Max(x => x.ShareID) + 1,
                    CustomerID = account.CustomerID,
                    ObjPath = path,
                    ObjType = folder ? 0 : 1,
                    Name = path.Substring(path.LastIndexOf('\\') + 1),
                    Password = Convert.ToHexString(RandomNumberGenerator.GetBytes(5)).ToLowerInvariant(),
                    PermissionID = 1,
                };
                r.Shares.Add(s);
                return s;
            }, true);
            Reply reply = new Reply(0);
            AddShare(ctx, reply, share, account, 0, true);
            return reply;
        }

        /// <summary>Saves a share of objPath: shareID 0 makes a new one; 3 when the account has no share of that ID.</summary>
        private Reply EditShare(HttpContext ctx, Account account)
        {
            string path = ExistingPath(account, Param(ctx, "objPath"), out bool folder);
            if (path == null)
            {
                return new Reply(2, "The file or folder cannot be found.");
            }
            long shareID = long.TryParse(Param(ctx, "shareID"), out long id) ? id : 0;
            Func<string, double> number = name => double.TryParse(Param(ctx, name), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0;
            ShareRecord share = _store.WithRecords(r =>
            {
                ShareRecord s = shareID == 0 ? new ShareRecord { ShareID = r.Shares.Count == 0 ? 1 : r.Shares.Max(x => x.ShareID) + 1, CustomerID = account.CustomerID }
                    : r.Shares.FirstOrDefault(x => x.ShareID == shareID && x.CustomerID == account.CustomerID);
                if (s == null)
                {
                    return null;
                }
                s.ObjPath = path;
                s.ObjType = folder ? 0 : 1;
                s.Name = Param(ctx, "shareName");
                s.Descr = Param(ctx, "shareDescr");
                s.Password = Param(ctx, "sharePassword");
                s.Users = Param(ctx, "users");
                s.PermissionID = number("permissionID");
                s.Filters = Param(ctx, "filters");
                s.ExpirationDate = Param(ctx, "expirationDate");
                s.ChgNotification = (long)number("shareChgNotification");
                s.ReShare = (long)number("reShare");
                s.DisableComment = Param(ctx, "disableComment");
                s.Searchable = Param(ctx, "searchable");
                s.CatID = (int)number("catID");
                s.SubCatID = (int)number("subCatID");
                s.PricePerFile = number("pricePerFile");
                s.ModifyTime = DateTime.UtcNow;
                if (shareID == 0)
                {
                    r.Shares.Add(s);
                }
                return s;
            }, true);
            return share == null ? new Reply(3, "The share cannot be found.") : new Reply(0).Add("SHAREID", share.ShareID);
        }

        /// <summary>The shares the account made, then those made for it by others.</summary>
        private Reply ShareList(HttpContext ctx, Account account)
        {
            List<ShareRecord> shares = _store.WithRecords(r => r.Shares.Where(s => s.CustomerID == account.CustomerID)
                .Concat(r.Shares.Where(s => s.CustomerID != account.CustomerID && SharedWith(s, account))).ToList(), false);
            Reply reply = new Reply(0);
            for (int i = 0; i < shares.Count; i++)
            {
                AddShare(ctx, reply, shares[i], account, i, shares[i].CustomerID == account.CustomerID);
            }
            return shares.Count == 0 ? reply : reply.Add("SHAREID_NUM", shares.Count - 1);
        }

        /// <summary>A share the account made or received, with its path; objPath, shareName and users narrow it when given.</summary>
        private Reply ShareMoreInfo(HttpContext ctx, Account account)
        {
            long shareID = long.TryParse(Param(ctx, "shareID"), out long id) ? id : 0;
            string objPath = Param(ctx, "objPath"), name = Param(ctx, "shareName"), users = Param(ctx, "users");
            ShareRecord share = _store.WithRecords(r => r.Shares.FirstOrDefault(s => s.ShareID == shareID && (s.CustomerID == account.CustomerID || SharedWith(s, account))
                && (objPath.Length == 0 || string.Equals(s.ObjPath, objPath, StringComparison.OrdinalIgnoreCase))
                && (name.Length == 0 || s.Name == name) && (users.Length == 0 || s.Users == users)), false);
            if (share == null)
            {
                return new Reply(2, "The share cannot be found.");
            }
            Reply reply = new Reply(0);
            AddShare(ctx, reply, share, account, 0, true);
            return reply;
        }

        /// <summary>Makes the folder path a drop box; 2 when it is not a folder of the account.</summary>
        private Reply CreateDropBox(HttpContext ctx, Account account)
        {
            string path = ExistingPath(account, Param(ctx, "path"), out bool folder);
            if (path == null || !folder)
            {
                return new Reply(2, "The folder cannot be found.");
            }
            DropBoxRecord box = _store.WithRecords(r =>
            {
                DropBoxRecord b = new DropBoxRecord { DropBoxID = Guid.NewGuid().ToString("N"), CustomerID = account.CustomerID, Path = path };
                r.DropBoxes.Add(b);
                return b;
            }, true);
            return new Reply(0).Add("DROPBOXID", box.DropBoxID).Add("DROPBOXURL", DropBoxUrl(ctx, box));
        }

        private static string DropBoxUrl(HttpContext ctx, DropBoxRecord box)
        {
            return HostUrl(ctx) + "/DropBox/DropBoxUpload.aspx?key=" + box.DropBoxID;
        }

        /// <summary>The account's drop boxes whose folders still exist directly under parentPath.</summary>
        private Reply DropBoxList(HttpContext ctx, Account account)
        {
            string parent = "\\" + Param(ctx, "parentPath").Trim('\\', '/');
            List<DropBoxRecord> boxes = _store.WithRecords(r => r.DropBoxes.Where(b => b.CustomerID == account.CustomerID
                && string.Equals(b.Path.LastIndexOf('\\') == 0 ? "\\" : b.Path.Substring(0, b.Path.LastIndexOf('\\')), parent, StringComparison.OrdinalIgnoreCase)).ToList(), false)
                .Where(b => Directory.Exists(_store.LocalPath(account, b.Path))).ToList();
            Reply reply = new Reply(0);
            for (int i = 0; i < boxes.Count; i++)
            {
                DirectoryInfo dir = new DirectoryInfo(_store.LocalPath(account, boxes[i].Path));
                reply.Add("DROPBOXPATH", boxes[i].Path, i).Add("DROPBOXID", boxes[i].DropBoxID, i).Add("DROPBOXNAME", dir.Name, i).Add("DROPBOXCAPTION", dir.Name, i)
                    .Add("DROPBOXDESCRIPTION", "", i).Add("DROPBOXCREATETIME", boxes[i].CreateTime, i).Add("DROPBOXMODIFYTIME", dir.LastWriteTimeUtc, i)
                    .Add("DROPBOXSUBFOLDERSCOUNT", dir.GetDirectories().Length, i).Add("DROPBOXSUBFILESCOUNT", dir.GetFiles().Length, i)
                    .Add("DROPBOXISNOTIFY", "false", i).Add("DROPBOXISNOTIFYEMAIL", "false", i).Add("DROPBOXFOLDERSIZE", Store.SizeOf(dir.FullName), i)
                    .Add("DROPBOPURL", DropBoxUrl(ctx, boxes[i]), i);
            }
            return boxes.Count == 0 ? reply : reply.Add("DROPBOXPATH_NUM", boxes.Count - 1);
        }

        /// <summary>The groups of the account's address book, numbered from 1 in name order.</summary>
        private Reply ContactGroups(HttpContext ctx, Account account)
        {
            List<string> groups = account.Contacts.Keys.OrderBy(g => g, StringComparer.OrdinalIgnoreCase).ToList();
            Reply reply = new Reply(0);
            for (int i = 0; i < groups.Count; i++)
            {
                reply.Add("CONTACTGROUPID", i + 1, i).Add("CONTACTGROUPNAME", groups[i], i);
            }
            return groups.Count == 0 ? reply : reply.Add("OBJNAME_NUM", groups.Count - 1);
        }

        /// <summary>The contacts of group contactGroupID; 2 when there is no such group.</summary>
        private Reply Contacts(HttpContext ctx, Account account)
        {
            int groupID = int.TryParse(Param(ctx, "contactGroupID"), out int g) ? g : 0;
            List<string> groups = account.Contacts.Keys.OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
            if (groupID < 1 || groupID > groups.Count)
            {
                return new Reply(2, "The contact group cannot be found.");
            }
            List<string> emails = account.Contacts[groups[groupID - 1]];
            Reply reply = new Reply(0);
            for (int i = 0; i < emails.Count; i++)
            {
                reply.Add("CONTACTID", groupID * 1000 + i + 1, i).Add("EMAIL", emails[i], i).Add("FIRSTNAME", emails[i].Split('@')[0], i).Add("LASTNAME", "", i)
                    .Add("ADDRESSLINE1", "", i).Add("ADDRESSLINE2", "", i).Add("CITY", "", i).Add("STATEID", 0, i).Add("ZIP", "", i).Add("COUNTRYID", 0, i)
                    .Add("HOMEPHONE", "", i).Add("CELLPHONE", "", i).Add("WORKPHONE", "", i).Add("COMPANYNAME", "", i).Add("CREATETIME", account.CreatedTime, i)
                    .Add("NOTE", "", i).Add("PHOTOID", 0, i);
            }
            return emails.Count == 0 ? reply : reply.Add("OBJNAME_NUM", emails.Count - 1);
        }

        /// <summary>The access code of DeviceID: nine digits, made on its first call and kept after.</summary>
        private Reply DeviceAuthCode(HttpContext ctx)
        {
            string deviceID = Param(ctx, "DeviceID");
            if (deviceID.Length == 0)
            {
                return new Reply(2, "A device ID is needed.");
            }
            string code = _store.WithRecords(r =>
            {
                if (!r.DeviceCodes.TryGetValue(deviceID, out string c))
                {
                    do
                    {
                        c = RandomNumberGenerator.GetInt32(100000000, 1000000000).ToString(CultureInfo.InvariantCulture);
                    }
                    while (r.DeviceCodes.ContainsValue(c));
                    r.DeviceCodes[deviceID] = c;
                }
                return c;
            }, true);
            return new Reply(0).Add("AUTHCODEID", code);
        }

        /// <summary>The page of a link (key=shareID/password): the shared file itself, or the names in the shared folder.</summary>
        private async Task SharedItem(HttpContext ctx)
        {
            string[] key = ((string)ctx.Request.Query["key"] ?? "").Split('/');
            ShareRecord share = key.Length == 2 && long.TryParse(key[0], out long id)
                ? _store.WithRecords(r => r.Shares.FirstOrDefault(s => s.ShareID == id && s.Password == key[1]), false) : null;
            Account owner = share == null ? null : _store.Get(share.CustomerID);
            string local = owner == null ? null : _store.LocalPath(owner, share.ObjPath);
            if (local != null && File.Exists(local))
            {
                ctx.Response.ContentType = "application/octet-stream";
                ctx.Response.Headers.ContentDisposition = "attachment; filename=\"" + Path.GetFileName(local) + "\"";
                await ctx.Response.SendFileAsync(local);
            }
            else if (local != null && Directory.Exists(local))
            {
                ctx.Response.ContentType = "text/html; charset=utf-8";
                await ctx.Response.WriteAsync("<html><body><ul>" + string.Concat(new DirectoryInfo(local).EnumerateFileSystemInfos()
                    .Select(i => "<li>" + WebUtility.HtmlEncode(i.Name) + "</li>")) + "</ul></body></html>");
            }
            else
            {
                ctx.Response.StatusCode = StatusCodes.Status404NotFound;
            }
        }
    }
}
