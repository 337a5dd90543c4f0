using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;
using TALRORO.Common.Util;

namespace TALRORO.DriveMapping.Code.WebDAV.Service
{
    /// <summary>
    /// The proxy run as an ordinary process listening on 127.&lt;SSID&gt;.254.254:port, used when
    /// it does not run as the Windows service (the ProxyRunningNonSvcModel setting, and off
    /// Windows). The setting ProxyProcessPath names the program to start; it gets the port as its
    /// argument, and a .dll is started through dotnet. The proxy counts as running while it
    /// accepts connections, so one started by other means is used as it is.
    /// </summary>
    public class NonServiceProcess : IServiceInterface
    {
        private static readonly Dictionary<int, NonServiceProcess> _instances = new Dictionary<int, NonServiceProcess>();
        private static readonly object _instancesLock = new object();

        private readonly int _port;
        private Process _process;

        private NonServiceProcess(int port)
        {
            _port = port;
        }

        public static NonServiceProcess GetInstance(int port)
        {
            lock (_instancesLock)
            {
                if (!_instances.TryGetValue(port, out NonServiceProcess instance))
                {
                    instance = new NonServiceProcess(port);
                    _instances[port] = instance;
                }
                return instance;
            }
        }

        private bool IsProcessAlive
        {
            get { return _process != null && !_process.HasExited; }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                if (IsListening())
                {
                    return ServiceControllerStatus.Running;
                }
                return IsProcessAlive ? ServiceControllerStatus.StartPending : ServiceControllerStatus.Stopped;
            }
        }

        public void Start()
        {
            if (IsProcessAlive || IsListening())
            {
                return;
            }
            string program = WebDAVConfigHelper.Singleleton.GetValue("ProxyProcessPath");
            if (string.IsNullOrEmpty(program))
            {
                throw new InvalidOperationException("ProxyProcessPath is not set.");
            }
            ProcessStartInfo psi;
            if (program.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
            {
                psi = new ProcessStartInfo("dotnet");
                psi.ArgumentList.Add(program);
            }
            else
            {
                psi = new ProcessStartInfo(program);
            }
            psi.ArgumentList.Add(_port.ToString());
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            LogUtil.LogInfo("Start proxy process: " + program + " " + _port);
            _process = Process.Start(psi);
        }

        /// <summary>
        /// Ends the proxy process this client started; one started by other means is left running.
        /// </summary>
        public void Stop()
        {
            if (IsProcessAlive)
            {
                _process.Kill(true);
                _process.WaitForExit(10000);
            }
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            WaitForStatus(desiredStatus, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Waits until Status is desiredStatus. Throws TimeoutException when timeout passes first,
        /// and InvalidOperationException when the process this client started ends while Running
        /// is awaited.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (Status != desiredStatus)
            {
                if (desiredStatus == ServiceControllerStatus.Running && _process != null && _process.HasExited)
                {
                    throw new InvalidOperationException("The proxy process exited with code " + _process.ExitCode + ".");
                }
                if (timeout != Timeout.InfiniteTimeSpan && watch.Elapsed >= timeout)
                {
                    throw new System.TimeoutException("The proxy did not reach " + desiredStatus + ".");
                }
                Thread.Sleep(250);
            }
        }

        private bool IsListening()
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    string host = "127." + APIUtil.WindowSSID + ".254.254";
                    return client.ConnectAsync(host, _port).Wait(1000) && client.Connected;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
