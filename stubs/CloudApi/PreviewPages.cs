// Stand-in for the cloud API server: the web pages the cloud-drive client opens for a file or
// folder, the preview in its embedded browser (/file/FilePreview.aspx) and the static URL of a
// published folder (/file/df.aspx/publish/<user>/<publish name>/...), served from the account's folder.
using System;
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
