// Stand-in for the cloud API server: the web pages the cloud-drive client opens for a file or
// folder, the preview in its embedded browser (/file/FilePreview.aspx), the static URL of a
// published folder (/file/df.aspx/publish/<user>/<publish name>/...), and the browser's log-on
// (/secure/autologon.aspx; one page calls it as /api/secure/autologon.aspx) with the pages of the
// Explorer menu's lists (locks, shares, publishes, drop boxes, the shares of a path), plain lists
// of what the stand-in keeps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace CloudApi
{
    public partial class Pages
    {
        private void MapPreviewPages(WebApplication app)
        {
            app.MapGet("/file/FilePreview.aspx", FilePreview);
            app.MapGet("/file/df.aspx/publish/{user}/{**path}", PublishedByName);
            app.MapGet("/secure/autologon.aspx", AutoLogon);
            app.MapGet("/api/secure/autologon.aspx", AutoLogon);
            app.MapGet("/file/locklist.aspx", ctx => ListPage(ctx, "Locked files", a =>
            {
                lock (_lockLocker)
                {
                    return _locks.Values.Where(l => l.CustomerID == a.CustomerID && l.Expires > DateTime.UtcNow).Select(l => l.CloudPath + " (until " + l.Expires.ToString(TimeFormat) + " UTC)").ToList();
                }
            }));
            app.MapGet("/sharing/ShareList.aspx", ctx => ListPage(ctx, "Shares", a => Shares(a, false, null)));
            app.MapGet("/sharing/PublishList.aspx", ctx => ListPage(ctx, "Publishes", a => Shares(a, true, null)));
            app.MapGet("/sharing/setpermission.aspx", ctx => ListPage(ctx, "Shares of " + ctx.Request.Query["path"], a => Shares(a, string.Equals(ctx.Request.Query["publish"], "true"), ctx.Request.Query["path"])));
            app.MapGet("/DropBox/DropboxList.aspx", ctx => ListPage(ctx, "File drop boxes", a =>
                _store.WithRecords(r => r.DropBoxes.Where(d => d.CustomerID == a.CustomerID).Select(d => d.Path + ": " + DropBoxUrl(ctx, d)).ToList(), false)));
        }

        /// <summary>Checks sesID, keeps it in a cookie and goes on to gotoURL.</summary>
        private IResult AutoLogon(HttpContext ctx)
        {
            string sesID = ctx.Request.Query["sesID"];
            if (_store.GetSession(sesID) == null)
            {
                return Results.Text("<html><body>The session has ended; log on again.</body></html>", "text/html");
            }
            ctx.Response.Cookies.Append("sesID", sesID);
            return Results.Redirect((string)ctx.Request.Query["gotoURL"] ?? "/");
        }

        /// <summary>The shares (or the publishes, shared to ALL_MEMBERS) of the account, of path only when it is given.</summary>
        private List<string> Shares(Account account, bool published, string path)
        {
            return _store.WithRecords(r => r.Shares.Where(s => s.CustomerID == account.CustomerID
                && string.Equals(s.Users, "ALL_MEMBERS", StringComparison.OrdinalIgnoreCase) == published
                && (string.IsNullOrEmpty(path) || string.Equals(s.ObjPath.TrimEnd('\\'), path.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)))
                .Select(s => s.ObjPath + " - " + s.Name + (published ? "" : " - " + (s.Users.Length == 0 ? "quick link" : s.Users))).ToList(), false);
        }

        /// <summary>A page listing what items gives for the account of the browser's session (cookie or sesID).</summary>
        private Task ListPage(HttpContext ctx, string title, Func<Account, List<string>> items)
        {
            Session session = _store.GetSession(ctx.Request.Cookies["sesID"] ?? ctx.Request.Query["sesID"]);
            Account account = session == null ? null : _store.Get(session.CustomerID);
            if (account == null)
            {
                return Results.Text("<html><body>Log on first.</body></html>", "text/html", statusCode: StatusCodes.Status401Unauthorized).ExecuteAsync(ctx);
            }
            return Results.Text("<html><body><h3>" + WebUtility.HtmlEncode(title) + "</h3><ul>"
                + string.Concat(items(account).Select(i => "<li>" + WebUtility.HtmlEncode(i) + "</li>")) + "</ul></body></html>", "text/html").ExecuteAsync(ctx);
        }

        /// <summary>filePath of the session's account, shown in the page.</summary>
        private async Task FilePreview(HttpContext ctx)
        {
            Session session = _store.GetSession(ctx.Request.Query["sesID"]);
            Account account = session == null ? null : _store.Get(session.CustomerID);
            string cloudPath = ctx.Request.Query["filePath"];
            await SendItem(ctx, account == null ? null : _store.LocalPath(account, cloudPath), cloudPath, true);
        }

        /// <summary>
        /// A published item: the first segment of path names a share of user's to ALL_MEMBERS, the
        /// rest is a path inside that share's folder.
        /// </summary>
        private async Task PublishedByName(HttpContext ctx)
        {
            Account owner = _store.Find((string)ctx.Request.RouteValues["user"]);
            string[] parts = ((string)ctx.Request.RouteValues["path"] ?? "").Split('/', 2, StringSplitOptions.RemoveEmptyEntries);
            ShareRecord share = owner == null || parts.Length == 0 ? null : _store.WithRecords(r => r.Shares.LastOrDefault(s => s.CustomerID == owner.CustomerID
                && string.Equals(s.Users, "ALL_MEMBERS", StringComparison.OrdinalIgnoreCase) && string.Equals(s.Name, parts[0], StringComparison.OrdinalIgnoreCase)), false);
            string cloudPath = share == null ? null : share.ObjPath.TrimEnd('\\') + (parts.Length > 1 ? "\\" + parts[1].Replace('/', '\\') : "");
            await SendItem(ctx, share == null ? null : _store.LocalPath(owner, cloudPath), cloudPath, false);
        }

        /// <summary>A folder as a list of its items; a file inline when preview is set, else as a download.</summary>
        private static async Task SendItem(HttpContext ctx, string local, string cloudPath, bool preview)
        {
            if (local != null && File.Exists(local))
            {
                if (preview)
                {
                    ctx.Response.ContentType = "text/html; charset=utf-8";
                    await ctx.Response.WriteAsync("<html><body><h3>" + WebUtility.HtmlEncode(cloudPath) + "</h3><pre>"
                        + WebUtility.HtmlEncode(File.ReadAllText(local)) + "</pre></body></html>");
                    return;
                }
                ctx.Response.ContentType = "application/octet-stream";
                ctx.Response.Headers.ContentDisposition = "attachment; filename=\"" + Path.GetFileName(local) + "\"";
                await ctx.Response.SendFileAsync(local);
            }
            else if (local != null && Directory.Exists(local))
            {
                ctx.Response.ContentType = "text/html; charset=utf-8";
                await ctx.Response.WriteAsync("<html><body><h3>" + WebUtility.HtmlEncode(cloudPath) + "</h3><ul>" + string.Concat(new DirectoryInfo(local)
                    .EnumerateFileSystemInfos().Select(i => "<li>" + WebUtility.HtmlEncode(i.Name) + "</li>")) + "</ul></body></html>");
            }
            else
            {
                ctx.Response.StatusCode = StatusCodes.Status404NotFound;
            }
        }
    }
}
