// Stand-in for the cloud API server: the web pages the clients open in the system's browser: the
// sign-in of the SSO log-on (/api/secure/auth/desktop/logon.aspx), the pages reached through the
// browser's log-on (autologon.aspx): deposit and subscribe (plain forms; a payment answers
// unpaid and nothing is charged) and delete account, and the upload page of a drop box.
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
        private void MapWebPages(WebApplication app)
        {
            app.MapMethods("/api/secure/auth/desktop/logon.aspx", new[] { "GET", "POST" }, SsoLogon);
            app.MapMethods("/secure/Deposit.aspx", new[] { "GET", "POST" }, ctx => AccountPage(ctx, Deposit));
            app.MapMethods("/secure/Subscribe.aspx", new[] { "GET", "POST" }, ctx => AccountPage(ctx, Subscribe));
            app.MapMethods("/secure/deleteaccount.aspx", new[] { "GET", "POST" }, ctx => AccountPage(ctx, DeleteAccount));
            app.MapMethods("/DropBox/DropBoxUpload.aspx", new[] { "GET", "POST" }, DropBoxUpload);
        }

        private static Task Html(HttpContext ctx, string body, int status = StatusCodes.Status200OK)
        {
            return Results.Text("<html><body>" + body + "</body></html>", "text/html; charset=utf-8", statusCode: status).ExecuteAsync(ctx);
        }

        private static string Form(HttpContext ctx, string fields, string button)
        {
            return "<form method=\"post\" action=\"" + WebUtility.HtmlEncode(ctx.Request.Path + ctx.Request.QueryString) + "\">" + fields
                + "<button type=\"submit\">" + WebUtility.HtmlEncode(button) + "</button></form>";
        }

        /// <summary>
        /// The sign-in page: a form for the user name and password; once they match an account the
        /// browser is sent back to redirect_uri (this machine's listener of the client) with state,
        /// username and password, as a form the page submits.
        /// </summary>
        private async Task SsoLogon(HttpContext ctx)
        {
            string redirect = ctx.Request.Query["redirect_uri"];
            string state = ctx.Request.Query["state"];
            if (!Uri.TryCreate(redirect, UriKind.Absolute, out Uri redirectUri) || !redirectUri.IsLoopback || string.IsNullOrEmpty(state))
            {
                await Html(ctx, "<p>The sign-in needs a redirect_uri on this machine and a state.</p>", StatusCodes.Status400BadRequest);
                return;
            }
            string error = "";
            if (HttpMethods.IsPost(ctx.Request.Method))
            {
                IFormCollection form = await ctx.Request.ReadFormAsync();
                Account account = _store.Find(form["username"]);
                if (account != null && account.Activated && !string.IsNullOrEmpty(account.Password) && account.Password == form["password"])
                {
                    string hidden = string.Concat(new[] { ("state", state), ("username", account.Username), ("password", account.Password) }
                        .Select(f => "<input type=\"hidden\" name=\"" + f.Item1 + "\" value=\"" + WebUtility.HtmlEncode(f.Item2) + "\">"));
                    await Html(ctx, "<p>Signed in as " + WebUtility.HtmlEncode(account.Username) + ".</p><form id=\"back\" method=\"post\" action=\""
                        + WebUtility.HtmlEncode(redirect) + "\">" + hidden + "<button type=\"submit\">Continue</button></form>"
                        + "<script>document.getElementById('back').submit();</script>");
                    return;
                }
                error = "<p>Invalid user name or password.</p>";
            }
            await Html(ctx, "<h3>Sign in</h3>" + error + Form(ctx, "<p>User name <input name=\"username\"></p><p>Password <input name=\"password\" type=\"password\"></p>", "Sign in"));
        }

        /// <summary>Runs page for the account of the browser's session (the cookie autologon.aspx set, or sesID).</summary>
        private async Task AccountPage(HttpContext ctx, Func<HttpContext, Account, IFormCollection, string> page)
        {
            Session session = _store.GetSession(ctx.Request.Cookies["sesID"] ?? ctx.Request.Query["sesID"]);
            Account account = session == null || !session.Verified ? null : _store.Get(session.CustomerID);
            if (account == null)
            {
                await Html(ctx, "<p>Log on first.</p>", StatusCodes.Status401Unauthorized);
                return;
            }
            IFormCollection form = HttpMethods.IsPost(ctx.Request.Method) ? await ctx.Request.ReadFormAsync() : null;
            await Html(ctx, page(ctx, account, form));
        }

        private static string Money(double value)
        {
            return value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>The balance and a deposit form; a deposit answers unpaid and the balance stays.</summary>
        private string Deposit(HttpContext ctx, Account account, IFormCollection form)
        {
            string text = "<h3>Deposit</h3><p>Account " + WebUtility.HtmlEncode(account.Username) + ", balance " + Money(account.Cash) + "</p>";
            if (form != null)
            {
                return text + "<p>Payment of " + WebUtility.HtmlEncode(form["amount"]) + ": unpaid. Nothing was charged; the balance stays "
                    + Money(account.Cash) + ".</p>";
            }
            return text + Form(ctx, "<p>Amount <input name=\"amount\" value=\"10.00\"></p>", "Pay");
        }

        /// <summary>The account's plan and a subscribe form; a subscription answers unpaid and the plan stays.</summary>
        private string Subscribe(HttpContext ctx, Account account, IFormCollection form)
        {
            string text = "<h3>Subscribe</h3><p>Account " + WebUtility.HtmlEncode(account.Username) + " (" + WebUtility.HtmlEncode(account.UserType) + "), "
                + Store.SizeOf(_store.HomeOf(account)) + " of " + account.MaxSpace + " bytes used</p>";
            if (form != null)
            {
                return text + "<p>Subscription " + WebUtility.HtmlEncode(form["plan"]) + ": unpaid. Nothing was charged; the plan stays.</p>";
            }
            return text + Form(ctx, "<p>Plan <select name=\"plan\"><option>Monthly</option><option>Yearly</option></select></p>", "Subscribe");
        }

        /// <summary>Asks to confirm, then deletes the account: log-on with it is refused from then on.</summary>
        private string DeleteAccount(HttpContext ctx, Account account, IFormCollection form)
        {
            if (form != null && form["confirm"] == "yes")
            {
                _store.Remove(account);
                return "<p>The account " + WebUtility.HtmlEncode(account.Username) + " is deleted.</p>";
            }
            return "<h3>Delete account</h3><p>Delete the account " + WebUtility.HtmlEncode(account.Username) + " and all its files?</p>"
                + Form(ctx, "<input type=\"hidden\" name=\"confirm\" value=\"yes\">", "Delete my account");
        }

        /// <summary>The drop box of key: a form to upload files, which go into the drop box's folder.</summary>
        private async Task DropBoxUpload(HttpContext ctx)
        {
            string id = ctx.Request.Query["key"];
            DropBoxRecord box = _store.WithRecords(r => r.DropBoxes.FirstOrDefault(d => d.DropBoxID == id), false);
            Account owner = box == null ? null : _store.Get(box.CustomerID);
            string folder = owner == null ? null : _store.LocalPath(owner, box.Path);
            if (folder == null || !Directory.Exists(folder))
            {
                await Html(ctx, "<p>The drop box does not exist.</p>", StatusCodes.Status404NotFound);
                return;
            }
            string text = "<h3>Drop box " + WebUtility.HtmlEncode(Path.GetFileName(folder)) + " of " + WebUtility.HtmlEncode(owner.Username) + "</h3>";
            if (HttpMethods.IsPost(ctx.Request.Method) && ctx.Request.HasFormContentType)
            {
                foreach (IFormFile file in (await ctx.Request.ReadFormAsync()).Files)
                {
                    string name = Path.GetFileName(file.FileName);
                    if (!ValidName(name) || File.Exists(Path.Combine(folder, name)))
                    {
                        text += "<p>" + WebUtility.HtmlEncode(name) + " was not uploaded: the name is not valid or is taken.</p>";
                        continue;
                    }
                    using (FileStream fs = File.Create(Path.Combine(folder, name)))
                    {
                        await file.CopyToAsync(fs);
                    }
                    text += "<p>Uploaded " + WebUtility.HtmlEncode(name) + " (" + file.Length + " bytes).</p>";
                }
            }
            await Html(ctx, text + "<form method=\"post\" enctype=\"multipart/form-data\" action=\"" + WebUtility.HtmlEncode(ctx.Request.Path + ctx.Request.QueryString)
                + "\"><input type=\"file\" name=\"file\" multiple><button type=\"submit\">Upload</button></form>");
        }
    }
}
