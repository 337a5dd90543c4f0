using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using CloudApi;
using Microsoft.AspNetCore.Builder;
using TALRORO.APILibrary.API;
using TALRORO.Common;
using TALRORO.WindowsPhoneDataEntities.MOD;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ApiLibrary.Tests
{
    /// <summary>The stand-in on a free port of 127.0.0.1, with an empty data folder; the library's host points at it.</summary>
    public sealed class CloudApiFixture : IDisposable
    {
        public WebApplication App { get; }
        public string Url { get; }
        public string DataRoot { get; }

        public CloudApiFixture()
        {
            DataRoot = Path.Combine(Path.GetTempPath(), "ApiLibraryTests-" + Guid.NewGuid().ToString("N"));
            App = CloudApiServer.Start("http://127.0.0.1:0", DataRoot, "alice:secret1", "tfa:secret2:2fa", "bob:secret3");
            Url = App.Urls.First();
        }

        /// <summary>Points the library at host (as the program's start does), with no session.</summary>
        public static void UseHost(string url)
        {
            WellaNoSystem.Instance.StartApp("", new Uri(url).Authority, "TEST_APP", "10", false, false);
            WellaNoSystem.Instance.Customer = null;
        }

        /// <summary>The log-on request of the drive client (GET apilogon.aspx); sets the session on success and returns the reply's status.</summary>
        public string Logon(string username, string password, string deviceID)
        {
            using HttpClient client = new HttpClient();
            string content = client.GetStringAsync($"{Url}/api/secure/apilogon.aspx?username={Uri.EscapeDataString(username)}&password={Uri.EscapeDataString(password)}&DeviceID={deviceID}").Result;
            string status = Regex.Match(content, ">\\s*RETURN_STATUS\\s*=\\s*(.*)<").Groups[1].Value;
            WellaNoSystem.Instance.SessionID = Regex.Match(content, ">\\s*RETURN_SESSIONID\\s*=\\s*(.*)<").Groups[1].Value;
            return status;
        }

        /// <summary>Sends the request and waits for its callback; null when none came.</summary>
        public static FuncResult<T> Call<T>(APIBase<T> api, int timeoutMs = 15000)
        {
            FuncResult<T> result = null;
            using ManualResetEvent done = new ManualResetEvent(false);
            api.ActionCallback = r =>
            {
                result = r;
                done.Set();
            };
            api.SendRequestToServer();
            done.WaitOne(timeoutMs);
            return result;
        }

        /// <summary>Starts a call that answers through a callback and waits for it; null when none came.</summary>
        public static FuncResult<T> Await<T>(Action<Action<FuncResult<T>>> start, int timeoutMs = 15000)
        {
            FuncResult<T> result = null;
            using ManualResetEvent done = new ManualResetEvent(false);
            start(r =>
            {
                result = r;
                done.Set();
            });
            done.WaitOne(timeoutMs);
            return result;
        }

        public void Dispose()
        {
            App.StopAsync().GetAwaiter().GetResult();
            try
            {
                Directory.Delete(DataRoot, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
