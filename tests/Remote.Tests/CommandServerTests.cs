using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BusinessLogic.Interaction.Server;
using BusinessLogic.WebRTC.Transfer.http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Remote.Tests
{
    /// <summary>The command server as the service and the transfer start it, reached over HTTP on 127.0.0.1.</summary>
    public class CommandServerTests : IDisposable
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly CommandServer _server = new CommandServer();

        public void Dispose()
        {
            _server.Stop();
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task<(HttpStatusCode, JObject)> Post(string command, string body)
        {
            HttpResponseMessage response = await Http.PostAsync($"http://127.0.0.1:{_server.Port}/{command}", new StringContent(body, Encoding.UTF8));
            return (response.StatusCode, JObject.Parse(await response.Content.ReadAsStringAsync()));
        }

        private void Start()
        {
            _server.SetPorts(FreePort(), FreePort());
            _ = _server.StartAsync(false);
        }

        [Fact]
        public async Task KnownCommandReachesItsHandler()
        {
            Start();
            (HttpStatusCode status, JObject reply) = await Post("CMD_EXT_NSHR", "");
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(0, (int)reply["Code"]);
        }

        [Fact]
        public async Task UnknownCommandGetsTheServersError()
        {
            Start();
            (HttpStatusCode status, JObject reply) = await Post("CMD_NO_SUCH", "data");
            Assert.Equal(HttpStatusCode.NotFound, status);
            Assert.Equal(-1, (int)reply["Code"]);
            Assert.Contains("CMD_NO_SUCH", (string)reply["Message"]);
        }

        [Fact]
        public async Task FailingHandlerIsAnsweredWithItsError()
        {
            Start();
            // CMD_KEY_SERE cannot read an input event from this body and throws.
            (HttpStatusCode status, JObject reply) = await Post("CMD_KEY_SERE", "not an event");
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Equal(-1, (int)reply["Code"]);
            Assert.False(string.IsNullOrEmpty((string)reply["Message"]));
        }

        [Fact]
        public async Task BusyPortMovesToTheBackupPortAndReportsIt()
        {
            TcpListener busy = new TcpListener(IPAddress.Loopback, 0);
            busy.Start();
            try
            {
                int busyPort = ((IPEndPoint)busy.LocalEndpoint).Port;
                int backupPort = FreePort();
                int reported = 0;
                _server.SetPorts(busyPort, backupPort);
                _server.OnRestartCompleted = port => reported = port;
                _ = _server.StartAsync(true);

                Assert.Equal(backupPort, _server.Port);
                Assert.Equal(backupPort, reported);
                (HttpStatusCode status, _) = await Post("CMD_EXT_NSHR", "");
                Assert.Equal(HttpStatusCode.OK, status);
            }
            finally
            {
                busy.Stop();
            }
        }

        [Fact]
        public async Task HttpGetPathStreamsTheRegisteredSourcesBlocks()
        {
            Start();
            int calls = 0;
            GET.NotifyGetBlock_eventHandlers["cam-2"] = (sender, e) => Task.FromResult(++calls <= 2 ? new byte[] { (byte)calls, 9 } : null);
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, $"http://127.0.0.1:{_server.Port}/http/GET");
                request.Headers.Add("Remote-CamID", "cam-2");
                request.Headers.Add("Get-Size", "1000000");
                HttpResponseMessage response = await Http.SendAsync(request);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal(new byte[] { 1, 9, 2, 9 }, await response.Content.ReadAsByteArrayAsync());
            }
            finally
            {
                GET.NotifyGetBlock_eventHandlers.Remove("cam-2");
            }
        }

        [Fact]
        public async Task HttpGetPathSendsAGetSizeSmallerThanOneBlock()
        {
            Start();
            int calls = 0;
            GET.NotifyGetBlock_eventHandlers["cam-3"] = (sender, e) => Task.FromResult(++calls <= 2 ? new byte[] { (byte)calls, 9 } : null);
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, $"http://127.0.0.1:{_server.Port}/http/GET");
                request.Headers.Add("Remote-CamID", "cam-3");
                request.Headers.Add("Get-Size", "4");
                HttpResponseMessage response = await Http.SendAsync(request);
                Assert.Equal(new byte[] { 1, 9, 2, 9 }, await response.Content.ReadAsByteArrayAsync());
            }
            finally
            {
                GET.NotifyGetBlock_eventHandlers.Remove("cam-3");
            }
        }

        [Fact]
        public async Task TransferServerHandsPostBodiesToTheRegisteredReceiver()
        {
            _server.SetUsePortForTrans();
            Start();
            byte[] received = null;
            POST.NewBinData_eventHandlers["cam-1"] = (sender, data) => received = data;
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, $"http://127.0.0.1:{_server.Port}/");
                request.Headers.Add("Remote-CamID", "cam-1");
                request.Content = new ByteArrayContent(new byte[] { 1, 2, 3 });
                HttpResponseMessage response = await Http.SendAsync(request);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal(new byte[] { 1, 2, 3 }, received);
            }
            finally
            {
                POST.NewBinData_eventHandlers.Remove("cam-1");
            }
        }
    }
}
