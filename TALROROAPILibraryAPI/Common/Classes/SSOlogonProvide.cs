using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using TALRORO.Common.Util;

namespace TALRORO.Common.Classes
{
    /// <summary>
    /// Log-on through another account (Apple, Google) in the browser. AnotherAuthorization opens
    /// authorizationEndpoint with redirect_uri (a listener on 127.0.0.1 and a free port) and state;
    /// the sign-in page sends the browser back there with username and password (query or form),
    /// and GetPassword gets them. The answer is awaited for 5 minutes. The sign-in service is the
    /// cloud server's; the browser is the system's (off Windows and macOS xdg-open; if none starts,
    /// the address is logged for the user to open).
    /// </summary>
    public class SSOlogonProvide
    {
        private static readonly TimeSpan WaitTime = TimeSpan.FromMinutes(5);

        /// <summary>The sign-in page of the cloud server.</summary>
        public string authorizationEndpoint { get; set; }

        /// <summary>Called with the user name and password the sign-in page answered with, on a worker thread.</summary>
        public Action<string, string> GetPassword { get; set; }

        /// <summary>Starts the sign-in and returns at once; appName is named on the page the browser is left with.</summary>
        public void AnotherAuthorization(string appName)
        {
            HttpListener listener;
            string redirectUri;
            try
            {
                redirectUri = "http://127.0.0.1:" + GetFreePort() + "/";
                listener = new HttpListener();
                listener.Prefixes.Add(redirectUri);
                listener.Start();
            }
            catch (Exception ex)
            {
                LogUtil.LogError("SSO log-on, no local listener: " + ex.Message);
                return;
            }

            string state = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            string url = authorizationEndpoint + (authorizationEndpoint.Contains("?") ? "&" : "?")
                + "redirect_uri=" + Uri.EscapeDataString(redirectUri) + "&state=" + state;
            OpenBrowser(url);
            Task.Run(() => WaitForAnswerAsync(listener, state, appName));
        }

        private async Task WaitForAnswerAsync(HttpListener listener, string state, string appName)
        {
            var timeout = Task.Delay(WaitTime);
            try
            {
                while (true)
                {
                    Task<HttpListenerContext> next = listener.GetContextAsync();
                    if (await Task.WhenAny(next, timeout) == timeout)
                    {
                        LogUtil.LogInfo("SSO log-on: no answer within " + WaitTime.TotalMinutes + " minutes.");
                        return;
                    }
                    HttpListenerContext context = await next;
                    NameValueCollection values = ReadValues(context.Request);
                    string username = values["username"];
                    string password = values["password"];
                    if (values["state"] != state || string.IsNullOrEmpty(username))
                    {
                        Reply(context.Response, 404, "Not found.");
                        continue;
                    }
                    Reply(context.Response, 200, "You are signed in. You can close this page and return to " + WebUtility.HtmlEncode(appName) + ".");
                    LogUtil.LogInfo("SSO log-on answered for " + username);
                    GetPassword?.Invoke(username, password ?? string.Empty);
                    return;
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError("SSO log-on: " + ex.Message);
            }
            finally
            {
                listener.Close();
            }
        }

        private static NameValueCollection ReadValues(HttpListenerRequest request)
        {
            NameValueCollection values = HttpUtility.ParseQueryString(request.Url?.Query ?? string.Empty);
            if (request.HasEntityBody && (request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                {
                    values.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                }
            }
            return values;
        }

        private static void Reply(HttpListenerResponse response, int status, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes("<html><body><p>" + text + "</p></body></html>");
            response.StatusCode = status;
            response.ContentType = "text/html; charset=utf-8";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private static int GetFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Shows url in the system's browser; logs it when no browser can be started.</summary>
        private static void OpenBrowser(string url)
        {
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
                else
                {
                    Process.Start(new ProcessStartInfo(OperatingSystem.IsMacOS() ? "open" : "xdg-open", url) { UseShellExecute = false });
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogInfo("SSO log-on: no browser (" + ex.Message + "); open " + url);
            }
        }
    }
}
