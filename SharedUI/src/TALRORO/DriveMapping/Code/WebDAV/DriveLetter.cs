/*
 * Finds free drive letters and talks to a local WebDAV proxy that serves mapped drives.
 * ProxyServer builds loopback addresses of the form 127.<WindowSSID>.<a>.<b> plus a port. It
 * locates the proxy as either the Windows service or a separate process behind IServiceInterface,
 * starts it when stopped, and sends it short HTTP-like text requests over raw TCP. Each request is
 * read back as a single status line or a Base64 body. The MappedTimes config counter is shared by
 * _securityCode and RegistryMappingToken, and it gives every new mapping its own address.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Principal;
using System.Diagnostics;
using System.Windows;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Net.Sockets;
using TALRORO.Common.Util;
using TALRORO.Common;
using System.Reflection;
using TALRORO.DriveMapping.ViewModel;
using TALRORO.Common.WebDAV;
using System.Net.NetworkInformation;
using WebDAVProxyCore;
using WebDAVProxyCore.Util;
using WebDAVProxyCore.Command.ClientCommandHelper;
using WebDAV.SQLiteClient;

namespace TALRORO.DriveMapping.Code.WebDAV
{
    /// <summary>
    /// Adds nothing to the base type. It is the element type of MappedDriveList and of the lists
    /// returned by XMLHelper.ReadXML.
    /// </summary>
    public class DirInfo : TALRORO.Common.WebDAV.DirInfo, System.ComponentModel.INotifyPropertyChanged
    {
    }

    class DriveLetter
    {

        /// <summary>
        /// Letters A to Z are tested in turn. A letter is free only if no existing drive name
        /// starts with it and no mapped drive in the view model uses it. The result is ordered Z
        /// first: with C and D present and Z mapped, it returns Y, X, ..., E, B, A.
        /// </summary>
        public static List<char> GetAvailableDriveLetter()
        {
            DriveInfo[] existDrives = DriveInfo.GetDrives();
            List<char> ret = new List<char>();
            int startLetter = 0x41;//A
            for (int i = startLetter; i <= (startLetter + 25); i++) //Z
            {
                char driveShort = (char)i;
                // The match is case-insensitive on the first character of the drive name, such as
                // "C:\".
                DriveInfo drive = existDrives.FirstOrDefault(drive => drive.Name.StartsWith(driveShort.ToString(), StringComparison.OrdinalIgnoreCase));
                if (drive == null)
                {
                    DirInfo dir1 = MainWindowViewModel.GetInstance.MappedDriveList.FirstOrDefault(drive => drive.driveLetter.StartsWith(driveShort.ToString(), StringComparison.OrdinalIgnoreCase));
                    if (dir1 != null)
                    {
                        continue;
                    }
                }
                if (drive == null)
                {
                    ret.Add(driveShort);
                }
            }
            return ret.OrderByDescending(va => va).ToList();
        }

    }



    public class ProxyServer
    {
        #region 第二阶段，方便切换

        /// <summary>
        /// The enum member name itself is sent as the verb of a handshake, so the wire carries
        /// "REGISTER" or "UNREGISTER".
        /// </summary>
        private enum Action
        {
            UNREGISTER = 0,
            REGISTER = 1
        };
        const string host = "127";
        /// <summary>
        /// Besides being the service port, this value is what GetService compares against to choose
        /// the Windows service over a separate process.
        /// </summary>
        public static int defaultPort = 40962;
        static int _port = defaultPort;
        /// <summary>
        /// In non-service mode, reading this can generate a port and write ServiceProxyPort to
        /// config. Otherwise it returns defaultPort. GetService picks the process or the Windows
        /// service by comparing this value with defaultPort; off Windows it is always the process.
        /// </summary>
        public static int port
        {
            get
            {
                bool ret = StringUtil.StrToBool(TALRORO.Common.Util.WebDAVConfigHelper.Singleleton.GetValue("ProxyRunningNonSvcModel"));
                if (ret)
                {
                    // In non-service mode, each read goes through GetCustomPortBySSID, which can
                    // write ServiceProxyPort to config the first time.
                    _port = GetCustomPortBySSID();
                }
                return _port;
            }
        }

        static Random random = new Random();

        /// <summary>
        /// A positive ServiceProxyPort in config is reused. Otherwise a port is generated and
        /// saved, so later reads return the same value.
        /// </summary>
        static public int GetCustomPortBySSID()
        {
            int port = 0;
            int port1 = StringUtil.StrToInt(TALRORO.Common.Util.WebDAVConfigHelper.Singleleton.GetValue("ServiceProxyPort"));
            if (port1 > 0)
            {
                port = port1;
            }
            else
            {
                port = GenerateCustomPortBySSID();
                TALRORO.Common.Util.WebDAVConfigHelper.Singleleton.SetValue("ServiceProxyPort", port.ToString());
            }
            return port;
        }

        static public int GenerateCustomPortBySSID()
        {
            string ssid = SSIDManager.WindowSSID;
            // For SSID "2" this gives 40962 + 1 + 2 = 40965.
            int port = defaultPort + 1 + StringUtil.StrToInt(ssid);
            return port;
        }

        /// <summary>
        /// The value comes from the MappedTimes counter and is kept in the range 1 to 508: 0
        /// becomes 1, and 509 or more wraps back to 1. It is read from config again on every
        /// access.
        /// </summary>
        static int _securityCode
        {
            get
            {
                int securityCodeInt = StringUtil.StrToInt(TALRORO.Common.Util.WebDAVConfigHelper.Singleleton.GetValue("MappedTimes"));
                if (securityCodeInt == 0)
                {
                    //first mapping
                    securityCodeInt = 1;
                }
                if (securityCodeInt >= 509)
                {
                    securityCodeInt = 1;
                }

                return securityCodeInt;
            }
        }
        public static string SecurityToken {
            get
            {
                return "SecurityToken_" +Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID.ToString();
            }
        }

        /// <summary>
        /// The hash, address, customer ID and url are joined into one "PASSTOKEN_..." string and
        /// sent to the proxy with the REGISTER verb. securityCode receives the counter value used
        /// here, so that GetLocalMappingURL can later rebuild the same address from it. Returns
        /// false if the proxy cannot be reached or does not reply "100".
        /// </summary>
        public static bool RegistryMappingToken(string url, ref string securityCode)
        {
            string hashString = GetAutoGenerateTokenFromHostInsteadOfOldToken(url);
            int mappedTimes = _securityCode;
            securityCode = mappedTimes.ToString();
            // Codes up to 254 map to "0.n", and higher ones to "(n-254).254". For example, 3 gives
            // "0.3" and 300 gives "46.254".
            string subID = _securityCode > 254 ? $"{_securityCode - 254}.254" : $"0.{_securityCode}";

            string securityStr = "PASSTOKEN_" + host + "." + APIUtil.WindowSSID + "." + subID + "_" + hashString + "_" + Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID.ToString() + "_" + url;

            if (CheckProxyService())
            {
                LogUtil.LogInfo("Proxy is running and begin to register.");
                if (CheckService(securityStr, Action.REGISTER))
                {
                    LogUtil.LogInfo("===> Register to proxy service success.");
                    // The counter advances only after a successful registration, so a failed
                    // attempt reuses the same address next time.
                    mappedTimes++;
                    WebDAVConfigHelper.Singleleton.SetValue("MappedTimes", mappedTimes.ToString());
                    return true;
                }
                else
                {
                    LogUtil.LogError("===> Register to proxy service failed.");
                    return false;
                }
            }
            else
            {
                LogUtil.LogError("Check Proxy is not running.");
                return false;
            }
        }

        public static bool ProxyServerAction(string action)
        {
            // Whatever the action text, the request is always sent with the UNREGISTER verb.
            string securityStr = "PASSTOKEN_" + action + "_" + Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID.ToString();
            if (CheckProxyService())
            {
                if (CheckService(securityStr, Action.UNREGISTER))
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Each wait is bounded at 10 seconds. True is returned once both waits have returned, and
        /// false only when no service or process is found.
        /// </summary>
        public static bool RestartService()
        {
            var ret = GetService();
            if (ret != null)
            {
                if (ret.Status == ServiceControllerStatus.Running)
                {
                    ret.Stop();
                    ret.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 10));
                }
                ret.Start();
                ret.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 10));
                return true;
            }
            return false;
        }
        /// <summary>
        /// A non-default port, or any platform other than Windows, gives the separate-process
        /// wrapper for that port. Otherwise the service named "WellaNoCloudDriveSvc" is looked up,
        /// and null is returned when it is not installed. Note that each read of port here re-reads
        /// config.
        /// </summary>
        static TALRORO.DriveMapping.Code.WebDAV.Service.IServiceInterface GetService()
        {

            LogUtil.LogInfo($"GetService(), port={port}, defaultPort={defaultPort}");

            TALRORO.DriveMapping.Code.WebDAV.Service.IServiceInterface instance;
            if (port != defaultPort || !OperatingSystem.IsWindows())
            {
                instance = WebDAV.Service.NonServiceProcess.GetInstance(port);
            }
            else
            {
                var ret = ServiceController.GetServices().Where(s => s.ServiceName == "WellaNoCloudDriveSvc").FirstOrDefault();
                var runningNonSvcModel = StringUtil.StrToBool(TALRORO.Common.Util.WebDAVConfigHelper.Singleleton.GetValue("ProxyRunningNonSvcModel"));
                if (ret == null)
                {
                    if (runningNonSvcModel)
                    {
                        instance = WebDAV.Service.NonServiceProcess.GetInstance(port);

                    }
                    LogUtil.LogInfo($"GetService(), WellaNoCloudDriveSvc is null. port={port}, defaultPort={defaultPort}");
                    return null;
                }
                instance = new WebDAV.Service.WindowsService(ret);
            }

            return instance;

        }
        /// <summary>
        /// Only the Stopped status triggers a start. Any other status, such as a pending start,
        /// counts as available.
        /// </summary>
        static bool CheckProxyService()
        {
            var ret = GetService();
            if (ret != null)
            {
                if (ret.Status == ServiceControllerStatus.Stopped)
                {
                    return StartProxyService();
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// On Windows major version 6 or higher, this runs CloudDrive.exe elevated through the
        /// "runas" verb and waits for it. A declined elevation prompt throws and returns false. A
        /// nonzero exit code only fails when the process is already elevated; otherwise true is
        /// still returned. Elsewhere CheckService starts the proxy.
        /// </summary>
        static bool StartProxyService(bool delayStart = false)
        {
            try
            {
                // The caller's stack is logged so that elevated start attempts can be traced back
                // to where they came from.
                var callStack = LogUtil.GetCallStack();
                LogUtil.LogInfo(callStack);

                if (OperatingSystem.IsWindows() && Environment.OSVersion.Version.Major >= 6)
                {
                    Process myProcess = new Process();
                    myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    myProcess.StartInfo.UseShellExecute = true;
                    // CloudDrive.exe is expected in the same folder as the executing assembly.
                    string fileName = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    myProcess.StartInfo.FileName = fileName + "\\CloudDrive.exe";
                    myProcess.StartInfo.Arguments = "/startDHQservice";
                    // With UseShellExecute on, the "runas" verb asks Windows for elevation before
                    // the process starts.
                    myProcess.StartInfo.Verb = "runas";


                    myProcess.Start();
                    myProcess.WaitForExit();
                    int ExitCode = myProcess.ExitCode;
                    if (ExitCode != 0 )
                    {
                        if (AdministratorCheck.IsAdministrator())
                        {
                            throw new Exception(ResManager.GetResString("MapDriveNativeNoTALROROService"));
                        }
                    }
                }
                else
                {
                    CheckService();
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Unlike StartProxyService, this path never shows an elevation prompt. It only works when
        /// the current process may start the service itself.
        /// </summary>
        public static bool StartProxyServiceSilent()
        {
            try
            {
                bool ret = CheckService();//will load proxy if needed
                return ret;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// A stopped service is started, and the wait for Running has no timeout. With delayStart,
        /// the delayed-autostart registry flag is written first. Any exception, or a missing
        /// service, gives false.
        /// </summary>
        public static bool CheckService(bool delayStart = false)
        {
            var ret = GetService();
            if (ret != null)
            {
                try
                {
                    if (ret.Status == ServiceControllerStatus.Stopped)
                    {
                        if (delayStart)
                        {
                            SetDelayStartForWellaNoSvc();
                        }
                        ret.Start();
                        ret.WaitForStatus(ServiceControllerStatus.Running);
                    }
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sets DelayedAutostart=1 under
        /// HKLM\System\CurrentControlSet\services\WellaNoCloudDriveSvc. CreateSubKey opens existing
        /// keys. Writing needs administrator rights, and failures are ignored.
        /// </summary>
        static void SetDelayStartForWellaNoSvc()
        {
            try
            {
                RegistryKey regLocalMachine = Registry.LocalMachine;
                RegistryKey key;
                key = regLocalMachine.OpenSubKey("System", true);
                key = key.CreateSubKey("CurrentControlSet");
                key = key.CreateSubKey("services");
                key = key.CreateSubKey("WellaNoCloudDriveSvc");
                key.SetValue("DelayedAutostart", 1, RegistryValueKind.DWord);
            }
            catch
            {
            }
        }
        /// <summary>
        /// The request is tried up to three times. First it is sent directly. If that fails and the
        /// proxy reports Running, it is sent again. Then the proxy is started and the request is
        /// sent a third time. Each send can wait up to 30 seconds for a reply. Any exception from
        /// starting counts as failure.
        /// </summary>
        static bool CheckService(string securityCode, Action action)
        {
            if (TrytoSendSecurityKey(securityCode, action, 30000))
            {
                return true;
            }
            else
            {
                var instance = GetService();
                if (instance != null)
                {
                    if (instance.Status == ServiceControllerStatus.Running)
                    {
                        if (TrytoSendSecurityKey(securityCode, action, 30000))
                        {
                            return true;
                        }
                    }
                    try
                    {
                        instance.Start();
                        instance.WaitForStatus(ServiceControllerStatus.Running);
                        if (TrytoSendSecurityKey(securityCode, action, 30000))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

            }
        }

        /// <summary>
        /// With inputHost set, the given host and _port are used exactly as passed. Without it, the
        /// fixed control address 127.&lt;WindowSSID&gt;.254.254 is built, and a zero _port becomes
        /// the current port value. Connect blocks, and a failure throws to the caller.
        /// </summary>
        static TcpClient getTcpClientToProxy(int _port = 0, string inputHost = "")
        {
            string theHost = "";
            TcpClient client = new TcpClient();
            if (!string.IsNullOrEmpty(inputHost))
            {
                theHost = inputHost;
            }
            else
            {
                // The fixed "254.254" part keeps control traffic apart from the per-mapping
                // addresses, which start at "0.1".
                string subID = $"254.254";
                theHost = host + "." + APIUtil.WindowSSID + "." + subID;
                if (_port == 0)
                {
                    _port = port;
                }
            }
            client.Connect(theHost, _port);
            return client;
        }

        /// <summary>
        /// Sends "&lt;ACTION&gt; /&lt;passCode&gt; HTTP/1.1" followed by an empty line, then reads
        /// one reply line. Only a reply of exactly "100" counts as success. For example,
        /// TryToSendMsgToProxy sends "UNREGISTER /CONNECTTEST HTTP/1.1". Exceptions give false.
        /// </summary>
        static bool TrytoSendSecurityKey(string passCode, Action action, int timeout = 30000)
        {
            string fromServerHead = "";
            // This placeholder client is replaced once the connection succeeds. If connecting
            // throws, it is still the object that finally closes.
            TcpClient client = new TcpClient();
            try
            {
                client = getTcpClientToProxy();

                string handshake = action.ToString() + " /" + passCode + " HTTP/1.1\r\n\r\n";
                byte[] sendData = System.Text.Encoding.UTF8.GetBytes(handshake);

                NetworkStream stream = client.GetStream();
                stream.Write(sendData, 0, sendData.Length);

                StreamReader reader = new StreamReader(stream);
                reader.BaseStream.ReadTimeout = timeout;
                fromServerHead = reader.ReadLine();
                stream.Close();
            }
            catch (Exception ex)
            {
                // Logging is skipped for socket read failures such as read timeouts, whose .NET
                // message begins with this text. All other errors are logged with the stack.
                if (ex.Message.IndexOf("Unable to read data from") < 0)
                {
                    LogUtil.LogError(ex.Message + "---" + ex.StackTrace + " -- " + LogUtil.GetCallStack());
                }
            }
            finally
            {
                if (client != null)
                {
                    client.Close();
                }
            }

            if (!string.IsNullOrEmpty(fromServerHead) && fromServerHead == "100")
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Sends a body-less WebDAV PROPFIND-style request with Depth 1 and mini-redirector
        /// headers. Only the status line is read, and success requires it to be exactly "HTTP/1.1
        /// 207 Multi-Status". The rest of the response is dropped when the connection closes.
        /// </summary>
        static bool TrytoSendSecurityPath(string action, string path, string host, int port, int timeout = 30000)
        {
            string fromServerHead = "";
            TcpClient client = new TcpClient();
            try
            {
                client = getTcpClientToProxy(port, host);

                string handshake = action + " " + path + " HTTP/1.1\r\n";
                handshake += $"Connection: Keep-Alive\r\n";
                handshake += $"User-Agent: Microsoft-WebDAV-MiniRedir/{Environment.OSVersion.Version.ToString()}\r\n";
                handshake += $"Depth: 1\r\n";
                handshake += $"translate: f\r\n";
                handshake += $"Content-Length: 0\r\n";
                handshake += $"Host: {host}:{port}\r\n\r\n";

                byte[] sendData = System.Text.Encoding.UTF8.GetBytes(handshake);

                NetworkStream stream = client.GetStream();
                stream.Write(sendData, 0, sendData.Length);

                StreamReader reader = new StreamReader(stream);
                reader.BaseStream.ReadTimeout = timeout;
                fromServerHead = reader.ReadLine();
                stream.Close();
            }
            catch (Exception ex)
            {
                if (ex.Message.IndexOf("Unable to read data from") < 0)
                {
                    LogUtil.LogError(ex.Message + "---" + ex.StackTrace + " -- " + LogUtil.GetCallStack());
                }
            }
            finally
            {
                if (client != null)
                {
                    client.Close();
                }
            }

            if (!string.IsNullOrEmpty(fromServerHead) && fromServerHead == "HTTP/1.1 207 Multi-Status")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends the request with a body, then reads header lines up to the first empty line,
        /// keeping any Content-Length value. It reads that many characters of body and decodes them
        /// with UnzipStringFromBase64. A missing Content-Length leaves the length at 0, so "" is
        /// returned. Errors, including a malformed length, are caught and also give "".
        /// </summary>
        static string TrytoSendSecurityWithBodyAndGetBody(string action, string path, string host, int port, string bodyContent, int timeout = 30000)
        {
            string ret = "";
            TcpClient client = new TcpClient();
            try
            {
                var begin = DateTime.Now;
                client = getTcpClientToProxy(port, host);

                string handshake = action + " " + path + " HTTP/1.1\r\n";
                handshake += $"Connection: Keep-Alive\r\n";
                handshake += $"User-Agent: Microsoft-WebDAV-MiniRedir/{Environment.OSVersion.Version.ToString()}\r\n";
                handshake += $"Depth: 1\r\n";
                handshake += $"translate: f\r\n";
                // The length is counted in UTF-8 bytes rather than characters, because the body is
                // encoded as UTF-8 below and may contain non-ASCII text.
                handshake += $"Content-Length: {System.Text.Encoding.UTF8.GetByteCount(bodyContent)}\r\n";
                handshake += $"Host: {host}:{port}\r\n\r\n";
                handshake += bodyContent;
                byte[] sendData = System.Text.Encoding.UTF8.GetBytes(handshake);

                NetworkStream stream = client.GetStream();
                stream.Write(sendData, 0, sendData.Length);
                var now = DateTime.Now;
                var span = now.Subtract(begin);
                LogUtil.LogInfo($"[ProxServer] - Send \"CLIENTSEARCH\" request; cost={span.TotalMilliseconds.ToString()}ms");


                StreamReader reader = new StreamReader(stream);
                reader.BaseStream.ReadTimeout = timeout;
                int contentLength = 0;
                string line;
                while ((line =reader.ReadLine())!=null)
                {
                    if (string.IsNullOrEmpty(line))
                    {
                        break;
                    }
                    if (line.StartsWith("Content-Length:",StringComparison.OrdinalIgnoreCase))
                    {
                        contentLength = int.Parse(line.Split(':')[1].Trim());
                    }
                }
                // The reply body is Base64 text, which is plain ASCII, so counting characters
                // against a byte length gives the same total.
                char[] buffer = new char[contentLength];
                int readTotal = 0;
                while (readTotal < contentLength)    // read contextLength-length data
                {
                    int readCount = reader.Read(buffer, readTotal, contentLength - readTotal);
                    if (readCount <= 0)
                    {
                        break;
                    }
                    readTotal += readCount;
                }
                string contentData = new string(buffer);

                if (!string.IsNullOrEmpty(contentData))
                {
                    ret = CompressionHelper.UnzipStringFromBase64(contentData);
                }

                stream.Close();
                now = DateTime.Now;
                span = now.Subtract(begin);
                LogUtil.LogInfo($"[ProxServer] - get head; cost={span.TotalMilliseconds.ToString()}ms");
            }
            catch (Exception ex)
            {
                if (ex.Message.IndexOf("Unable to read data from") < 0)
                {
                    LogUtil.LogError(ex.Message + "---" + ex.StackTrace + " -- " + LogUtil.GetCallStack());
                }
            }
            finally
            {
                if (client != null)
                {
                    client.Close();
                }
            }

            return ret;
        }
        static public string GetTokenFromHost(string url)
        {
            Uri uri = new Uri(url);
            string pathAndQuery = uri.PathAndQuery;
            if (pathAndQuery.StartsWith("/webdav"))
            {
                pathAndQuery = pathAndQuery.Substring(6);
            }
            string[] subStrings = uri.Host.Split('.');
            string token = subStrings[0];
            return token;
        }

        /// <summary>
        /// The token is "auto" plus the 8 characters of the MD5 hash string that start at index 16.
        /// The hash string must therefore be at least 24 characters long, and the same url always
        /// yields the same token.
        /// </summary>
        static public string GetAutoGenerateTokenFromHostInsteadOfOldToken(string url)
        {
            var md5 = StringUtil.GetMd5HashString(url);
            string token = "auto"+ md5.Substring(16, 8);
            return token;
        }

        public static string GetLocalMappingURL(string path, string securityCode)
        {
            if (path.StartsWith("/webdav"))
            {
                path = path.Substring("/webdav".Length);
            }
            int _securityCode = int.Parse(securityCode);
            string subID = _securityCode > 254 ? $"{_securityCode - 254}.254" : $"0.{_securityCode}";
            string myurl = "http://" + host + "." + APIUtil.WindowSSID + "." + subID + ":" + port + "/";
            if (!WebDAVConfigHelper.Singleleton.EnableNewCacheEngine)
            {
                if (path.StartsWith("/"))
                    path = path.Substring(1);
                myurl += path;
            }
            return myurl;
        }
        /// <summary>
        /// Uses the same address scheme as GetLocalMappingURL, but never appends a path.
        /// </summary>
        public static string GetProxyServerURL(string securityCode)
        {
            int _securityCode = int.Parse(securityCode);
            string subID = _securityCode > 254 ? $"{_securityCode - 254}.254" : $"0.{_securityCode}";
            string myurl = "http://" + host + "." + APIUtil.WindowSSID + "." + subID + ":" + port + "/";
            return myurl;
        }
        #endregion

        #region 提供给别的地方使用的，转接的接口

        /// <summary>
        /// First pings the proxy with CONNECTTEST, allowing 8 seconds. If that fails and the proxy
        /// reports Stopped, it is started and awaited. False comes only from a start that throws or
        /// leaves it Stopped. When no service or process is found, true is returned.
        /// </summary>
        public static bool CheckProxyServiceByOtherClass()
        {
            bool ret = TryToSendMsgToProxy();
            if (ret == true)
            {
                return true;
            }
            var instance = GetService();
            if (instance != null)
            {
                LogUtil.LogInfo($"CheckProxyServiceByOtherClass(), port={port}, defaultPort={defaultPort}, controller.Status ={instance.Status }");
                if (instance.Status == ServiceControllerStatus.Stopped)
                {
                    try
                    {
                        instance.Start();
                        instance.WaitForStatus(ServiceControllerStatus.Running);
                        if (instance.Status == ServiceControllerStatus.Stopped)
                        {
                            return false;
                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        LogUtil.LogError(ex.Message + " " + ex.StackTrace);
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// On Windows this can show an elevation prompt, and its result is discarded.
        /// </summary>
        public static void StartProxyServiceByOtherClass(bool delayStart = false)
        {
            StartProxyService(delayStart);
        }

        public static bool TryToSendMsgToProxy()
        {
            string handshake = "CONNECTTEST";
            return TrytoSendSecurityKey(handshake, Action.UNREGISTER, 8000);
        }
        /// <summary>
        /// The request goes out with the UNREGISTER verb, and success again means a "100" reply.
        /// </summary>
        public static bool TryToSendMsgToProxyDeleteSesID()
        {
            string action = "DELETESESSIONID";
            return TrytoSendSecurityKey(action, Action.UNREGISTER, 30000);
        }

        public static bool TryToSendMsgToProxyProfind(string path, string host, int port)
        {
            string action = "PROPFIND";
            return TrytoSendSecurityPath(action, path, host, port, 30000);
        }

        /// <summary>
        /// Off Windows no drive letter is mounted: a drive is there while the proxy serves its URL.
        /// </summary>
        public static bool TryToSendMsgToProxyProfind(TALRORO.Common.WebDAV.DirInfo drive)
        {
            // drive.driveURL must be an absolute URI, or the Uri constructor throws.
            Uri url = new Uri(drive.driveURL);
            return TryToSendMsgToProxyProfind(url.AbsolutePath, url.Host, url.Port);
        }
        public static string TryToSendMsgToProxyClientSearch(string path, string host, int port, string bodyContent)
        {
            string action = "CLIENTSEARCH";
            // The path is URL-encoded before it goes on the request line, because a raw space
            // would split that line.
            string encodingPath = Utility.EncodingURLPath(path);
            return TrytoSendSecurityWithBodyAndGetBody(action, encodingPath, host, port, bodyContent, 30000);
        }

        public static string ConvertExplorerPathToProxyPath(string path)
        {
            // The first two characters, the drive letter and colon, are dropped: "Z:\Docs\a.txt"
            // becomes "/Docs/a.txt". A path shorter than two characters throws.
            string proxyDirStr = path.Substring(2);
            proxyDirStr = proxyDirStr.Replace("\\", "/");

            return proxyDirStr;
        }
        //从本地的PATH，转换为目标路径
        public static string ConvertLocalPathToProxyPath(string path)
        {
            // The saved mapping whose drive letter matches the first character of path is found by
            // a case-insensitive comparison. Its cloudPath is then combined with the rest of the
            // local path. The result is null for an empty path, for no matching mapping, or when
            // an error is logged.
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    List<DirInfo> dirList = XMLHelper.ReadXML("");
                    string driveLetter = path.Substring(0, 1);
                    foreach (DirInfo dir in dirList)
                    {
                        if (string.Compare(dir.driveLetter, driveLetter, true) == 0)
                        {
                            string itemUrl = dir.cloudPath;
                            itemUrl = itemUrl.ConvertWellanoShareToRealSharePath();
                            itemUrl = itemUrl.Replace("/", "\\");
                            // Skips "X:\", the first three characters of the local path.
                            string remainItemUrl = path.Substring(3);
                            string url = itemUrl.ServerPathCombine(remainItemUrl);
                            url = url.ConvertWellanoShareToRealSharePath();
                            url = url.RemovePathBackslash();
                            return url;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message + "---" + ex.StackTrace + " -- " + LogUtil.GetCallStack());
            }
            return null;
        }
        public static Tuple<string, int> GetHostWithLocalPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return new Tuple<string, int>("", 0);
            }
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    List<DirInfo> dirList = XMLHelper.ReadXML("");
                    string driveLetter = path.Substring(0, 1);
                    foreach (DirInfo dir in dirList)
                    {
                        if (string.Compare(dir.driveLetter, driveLetter, true) == 0)
                        {
                            string driveURL = dir.driveURL;
                            string Prefix = "http://";
                            if (driveURL.StartsWith(Prefix))
                            {
                                driveURL = driveURL.Substring(Prefix.Length);
                            }
                            if (driveURL.EndsWith("/"))
                            {
                                driveURL = driveURL.Substring(0, driveURL.Length - 1);
                            }
                            var index = driveURL.IndexOf(":");
                            string proxyHost = driveURL.Substring(0, index);
                            // The URL carries the cloud path after the port unless the new cache engine is on.
                            string portString = driveURL.Substring(index + 1).Split('/')[0];
                            return new Tuple<string, int>(proxyHost, StringUtil.StrToInt(portString));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message + "---" + ex.StackTrace + " -- " + LogUtil.GetCallStack());
            }
            return new Tuple<string, int>("", 0);
        }


        /// <summary>
        /// Always connects to the control address on defaultPort, even when the proxy runs on a
        /// custom port. It sends "EXECUTE /&lt;methodName&gt;". A non-empty body is sent through
        /// EncryptCustomString with a Content-Length header. Without a body, one extra CRLF ends
        /// the request. The first reply line is returned, or "" on any error.
        /// </summary>
        public static string ExecRemoteMethod(string methodName, string body = "")
        {
            string fromServerHead = "";
            TcpClient client = null;
            try
            {
                LogUtil.LogInfo("Start executing on proxy, command="+ methodName);
                client = getTcpClientToProxy(defaultPort);

                string handshake = "EXECUTE /" + methodName + " HTTP/1.1\r\n";

                if (!string.IsNullOrEmpty(body))
                {
                    var newBody = StringUtil.EncryptCustomString(body);

                    handshake += "Content-Length:" + newBody.Length.ToString();
                    handshake += $"\r\n";
                    handshake += $"\r\n";
                    handshake += newBody;
                }
                else
                {
                    handshake += $"\r\n";
                }

                byte[] sendData = System.Text.Encoding.UTF8.GetBytes(handshake);

                NetworkStream stream = client.GetStream();
                stream.Write(sendData, 0, sendData.Length);
                stream.Flush();
                StreamReader reader = new StreamReader(stream);
                reader.BaseStream.ReadTimeout = 30000;
                fromServerHead = reader.ReadLine();
                // Closing the reader also closes the underlying network stream.
                reader.Close();
                LogUtil.LogInfo($"End executing on proxy, command={methodName}, result={fromServerHead}");
                return fromServerHead;
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex.Message + "---" + ex.StackTrace);
                if (client != null)
                {
                    // The client is set to null after closing here, so finally does not close it a
                    // second time.
                    client.Close();
                    client = null;
                }
                return "";
            }
            finally
            {
                if (client != null)
                {
                    client.Close();
                }
            }
        }
        #endregion
    }
}
