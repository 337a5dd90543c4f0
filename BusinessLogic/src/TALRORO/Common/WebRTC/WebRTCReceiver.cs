using BusinessLogic.WebRTC.Clipboard;
using NativeRTCBridge;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TALRORO.Common.Share;
using TALRORO.Common.Util;

namespace TALRORO.Common.WebRTC
{
    /// <summary>
    /// The viewer's side of a session: it answers the shared device's offer with a conductor of its
    /// own, puts clipboard text from the device on the local clipboard, and hands on the other
    /// data-channel messages and the frames of the shared source (as BMP pictures).
    /// </summary>
    public class WebRTCReceiver : OBTARIOWebRTCSession
    {
        public Action<string> OnChannelText;
        public Action<byte[]> OnChannelData;
        /// <summary>A frame of the shared source as a 32-bit BMP picture.</summary>
        public Action<byte[]> OnFrame;
        public Action<bool> OnChannelChanged;

        /// <param name="remoteID">the shared device</param>
        /// <param name="localID">this viewer</param>
        public WebRTCReceiver(string remoteID, string localID)
        {
            srcCameraID = remoteID;
            remoteViewerID = localID;
        }

        public override void CreateSession(string remoteID, WebRTCServerSignalR.CameraSource cam, bool isViewer, int width, int height, int shareIndex, int shareType)
        {
            srcCameraID = cam.ID;
            remoteViewerID = remoteID;
            conductor?.Stop();
            isConnected = false;
            conductor = new ManagedConductor(-1, shareType, 0, AppDataPath.Instance.Setting.MicIndex);
            // The conductor raises its events without null checks, so each one has a handler.
            conductor.OnSuccessAnswer += sdp => Signal(new JObject { ["type"] = "answer", ["sdp"] = sdp });
            conductor.OnSuccessOffer += sdp => { };
            conductor.OnIceCandidate += (mid, index, sdp) => Signal(new JObject { ["type"] = "candidate", ["sdpMid"] = mid, ["sdpMLineIndex"] = index, ["candidate"] = sdp });
            conductor.OnFailure += error => LogUtil.LogError($"Viewer {remoteViewerID}: {error}");
            conductor.OnConnectionChanged += (type, value) =>
            {
                // Type 1 is the data channel: 1 open, 0 closed.
                if (type != 1) return;
                isConnected = value == 1;
                OnChannelChanged?.Invoke(isConnected);
            };
            conductor.OnDataMessage += HandleDataMessage;
            conductor.OnDataBinaryMessage += data => OnChannelData?.Invoke(data);
            conductor.OnVideoSrcChanged += (oldStatus, newStatus, srcType, srcIndex) => { };
            unsafe
            {
                conductor.OnRenderRemote += (frame, w, h) => OnFrame?.Invoke(ToBmp(frame, (int)w, (int)h));
            }
            Cancel.Token.Register(() =>
            {
                isConnected = false;
                conductor.Stop();
            });
        }

        private void Signal(JObject message)
        {
            SendMessage?.Invoke(message.ToString(Formatting.None), srcCameraID, remoteViewerID);
        }

        /// <summary>An offer (a new call of the device) or a candidate from the shared device.</summary>
        public override void OnSignalMessage(string payload)
        {
            if (Cancel.IsCancellationRequested)
                return;
            JObject json = JObject.Parse(payload);
            switch ((string)json["type"])
            {
                case "offer":
                    CreateSession(remoteViewerID, new WebRTCServerSignalR.CameraSource { ID = srcCameraID }, true, 0, 0, -1, 0);
                    conductor.OnOfferRequest((string)json["sdp"]);
                    break;
                case "candidate":
                    conductor?.AddIceCandidate((string)json["sdpMid"], (int?)json["sdpMLineIndex"] ?? 0, (string)json["candidate"]);
                    break;
            }
        }

        public void DataChannelSendData(byte[] data)
        {
            conductor?.DataChannelSendData(data);
        }

        private void HandleDataMessage(string msg)
        {
            try
            {
                JObject json = JObject.Parse(msg);
                switch ((string)json["type"])
                {
                    case "token":
                        TokenID = (string)json["tokenID"];
                        break;
                    case "clipboard":
                        string text = StringUtil.DecodeMessage((string)json["content"]);
                        // Queued first, so the clipboard change it causes is not sent back.
                        CBHiddenWindow.AddDataToQueue(CBHiddenWindow.controlledSideQueue, text);
                        TextCopy.ClipboardService.SetText(text);
                        break;
                    default:
                        OnChannelText?.Invoke(msg);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
        }

        /// <summary>BGRA pixels, top row first, as a 32-bit BMP file.</summary>
        private static unsafe byte[] ToBmp(byte* bgra, int width, int height)
        {
            int size = width * height * 4;
            byte[] bmp = new byte[54 + size];
            void Put(int offset, int value) => BitConverter.GetBytes(value).CopyTo(bmp, offset);
            bmp[0] = (byte)'B';
            bmp[1] = (byte)'M';
            Put(2, bmp.Length);
            Put(10, 54);
            Put(14, 40);
            Put(18, width);
            Put(22, -height);
            bmp[26] = 1;
            bmp[28] = 32;
            Put(34, size);
            new ReadOnlySpan<byte>(bgra, size).CopyTo(bmp.AsSpan(54));
            return bmp;
        }
    }
}
