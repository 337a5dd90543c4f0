using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using DriveProxy;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code.WebDAV;

namespace CloudDrive.Tests
{
    /// <summary>
    /// The drive proxy stand-in for this test run, on a free port of 127.0.254.254 that the client's
    /// proxy settings point at (non-service mode with ServiceProxyPort, and the EXECUTE port).
    /// </summary>
    public static class DriveProxyStandIn
    {
        public static readonly int Port;
        private static DriveProxyServer _server;
        private static readonly object _locker = new object();

        static DriveProxyStandIn()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
        }

        /// <summary>The client's settings and drive records go to this run's own folders.</summary>
        [ModuleInitializer]
        internal static void UseTheRunsFolders()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TestApp.ConfigHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(TestApp.ConfigHome, "data"));
        }

        /// <summary>Points the client at the proxy's port; with start, the proxy also runs there.</summary>
        public static void Use(bool start)
        {
            lock (_locker)
            {
                WebDAVConfigHelper.Singleleton.SetValue("ProxyRunningNonSvcModel", "true");
                WebDAVConfigHelper.Singleleton.SetValue("ServiceProxyPort", Port.ToString());
                ProxyServer.defaultPort = Port;
                if (start && _server == null)
                {
                    _server = new DriveProxyServer(Port, "0", null, Path.Combine(TestApp.ConfigHome, "proxy.json"));
                    _server.Start();
                }
            }
        }
    }
}
