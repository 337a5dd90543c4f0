using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BusinessLogic.WebRTC.Clipboard;
using CommonRemoteControl;
using Microsoft.AspNetCore.Builder;
using NativeRTCBridge;
using Newtonsoft.Json.Linq;
using PlatformAbstraction;
using SignalingHub.StandIn;
using TALRORO.Common;
using TALRORO.Common.Share;
using TALRORO.Common.Util;
using TALRORO.Common.WebRTC;
using TALRORO.Common.WebRTC.SignalRConnHub;
using Xunit;

// The remote-session tests share the process-wide settings (AppDataPath) and platform with the
// service tests, so the assembly's tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Remote.Tests
{
    /// <summary>
    /// Remote sessions: a device registers with the signalling hub (stand-in), a viewer's auth code
    /// and password are checked, a session connects through the native library's stand-in, and the
    /// data channel carries clipboard text and input as far as the viewer is allowed.
    /// </summary>
    public class RemoteSessionTests
    {
        private const string DeviceID = "111222333";
        private const string ViewerID = "444555666";

        static RemoteSessionTests()
        {
            PlatformManager.Initialize("Remote.Tests.dll");
        }

        private static T Wait<T>(List<T> list, Func<T, bool> match)
        {
            for (int i = 0; i < 100; i++)
            {
                lock (list)
                {
                    foreach (var item in list)
                        if (match(item)) return item;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("nothing arrived");
        }

        /// <summary>A viewer-side conductor; every event has a handler, as the bridge needs.</summary>
        private static ManagedConductor NewViewerConductor(List<string> received, Action<string> onAnswer)
        {
            var c = new ManagedConductor(-1, 0, 10, 0);
            c.OnDataMessage += m => { lock (received) received.Add(m); };
            c.OnSuccessAnswer += sdp => onAnswer(sdp);
            c.OnSuccessOffer += _ => { };
            c.OnIceCandidate += (_, _, _) => { };
            c.OnFailure += _ => { };
            c.OnDataBinaryMessage += _ => { };
            c.OnConnectionChanged += (_, _) => { };
            c.OnVideoSrcChanged += (_, _, _, _) => { };
            return c;
        }

        private static string Json(object type, string key = null, object value = null)
        {
            var j = new JObject { ["type"] = JToken.FromObject(type) };
            if (key != null) j[key] = JToken.FromObject(value);
            return j.ToString();
        }

        [Fact]
        public void AViewerWithTheRightCodeAndPasswordConnectsAndSharesTheClipboard()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            WebApplication hub = RelayServer.Build(port);
            hub.StartAsync().Wait();
            WellaNoSystem.Instance.StartApp("", "127.0.0.1:" + port, "", "", false, false);
            AppDataPath.Instance.AssemName = "RemoteTestsSession" + Guid.NewGuid().ToString("N");
            AppDataPath.Instance.Setting.AuthCodePassword = AppDataPath.Instance.EncryptPassword("pw-1234");

            var events = new List<string>();
            void Add(string e) { lock (events) events.Add(e); }

            // The device: the model as the program creates it.
            var model = new WebRTCModel(DeviceID, 0, 0);
            model.OnRegisted = ok => Add("registered:" + ok);
            model.CheckCodePassword = (payload, viewID, camID, remoteCode, remoteName, session) => Add("accepted:" + viewID);
            model.OnConnected = (token, ok, camID, viewID) => Add("connected:" + viewID + ":" + token);
            model.StartWebRTC();

            // The viewer: another client of the hub and a conductor of its own.
            var received = new List<string>();
            var viewer = new OBTARIOWebRTCServerSignalR("camera", new string[1], new List<WebRTCServerSignalR.CameraSource> { new() { ID = ViewerID } }, true, "tests");
            ManagedConductor viewerConductor = NewViewerConductor(received, sdp =>
                viewer.OnSendMessageToCamera(Json("answer", "sdp", sdp), DeviceID, ViewerID));
            viewer.Registed += (ok, ids) => Add("viewer-registered");
            viewer.GotRemoteIDOnline += (code, password, action, msg) => Add($"answer:{code}:{password}:{action}:{msg}");
            viewer.OnReceiveMessage += (to, payload) =>
            {
                var j = JObject.Parse(payload);
                if ((string)j["type"] == "offer") viewerConductor.OnOfferRequest((string)j["sdp"]);
            };
            Wait(events, e => e == "registered:True");
            Wait(events, e => e == "viewer-registered");

            try
            {
                viewer.VerifyOBTARIOAuthCode("999888777", "pw-1234", CheckDeviceIDAction.Connect);
                Wait(events, e => e == "answer:999888777:pw-1234:Connect:offline");

                viewer.VerifyOBTARIOAuthCode(DeviceID, "wrong", CheckDeviceIDAction.HistoryList);
                Wait(events, e => e == $"answer:{DeviceID}:wrong:HistoryList:password error");

                viewer.VerifyOBTARIOAuthCode(DeviceID, "pw-1234", CheckDeviceIDAction.Connect);
                Wait(events, e => e == $"answer:{DeviceID}:pw-1234:Connect:success");
                lock (events) Assert.Equal(new[] { "accepted:" + ViewerID }, events.FindAll(e => e.StartsWith("accepted:")));

                // The call: offer and answer through the hub, then the data channel opens.
                viewer.OnSendMessageToCamera(Json("call", "session", "s-1"), DeviceID, ViewerID);
                string token = Wait(events, e => e.StartsWith("connected:" + ViewerID + ":")).Split(':')[2];
                Assert.True(model.IsContain(token));
                Wait(received, m => m.Contains("\"token\"") && m.Contains(token));
                Assert.True(viewerConductor.IsConnected());

                // A local clipboard change goes to the viewer; text from the viewer is queued so it
                // is not sent back.
                model.OnClipboardDataUpdated(null, new ClipboardEventArgs("copied here"));
                Wait(received, m => m.Contains("clipboard") && m.Contains(StringUtil.EncodeMessage("copied here")));
                viewerConductor.DataChannelSendText(new JObject { ["type"] = "clipboard", ["content"] = StringUtil.EncodeMessage("copied there") }.ToString());
                Assert.True(CBHiddenWindow.CheckIfDataExists(CBHiddenWindow.viewerSideQueue, "copied there"));
            }
            finally
            {
                model.RemoveAllSessions();
                model.Dispose();
                viewer.Dispose();
                hub.StopAsync().Wait();
            }
        }

        /// <summary>
        /// The device's session applies the viewer's keyboard and mouse input only while KBMouse is
        /// allowed, a source change only with SrcCapture, and refuses a voice call without Microphone.
        /// </summary>
        [Fact]
        public void TheSessionAppliesOnlyWhatTheViewerIsAllowed()
        {
            var received = new List<string>();
            WebRTCSender sender = null;
            ManagedConductor viewerConductor = NewViewerConductor(received, sdp => sender.OnSignalMessage(Json("answer", "sdp", sdp)));
            var changes = new List<string>();
            string token = null;
            sender = new WebRTCSender(ViewerID, "s-2", DeviceID);
            sender.SendMessage = (msg, camID, viewID) =>
            {
                var j = JObject.Parse(msg);
                if ((string)j["type"] == "offer") viewerConductor.OnOfferRequest((string)j["sdp"]);
            };
            sender.Connected = (t, ok, camID, viewID) => token = t;
            sender.HandleMediaRequest = (type, subType, t, des, camID, viewID) => changes.Add("call:" + subType);
            sender.CreateSession(ViewerID, new WebRTCServerSignalR.CameraSource { ID = DeviceID }, false, 640, 480, 0, 0);
            Assert.NotNull(token);
            Assert.True(sender.IsDataChannelOpen());

            string Input(string key) => new JObject { ["type"] = "input", ["event"] = new JObject { ["EventType"] = "keydown", ["Key"] = key } }.ToString();
            lock (RecordingKeyMouseSimulator.Events) RecordingKeyMouseSimulator.Events.Clear();
            viewerConductor.DataChannelSendText(Input("a"));
            sender.Ability.KBMouse = false;
            viewerConductor.DataChannelSendText(Input("b"));
            Assert.Equal(new[] { "keydown:a" }, RecordingKeyMouseSimulator.Events);

            string Call() => new JObject { ["type"] = "mediaCall2", ["subType"] = "voice", ["code"] = "-1", ["des"] = "viewer" }.ToString();
            viewerConductor.DataChannelSendText(Call());
            sender.Ability.Microphone = false;
            viewerConductor.DataChannelSendText(Call());
            Assert.Equal(new[] { "call:voice" }, changes);
            Assert.Contains(received, m => m.Contains("mediaCall2") && m.Contains("\"-3\""));

            sender.Cancel.Cancel();
            Assert.False(sender.IsDataChannelOpen());
        }
    }
}
