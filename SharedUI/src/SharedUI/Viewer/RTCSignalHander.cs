using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Encodings.Web;
using Avalonia.Controls;
using Avalonia.Threading;
using BusinessLogic.WebRTC.Transfer;
using BusinessLogic.WebRTC.Transfer.data;
using BusinessLogic.WebRTC.Transfer.filefolder;
using CommonRemoteControl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharedUI.ViewModel;
using TALRORO.Common.Util;
using TALRORO.Common.WebRTC;

namespace BusinessLogic.WebRTC.webrtc
{
    /// <summary>
    /// The viewer's link between its page (Viewer/Html/index.html in a WebView), the signalling
    /// connection of the model and the file transfer. The page posts {MsgType, MSG}: "1" a
    /// signalling message for the device, "2" a text message from the session's data channel, "3"
    /// open the file browser, "4" a text for the device over the data channel (keyboard and mouse
    /// input); the others (31-40) go to the viewer window. Messages of the device
    /// for this viewer go to the page's onSignalMessage and to the viewer's conductor (receiver),
    /// which carries the data channel and shows the device's frames on the page.
    /// </summary>
    public class RTCSignalHander : IDisposable
    {
        public event Action<bool, string> BrowseFileLoad;
        public event Action<string, bool, string> NotifyBrowseFile;
        public event Action<DirectoryItem> GotFilesListBack { add => transferControl.GotFilesListBack += value; remove => transferControl.GotFilesListBack -= value; }
        public event Action<bool> ShowFechingProgress { add => transferControl.ShowFechingProgress += value; remove => transferControl.ShowFechingProgress -= value; }
        public event Action<TransModuleState> ModuleStateChanged { add => transferControl.ModuleStateChanged += value; remove => transferControl.ModuleStateChanged -= value; }
        public event Action<TransAction, DirectoryItem, List<string>, string, bool, string> GotFileCMDResult { add => transferControl.GotFileCMDResult += value; remove => transferControl.GotFileCMDResult -= value; }
        public event Action<TransferTask> TransferTaskFinishRefresh { add => transferControl.TransferTaskFinishRefresh += value; remove => transferControl.TransferTaskFinishRefresh -= value; }

        public TransferControl transferControl;
        public bool isdisposing;

        private readonly WebRTCModel model;
        private readonly string authcodeID, localauthcodeID;
        private readonly NativeWebView webView;
        private readonly Action<string, string> msgBack;
        private readonly WebRTCReceiver receiver;

        public RTCSignalHander(WebRTCModel model, string authcodeID, string localauthcodeID, string authcodePwd, NativeWebView webView, Action<string, string> msgBack)
        {
            this.model = model;
            this.authcodeID = authcodeID;
            this.localauthcodeID = localauthcodeID;
            this.webView = webView;
            this.msgBack = msgBack;
            receiver = new WebRTCReceiver(authcodeID, localauthcodeID);
            receiver.SendMessage = (msg, camID, viewID) => model.SendMessageToCamera(msg, camID, viewID);
            receiver.OnFrame = bmp => Dispatcher.UIThread.Post(() => ExecuteJavaScript(webView, $"showFrame('{Convert.ToBase64String(bmp)}')"));
            transferControl = new TransferControl(localauthcodeID, authcodeID, PointBelongType.VIEWER,
                text => receiver.DataChannelSendText(text), data => receiver.DataChannelSendData(data));
            receiver.OnChannelText = text => transferControl.MsgArrived(text);
            receiver.OnChannelData = data => transferControl.DataArrived(data);
            // The device closed the session: the page's closed-session notice, and its exit dialog.
            receiver.OnChannelChanged = open => { if (!open && !isdisposing) Dispatcher.UIThread.Post(() => ExecuteJavaScript(webView, "onSignalMessage('{\"type\":\"close\"}'); showExitDialog()")); };
            model.OnReceiveMessage += OnDeviceMessage;
            webView.WebMessageReceived += (s, e) => ProcessWebMessage(e.Body);

            string page = Path.Combine(FileSystemUtil.GetAppInstallationPath(), "Viewer", "Html", "index.html");
            UriBuilder uri = new UriBuilder(new Uri(page));
            uri.Query = "remoteID=" + Uri.EscapeDataString(authcodeID ?? "") + "&localID=" + Uri.EscapeDataString(localauthcodeID ?? "")
                + "&pwd=" + Uri.EscapeDataString(authcodePwd ?? "");
            webView.Navigate(uri.Uri);
        }

        private void OnDeviceMessage(string dstID, string payload)
        {
            if (dstID != localauthcodeID || isdisposing)
                return;
            Dispatcher.UIThread.Post(() => ExecuteJavaScript(webView, $"onSignalMessage('{JavaScriptEncoder.Default.Encode(payload)}')"));
            receiver.OnSignalMessage(payload);
        }

        private void ProcessWebMessage(string message)
        {
            try
            {
                RTCMSG rtcMSG = JsonConvert.DeserializeObject<RTCMSG>(message);
                if (rtcMSG?.MsgType == null)
                    return;
                switch (rtcMSG.MsgType)
                {
                    case "1":
                        model.SendMessageToCamera(rtcMSG.MSG, authcodeID, localauthcodeID);
                        break;
                    case "2":
                        transferControl.MsgArrived(rtcMSG.MSG);
                        break;
                    case "3":
                        BrowseFileLoad?.Invoke(true, null);
                        break;
                    case "4":
                        receiver.DataChannelSendText(rtcMSG.MSG);
                        break;
                    default:
                        msgBack?.Invoke(rtcMSG.MsgType, rtcMSG.MSG);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError("RTCSignalHander page message error = " + ex.Message);
            }
        }

        /// <summary>Clipboard text (encoded) for the device over the session's data channel.</summary>
        public void sendMessageByChannel(string text)
        {
            receiver.DataChannelSendText(new JObject { ["type"] = "clipboard", ["content"] = text }.ToString(Formatting.None));
        }

        public void ExecuteJavaScript(NativeWebView platformWebView, string script)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                PlatformCalls.ExecuteJavaScript(platformWebView, script);
            else
                platformWebView.InvokeScript(script);
        }

        public void Dispose()
        {
            isdisposing = true;
            model.OnReceiveMessage -= OnDeviceMessage;
            receiver.Cancel.Cancel();
            transferControl.Dispose();
        }
    }
}
