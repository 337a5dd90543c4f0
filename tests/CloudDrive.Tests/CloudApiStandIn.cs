using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using CloudApi;
using Microsoft.AspNetCore.Builder;

namespace CloudDrive.Tests
{
    /// <summary>
    /// The cloud API stand-in for this test run, on a free port of 127.0.0.1. The client's API host
    /// setting points at it before any test touches the client.
    /// </summary>
    public static class CloudApiStandIn
    {
        public static readonly string Url;
        private static WebApplication _server;
        private static readonly object _locker = new object();

        static CloudApiStandIn()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;
            Environment.SetEnvironmentVariable("CLOUDDRIVE_API_URL", Url);
        }

        [ModuleInitializer]
        internal static void PointTheClientAtIt()
        {
            _ = Url;
        }

        /// <summary>Starts the server once, with the accounts demo:demo123 and tfa:tfa123 (device check).</summary>
        public static void Start()
        {
            lock (_locker)
            {
                _server ??= CloudApiServer.Start(Url, Path.Combine(Path.GetTempPath(), "clouddrive-tests-api-" + Guid.NewGuid().ToString("N")), "demo:demo123", "tfa:tfa123:2fa");
            }
        }
    }
}
