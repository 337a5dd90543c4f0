using BusinessLogic.WebRTC.Clipboard;
using BusinessLogic.WebRTC.Transfer;
using BusinessLogic.WebRTC.Transfer.data;
using NativeRTCBridge;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlatformAbstraction;
using TALRORO.Common.Share;
using TALRORO.Common.Util;

namespace TALRORO.Common.WebRTC
{
    /// <summary>
    /// The shared device's side of a session: it offers the screen or window it shares and a data
    /// channel, and applies what the viewer sends over the channel (keyboard and mouse input,
    /// clipboard text, source changes, voice-call requests, close) as far as Ability allows.
    /// File transfer messages and blocks go to the session's TransferControl.
    /// </summary>
    public class WebRTCSender : OBTARIOWebRTCSession
    {
        private const int CaptureFps = 25;
        private readonly string localDeviceID;
        private TransferControl transferControl;
        private int shareIndex, shareType;

        public WebRTCSender(string remoteID, string session, string localDeviceID)
        {
            remoteViewerID = remoteID;
            SessionID = session;
            this.localDeviceID = localDeviceID;
        }

        public override void CreateSession(string remoteID, WebRTCServerSignalR.CameraSource cam, bool isViewer, int width, int height, int shareIndex, int shareType)
        {
            srcCameraID = cam.ID;
            (this.shareIndex, this.shareType) = (shareIndex, shareType);
            remoteViewerID = remoteID;
            CheckUserList?.Invoke(srcCameraID, remoteViewerID, this);

            conductor = new ManagedConductor(shareIndex, shareType, CaptureFps, AppDataPath.Instance.Setting.MicIndex);
            // The conductor raises its events without null checks, so each one has a handler.
            conductor.OnSuccessOffer += sdp => Signal(new JObject { ["type"] = "offer", ["sdp"] = sdp });
            conductor.OnSuccessAnswer += sdp => Signal(new JObject { ["type"] = "answer", ["sdp"] = sdp });
            conductor.OnIceCandidate += (mid, index, sdp) => Signal(new JObject { ["type"] = "candidate", ["sdpMid"] = mid, ["sdpMLineIndex"] = index, ["candidate"] = sdp });
            conductor.OnFailure += error => LogUtil.LogError($"Session {SessionID}: {error}");
            conductor.OnConnectionChanged += ConnectionChanged;
            conductor.OnDataMessage += HandleDataMessage;
            conductor.OnDataBinaryMessage += data => transferControl?.DataArrived(data);
            conductor.OnVideoSrcChanged += (oldStatus, newStatus, srcType, srcIndex) => { LogUtil.LogInfo($"Session {SessionID}: source {srcType}/{srcIndex} {oldStatus}->{newStatus}"); if (newStatus == 1) (this.shareIndex, this.shareType) = (srcIndex, srcType); };

            Cancel.Token.Register(() =>
            {
                isConnected = false;
                transferControl?.Dispose();
                conductor.Stop();
            });

            conductor.SetVideoCapturer(width, height, CaptureFps, false);
            conductor.InitializePeerConnection();
            conductor.CreateDataChannel("data");
            conductor.CreateOffer();
        }

        private void Signal(JObject message)
        {
            SendMessage?.Invoke(message.ToString(Formatting.None), srcCameraID, remoteViewerID);
        }

        public override void OnSignalMessage(string payload)
        {
            JObject json = JObject.Parse(payload);
            switch ((string)json["type"])
            {
                case "answer":
                    conductor.OnOfferReply("answer", (string)json["sdp"]);
                    break;
                case "candidate":
                    conductor.AddIceCandidate((string)json["sdpMid"], (int?)json["sdpMLineIndex"] ?? 0, (string)json["candidate"]);
                    break;
                default:
                    LogUtil.LogInfo($"Session {SessionID}: signal {(string)json["type"]} ignored");
                    break;
            }
        }

        /// <summary>Type 1 is the data channel: 1 open, 0 closed.</summary>
        private void ConnectionChanged(int type, int value)
        {
            if (type != 1)
            {
                return;
            }
            if (value == 1 && !isConnected)
            {
                isConnected = true;
                TokenID ??= Guid.NewGuid().ToString("N");
                UpdateUserList?.Invoke(TokenID, this);
                transferControl ??= new TransferControl(localDeviceID, remoteViewerID, PointBelongType.CONTROLED, DataChannelSendText, conductor.DataChannelSendData, conductor.BufferedAmount);
                DataChannelSendText(JsonConvert.SerializeObject(new JObject { ["type"] = "token", ["tokenID"] = TokenID, ["deviceID"] = localDeviceID }));
                Connected?.Invoke(TokenID, true, srcCameraID, remoteViewerID);
            }
            else if (value == 0 && isConnected && !Cancel.IsCancellationRequested)
            {
                isConnected = false;
                RemoveWebRTCSession?.Invoke(TokenID, srcCameraID, remoteViewerID, false, true);
            }
        }

        private void HandleDataMessage(string msg)
        {
            try
            {
                JObject json = JObject.Parse(msg);
                switch ((string)json["type"])
                {
                    case "input":
                        if (!Ability.KBMouse)
                        {
                            LogUtil.LogInfo($"Session {SessionID}: input refused, keyboard and mouse not allowed");
                            return;
                        }
                        // The input lands on the source this session shares unless the event names one.
                        EventData input = json["event"].ToObject<EventData>();
                        (input.SourceIndex, input.SourceType) = (input.SourceIndex ?? shareIndex.ToString(), input.SourceType ?? shareType.ToString());
                        SimulateInput(input);
                        break;
                    case "clipboard":
                        string text = StringUtil.DecodeMessage((string)json["content"]);
                        // Queued first, so the clipboard change it causes is not sent back.
                        CBHiddenWindow.AddDataToQueue(CBHiddenWindow.viewerSideQueue, text);
                        TextCopy.ClipboardService.SetText(text);
                        break;
                    case "changeSource":
                        if (!Ability.SrcCapture)
                        {
                            LogUtil.LogInfo($"Session {SessionID}: source change refused");
                            return;
                        }
                        ChangeVideoSource((int)json["index"], (int)json["srcType"]);
                        break;
                    case "mediaCall2":
                        HandleMediaCall(json);
                        break;
                    case "Trans":
                        transferControl?.MsgArrived(msg);
                        break;
                    case "close":
                        RemoveWebRTCSession?.Invoke(TokenID, srcCameraID, remoteViewerID, false, true);
                        break;
                    default:
                        LogUtil.LogInfo($"Session {SessionID}: message {(string)json["type"]} ignored");
                        break;
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }

        /// <summary>Code -1 asks for a voice call (only with the microphone allowed), -2 ends it.</summary>
        private void HandleMediaCall(JObject json)
        {
            string code = (string)json["code"];
            if (code == "-1")
            {
                if (!Ability.Microphone)
                {
                    DataChannelSendText(JsonConvert.SerializeObject(new JObject { ["type"] = "mediaCall2", ["subType"] = json["subType"], ["code"] = "-3", ["des"] = "microphone not allowed" }));
                    return;
                }
                HandleMediaRequest?.Invoke("mediaCall2", (string)json["subType"], TokenID, (string)json["des"], srcCameraID, remoteViewerID);
            }
            else if (code == "-2")
            {
                isCalling = false;
                ChangeCallStatus?.Invoke(false, TokenID, code);
            }
        }

        private static void SimulateInput(EventData e)
        {
            KeyMouseSimulator simulator = PlatformManager.GetKeyMouseSimulator();
            switch (e.EventType)
            {
                case "keydown": simulator.SimulateKeyDown(e); break;
                case "keyup": simulator.SimulateKeyUp(e); break;
                case "mousemove": simulator.MoveMouse(e); break;
                case "click": simulator.SimulateClick(e); break;
                case "wheel": simulator.SimulateWHEELMove(e); break;
                case "mousedown":
                    if (e.SubType == "right") simulator.SimulateRightDown(e);
                    else if (e.SubType == "middle") simulator.SimulateMiddleDown(e);
                    else simulator.SimulateMouseLeftDown(e);
                    break;
                case "mouseup":
                    if (e.SubType == "right") simulator.SimulateRightUp(e);
                    else if (e.SubType == "middle") simulator.SimulateMiddleUp(e);
                    else simulator.SimulateMouseLeftUp(e);
                    break;
                default:
                    LogUtil.LogInfo($"Input {e.EventType} ignored");
                    break;
            }
        }
    }
}
