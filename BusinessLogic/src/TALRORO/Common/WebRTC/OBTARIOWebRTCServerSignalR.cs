using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json.Linq;
using TALRORO.Common.Share;
using TALRORO.Common.Util;
using TALRORO.Common.WebRTC.SignalRConnHub;

namespace TALRORO.Common.WebRTC
{
    /// <summary>
    /// The client's connection to the signalling hub (SignalR, at the cloud host's /SignalRConnHub).
    /// It registers this device's IDs, checks the auth code and password of a viewer that asks to
    /// connect, relays offers, answers and candidates between the hub and the peer sessions, and
    /// asks the hub about other devices. Calls to the hub: Register, UpdateCameraStatus,
    /// GetCamStatus, GetServerViewID, CheckAuthCode, AuthCodeResult, CloseAuthCodeCheck,
    /// SendMessage, ReportRTCConnectionStatus. Calls from it: Registed, GotViewID, GotCamStatu,
    /// CheckAuthCodePassword, RemoteIDOnline, CloseAuthCodeCheck, ReceiveMessage, FailToSendMsg.
    /// </summary>
    public class OBTARIOWebRTCServerSignalR : WebRTCServerSignalR
    {
        public const string HubPath = "/SignalRConnHub";

        public event Action<CameraSource, string, string> OnCreateSession;
        public event Action<bool, string[]> Registed;
        public event Action<bool> RegisterCameraIDs;
        public event Action<string, string> GotViewID;
        public event Action<string, string> GotCamStatu;
        public event Action<string, string, CallResult> FailToSendMsg;
        public event Action<bool> UpdateSignalState;
        public event Action<string, string> OnReceiveMessage;
        public event Action<bool> Disconnected;
        public event Action<string, string, string, string, string, string> OnCheckAuthCodePassword;
        public event Action<string, string, CheckDeviceIDAction, string> GotRemoteIDOnline;
        public event Action<string, string> CloseAuthCodeCheck;

        private readonly string type;
        private readonly List<CameraSource> camList;
        private readonly HubConnection connection;
        // The passwords of the auth codes this client is checking, until the answer comes.
        private readonly Dictionary<string, string> pendingChecks = new Dictionary<string, string>();
        private bool disposed;

        public OBTARIOWebRTCServerSignalR(string type, string[] stunUri, List<CameraSource> camList, bool autoConnect, string userAgent)
        {
            this.type = type;
            this.camList = camList;
            connection = new HubConnectionBuilder()
                .WithUrl(WellaNoSystem.Instance.UrlBase + HubPath, options => options.Headers["User-Agent"] = userAgent ?? "")
                .WithAutomaticReconnect()
                .Build();

            connection.On<bool, string[]>("Registed", (ok, ids) =>
            {
                Registed?.Invoke(ok, ids);
                RegisterCameraIDs?.Invoke(ok);
            });
            connection.On<string, string>("GotViewID", (camID, viewID) => GotViewID?.Invoke(camID, viewID));
            connection.On<string, string>("GotCamStatu", (camID, status) => GotCamStatu?.Invoke(camID, status));
            connection.On<string, string, int>("FailToSendMsg", (fromID, toID, result) => FailToSendMsg?.Invoke(fromID, toID, (CallResult)result));
            connection.On<string, string, string, string, string, int>("CheckAuthCodePassword", CheckAuthCodePassword);
            connection.On<string, int, string>("RemoteIDOnline", RemoteIDOnline);
            connection.On<string, string>("CloseAuthCodeCheck", (camID, viewID) => CloseAuthCodeCheck?.Invoke(camID, viewID));
            connection.On<string, string, string>("ReceiveMessage", ReceiveMessage);
            connection.Reconnected += async _ =>
            {
                SetConnected(true);
                await Register();
            };
            connection.Reconnecting += _ =>
            {
                SetConnected(false);
                return Task.CompletedTask;
            };
            connection.Closed += _ =>
            {
                SetConnected(false);
                Disconnected?.Invoke(true);
                return Task.CompletedTask;
            };

            if (autoConnect)
            {
                Task.Run(Connect);
            }
        }

        private async Task Connect()
        {
            try
            {
                await connection.StartAsync();
                SetConnected(true);
                await Register();
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
                SetConnected(false);
                Disconnected?.Invoke(true);
            }
        }

        private void SetConnected(bool state)
        {
            isconnect = state;
            UpdateSignalState?.Invoke(state);
        }

        private Task Register()
        {
            return connection.InvokeAsync("Register", type, camList.Select(c => c.ID).Distinct().ToArray(), AppDataPath.Instance.Conf.DeviceName);
        }

        /// <summary>This device's own ID: the first device it registers.</summary>
        private string LocalID => camList.Count > 0 ? camList[0].ID : "";

        public void ReConnectConn()
        {
            if (connection.State == HubConnectionState.Disconnected && !disposed)
            {
                Task.Run(Connect);
            }
        }

        private void Send(string method, params object[] args)
        {
            if (connection.State != HubConnectionState.Connected)
            {
                LogUtil.LogInfo($"Signal not connected, {method} not sent");
                return;
            }
            connection.SendCoreAsync(method, args).ContinueWith(t => LogUtil.LogError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        public void UpdateCameraStatus(string cameraID, CameraStatus status)
        {
            Send("UpdateCameraStatus", cameraID, (int)status);
        }

        public void getCamStatus(string camID)
        {
            Send("GetCamStatus", camID);
        }

        public void GetServerViewID(string camID)
        {
            Send("GetServerViewID", camID);
        }

        public void reportRTCConnectionStatus(params object[] mParams)
        {
            Send("ReportRTCConnectionStatus", string.Join(",", mParams.Select(p => p?.ToString())));
        }

        /// <summary>Viewer side: asks the device with authCode whether password opens it.</summary>
        public void VerifyOBTARIOAuthCode(string authCode, string password, CheckDeviceIDAction checkDeviceIDAction)
        {
            lock (pendingChecks)
            {
                pendingChecks[authCode] = password;
            }
            Send("CheckAuthCode", authCode, password, (int)checkDeviceIDAction, LocalID, AppDataPath.Instance.Conf.DeviceName);
        }

        /// <summary>
        /// True when authCode is one of this client's devices and password is its current
        /// auth-code password (stored encrypted in the settings).
        /// </summary>
        public bool IsAuthCodePasswordValid(string authCode, string password)
        {
            if (!camList.Any(c => c.ID == authCode))
            {
                return false;
            }
            string current = AppDataPath.Instance.DecryptPassword(AppDataPath.Instance.Setting.AuthCodePassword);
            return !string.IsNullOrEmpty(current) && current == password;
        }

        /// <summary>
        /// Device side: a viewer asks for this device. A wrong code or password is refused at once;
        /// a right one is accepted and reported with a new session ID.
        /// </summary>
        private void CheckAuthCodePassword(string password, string viewID, string authCode, string viewerAuthCode, string viewerName, int action)
        {
            bool valid = IsAuthCodePasswordValid(authCode, password);
            LogUtil.LogInfo($"Auth code check from {viewID} for {authCode}: {(valid ? "accepted" : "refused")}");
            Send("AuthCodeResult", viewID, authCode, action, valid ? "success" : "password error");
            if (valid)
            {
                string session = Guid.NewGuid().ToString("N");
                JObject payload = new JObject { ["type"] = "checkAuthCode", ["action"] = action };
                OnCheckAuthCodePassword?.Invoke(payload.ToString(), viewID, authCode, viewerAuthCode, viewerName, session);
            }
        }

        private void RemoteIDOnline(string authCode, int action, string msg)
        {
            string password;
            lock (pendingChecks)
            {
                pendingChecks.Remove(authCode, out password);
            }
            GotRemoteIDOnline?.Invoke(authCode, password, (CheckDeviceIDAction)action, msg);
        }

        /// <summary>
        /// A "call" opens a session with one of this client's devices; other messages belong to
        /// the session of that viewer and device, or else to the UI.
        /// </summary>
        private void ReceiveMessage(string fromID, string toID, string payload)
        {
            try
            {
                JObject json = JObject.Parse(payload);
                if ((string)json["type"] == "call")
                {
                    CameraSource cam = camList.FirstOrDefault(c => c.ID == toID);
                    if (cam != null)
                    {
                        string session = (string)json["session"] ?? Guid.NewGuid().ToString("N");
                        lock (RemoteViewList)
                        {
                            RemoteViewList.Add(new RemoteView { sessionID = session, viewerID = fromID, cameraID = toID, startTime = DateTime.UtcNow });
                        }
                        OnCreateSession?.Invoke(cam, fromID, session);
                        return;
                    }
                }
                WebRtcSession target = UserList.Values.FirstOrDefault(s => s.remoteViewerID == fromID && s.srcCameraID == toID && !s.Cancel.IsCancellationRequested);
                if (target != null)
                {
                    target.OnSignalMessage(payload);
                    return;
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
            OnReceiveMessage?.Invoke(toID, payload);
        }

        /// <summary>From this device to a viewer.</summary>
        public void OnSendMessage(string msg, string cameraID, string viewID)
        {
            Send("SendMessage", cameraID, viewID, msg);
        }

        /// <summary>From this client, as viewer, to a device.</summary>
        public void OnSendMessageToCamera(string msg, string cameraID, string viewID)
        {
            Send("SendMessage", viewID, cameraID, msg);
        }

        /// <summary>Over the data channel of every open session with this token, or of all for "all".</summary>
        public void OnDataChannalMessage(string msg, string tokenID)
        {
            foreach (var session in UserList.Values)
            {
                if ((tokenID == "all" || session.TokenID == tokenID) && !session.Cancel.IsCancellationRequested && session.IsDataChannelOpen())
                {
                    session.DataChannelSendText(msg);
                }
            }
        }

        public override void Dispose()
        {
            disposed = true;
            connection.DisposeAsync().AsTask().ContinueWith(t => LogUtil.LogError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
