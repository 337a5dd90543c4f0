using System;
using Avalonia.Controls;
using Avalonia.Threading;
using BusinessLogic.WebRTC;
using Newtonsoft.Json.Linq;
using SharedUI;
using SharedUI.Group;
using SharedUI.Resource;
using SharedUI.Viewer;
using TALRORO.Common.WebRTC.SignalRConnHub;

namespace OBTARIO.SharedUI.MainUI
{
    /// <summary>
    /// The main window's remote sessions: as viewer it checks a device's ID and password (the
    /// connect box, the history, the devices page) and opens a viewer on success; as device it
    /// opens a permission window for each viewer it accepted.
    /// </summary>
    public partial class MainWindow
    {
        private ManageDevices _manageDevices;

        partial void OpenManageDevices()
        {
            if (_manageDevices != null)
            {
                _manageDevices.Activate();
                return;
            }
            _manageDevices = new ManageDevices(App.AuthCode?.Replace(" ", string.Empty));
            _manageDevices.ConnectSent += ConnectRemote;
            _manageDevices.Closed += (s, e) => _manageDevices = null;
            _manageDevices.Show();
        }

        /// <summary>Called once the model exists (StartWebRTC).</summary>
        partial void ConnectSessions()
        {
            controlRemoteDeviceConnect.Connect = ConnectRemote;
            controlHistoryList.Connect = ConnectRemote;
            App.webRTCModel.IsRemoteIDOnline += (authCode, password, action, msg) => Dispatcher.UIThread.Post(() => RemoteIDChecked(authCode, password, action, msg));
            // A status check of the viewer's history is answered too; only a connect opens a session.
            App.webRTCModel.CheckCodePassword += (payload, viewID, cameraID, remoteAuthCode, remoteName, session) =>
            {
                if ((int?)JObject.Parse(payload)["action"] == (int)CheckDeviceIDAction.Connect)
                    Dispatcher.UIThread.Post(() => OpenSessionPermission(viewID, cameraID, remoteName, session));
            };
        }

        /// <summary>An open viewer of the device comes forward; else the device is asked.</summary>
        private void ConnectRemote(string remoteID, string password)
        {
            remoteID = remoteID.Replace(" ", string.Empty);
            if (RDPViewerObjectList.Instance.TryGet(remoteID, out object viewer))
            {
                ((Window)viewer).Activate();
                return;
            }
            App.webRTCModel?.CheckAuthCode(remoteID, password, CheckDeviceIDAction.Connect);
        }

        /// <summary>The device's answer: "success", or why it refused ("password error", "offline").</summary>
        private void RemoteIDChecked(string authCode, string password, CheckDeviceIDAction action, string msg)
        {
            bool online = msg == "success";
            if (action == CheckDeviceIDAction.HistoryList)
            {
                controlHistoryList.UpdateListStatus(authCode, online ? AppResource.Online : AppResource.Offline);
                return;
            }
            if (!online)
            {
                new MessageBox(msg, MessageBoxButtonType.enum_OK) { WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog(this);
                return;
            }
            RDPViewer rdpViewer = new RDPViewer(authCode, password, App.AuthCode.Replace(" ", string.Empty));
            if (!RDPViewerObjectList.Instance.Add(authCode, rdpViewer))
                return;
            rdpViewer.OnRemoteConnected = name => Dispatcher.UIThread.Post(() => controlHistoryList.UpdateHistoryList(name, authCode, password));
            // This side's clipboard goes to the device while the viewer is open.
            App.webRTCModel.PushClipboardToControlled += rdpViewer.OnPushedCipboard;
            rdpViewer.Closed += (s, e) => App.webRTCModel.PushClipboardToControlled -= rdpViewer.OnPushedCipboard;
            rdpViewer.Show();
        }

        /// <summary>A viewer this device accepted: its permission window, where the shared source is chosen.</summary>
        private void OpenSessionPermission(string viewID, string cameraID, string remoteName, string session)
        {
            Token token = new Token { TokenID = session, RemotePcName = string.IsNullOrEmpty(remoteName) ? viewID : remoteName };
            TokenManager.Instance.AddToken(token);
            // Each session's window sits in the bottom-right corner, above the ones already open.
            SessionPermissionWindowProperties properties = new SessionPermissionWindowProperties { RemoteName = token.RemotePcName, YIndex = PermissionWindowsHelper.Instance.Count() };
            properties.LayoutAction = (tokenID, type, w, add) => ((SessionPermissionWindow)w).AutoLayout(properties.space * properties.YIndex);
            SessionPermissionWindow window = new SessionPermissionWindow(token, new Permission(), properties);
            window.ChangeVideoSource = (tokenID, hwnd, type, name, permission) =>
            {
                App.webRTCModel.ChangeScreenOption(hwnd, (int)type);
                App.webRTCModel.ChangeVideoSource(hwnd, tokenID, (int)type);
            };
            window.UpdatePermission = App.webRTCModel.UpdatePermission;
            window.OnClose = tokenID =>
            {
                // A session that never got its data channel is kept under viewer and device, not a token.
                App.webRTCModel.RemoveWebRTCSession(tokenID, cameraID, viewID, true, false);
                App.webRTCModel.RemoveWebRTCSession("", cameraID, viewID, true, false);
                TokenManager.Instance.RemoveToken(tokenID);
                window.CloseWindow(false);
            };
            // The viewer ended the session (its close message or a dropped data channel).
            Action<string, bool, bool> onRemove = (tokenID, byUser, byRemote) =>
            {
                if (tokenID == session && byRemote)
                    Dispatcher.UIThread.Post(() => { TokenManager.Instance.RemoveToken(tokenID); window.CloseWindow(true); });
            };
            App.webRTCModel.OnRemoveWebRTCSession += onRemove;
            window.Closed += (s, e) => App.webRTCModel.OnRemoveWebRTCSession -= onRemove;
            window.Show();
        }
    }
}
