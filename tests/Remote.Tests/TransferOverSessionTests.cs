using System;
using System.IO;
using System.Threading;
using BusinessLogic.WebRTC.Transfer;
using BusinessLogic.WebRTC.Transfer.data;
using BusinessLogic.WebRTC.Transfer.filefolder;
using PlatformAbstraction;
using TALRORO.Common.WebRTC;
using Xunit;

namespace Remote.Tests
{
    /// <summary>
    /// File transfer over a session: the device's WebRTCSender and the viewer's WebRTCReceiver joined
    /// by the native library's stand-in in this process, the viewer's TransferControl wired to the
    /// receiver as the viewer window's signal handler does, the device's own one made by the sender.
    /// </summary>
    public class TransferOverSessionTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "r6-session-transfer-" + Guid.NewGuid().ToString("N"));

        static TransferOverSessionTests()
        {
            PlatformManager.Initialize("Remote.Tests.dll");
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 600 && !done(); i++) Thread.Sleep(50);
            Assert.True(done());
        }

        private string NewFile(string path, int length)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var bytes = new byte[length];
            new Random(length).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static DirectoryItem Item(string path) => new DirectoryItem
        {
            FullPath = path, Name = Path.GetFileName(path), FileLength = new FileInfo(path).Length, Size = ""
        };

        [Fact]
        public void AFileGoesToTheDeviceAndAnotherComesBackOverTheSessionsChannel()
        {
            // Device IDs of their own: the viewer's task list is kept per pair of IDs between runs.
            string deviceID = Random.Shared.Next(100_000_000, 999_999_999).ToString(), viewerID = Random.Shared.Next(100_000_000, 999_999_999).ToString();
            string upload = NewFile(Path.Combine(_dir, "viewer", "report.bin"), 300_000);
            string download = NewFile(Path.Combine(_dir, "device", "log.bin"), 150_000);
            string downloads = Path.Combine(_dir, "downloads");
            Directory.CreateDirectory(downloads);

            WebRTCSender sender = null;
            var receiver = new WebRTCReceiver(deviceID, viewerID);
            receiver.SendMessage = (msg, camID, viewID) => sender.OnSignalMessage(msg);
            var viewer = new TransferControl(viewerID, deviceID, PointBelongType.VIEWER,
                text => receiver.DataChannelSendText(text), data => receiver.DataChannelSendData(data));
            receiver.OnChannelText = text => viewer.MsgArrived(text);
            receiver.OnChannelData = data => viewer.DataArrived(data);
            sender = new WebRTCSender(viewerID, "s-6", deviceID);
            sender.SendMessage = (msg, camID, viewID) => receiver.OnSignalMessage(msg);
            sender.CreateSession(viewerID, new WebRTCServerSignalR.CameraSource { ID = deviceID }, false, 640, 480, 0, 0);
            try
            {
                WaitFor(() => sender.TokenID != null && receiver.TokenID == sender.TokenID);

                viewer.DownUploadFileOrFolder("", Path.Combine(_dir, "device"), "", TransAction.Upload, false, "", 0, new() { Item(upload) }, "", "");
                viewer.DownUploadFileOrFolder(downloads, "", "", TransAction.DOWNLOAD, false, "", 0, new() { Item(download) }, "", "");
                WaitFor(() => viewer.taskManager._taskList.Count == 0);

                Assert.Equal(File.ReadAllBytes(upload), File.ReadAllBytes(Path.Combine(_dir, "device", "report.bin")));
                Assert.Equal(File.ReadAllBytes(download), File.ReadAllBytes(Path.Combine(downloads, "log.bin")));
            }
            finally
            {
                sender.Cancel.Cancel();
                receiver.Cancel.Cancel();
                viewer.Dispose();
            }
        }
    }
}
