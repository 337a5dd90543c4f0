using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using TALRORO.Common.WebRTC;
using Xunit;

namespace Remote.Tests
{
    /// <summary>
    /// A session between two devices: the shared device's offer names a 127.0.0.1 port, the viewer
    /// connects there, and the link carries data-channel text both ways and the shared source's frames.
    /// </summary>
    public class TwoProcessLinkTests
    {
        private static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(50);
            Assert.True(done());
        }

        [Fact]
        public void AViewerOfAnotherProcessGetsTheTokenAndFramesAndAnswersOverTheLink()
        {
            var fromViewer = new List<string>();
            var toViewer = new List<string>();
            byte[] frame = null;
            string token = null;
            WebRTCSender sender = null;
            var receiver = new WebRTCReceiver("111222333", "444555666");
            receiver.SendMessage = (msg, camID, viewID) => sender.OnSignalMessage(msg);
            receiver.OnChannelText = text => { lock (toViewer) toViewer.Add(text); };
            receiver.OnFrame = bmp => frame = bmp;

            sender = new WebRTCSender("444555666", "s-3", "111222333");
            sender.Connected = (t, ok, camID, viewID) => token = t;
            sender.HandleMediaRequest = (type, subType, t, des, camID, viewID) => { lock (fromViewer) fromViewer.Add(subType); };
            sender.SendMessage = (msg, camID, viewID) =>
            {
                // The offer as another process would get it: its process ID is not this one's.
                if ((string)JObject.Parse(msg)["type"] == "offer")
                    msg = Regex.Replace(msg, @"standin-offer:\d+:", "standin-offer:0:");
                receiver.OnSignalMessage(msg);
            };
            sender.CreateSession("444555666", new WebRTCServerSignalR.CameraSource { ID = "111222333" }, false, 640, 480, 0, 0);
            try
            {
                WaitFor(() => token != null && receiver.TokenID == token);
                Assert.True(receiver.IsDataChannelOpen());

                sender.DataChannelSendText(new JObject { ["type"] = "files", ["path"] = "/" }.ToString());
                WaitFor(() => { lock (toViewer) return toViewer.Exists(m => m.Contains("\"files\"")); });
                receiver.DataChannelSendText(new JObject { ["type"] = "mediaCall2", ["subType"] = "voice", ["code"] = "-1", ["des"] = "viewer" }.ToString());
                WaitFor(() => { lock (fromViewer) return fromViewer.Contains("voice"); });

                WaitFor(() => frame != null);
                Assert.Equal((byte)'B', frame[0]);
                Assert.Equal(frame.Length, BitConverter.ToInt32(frame, 2));

                sender.Cancel.Cancel();
                WaitFor(() => !receiver.IsDataChannelOpen());
            }
            finally
            {
                sender.Cancel.Cancel();
                receiver.Cancel.Cancel();
            }
        }
    }
}
