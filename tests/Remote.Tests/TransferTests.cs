using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using BusinessLogic.WebRTC.Transfer;
using BusinessLogic.WebRTC.Transfer.data;
using BusinessLogic.WebRTC.Transfer.filefolder;
using PlatformAbstraction;
using Xunit;
using TaskStatus = BusinessLogic.WebRTC.Transfer.data.TaskStatus;

namespace Remote.Tests
{
    /// <summary>The test platform's files: no icons, the user's home as profile, deleting for good.</summary>
    public class TestFilesIcon : FilesIcon
    {
        public override Avalonia.Media.Imaging.Bitmap GetFileIcon(string path, bool small = true) => null;
        public override Avalonia.Media.Imaging.Bitmap GetFolderIcon() => null;
        public override Avalonia.Media.Imaging.Bitmap GetFolderIcon(string path) => null;
        public override Avalonia.Media.Imaging.Bitmap GetDriveIcon(string path) => null;
        public override bool HasDirectoryAccess(string path) => true;
        public override void RequestDirectoryAccessAsync(string msg) { }
        public override string GetWindowsUserProfile() => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        public override void StopAllAccess() { }
        public override void DeleteToRecycleBin(string path) => File.Delete(path);
        public override System.Collections.Generic.IReadOnlyList<string> RestoreAllAccesses() => new string[0];
    }

    /// <summary>
    /// File transfer between a viewer's and a controlled device's TransferControl, joined by an
    /// in-memory data channel that keeps the order of each direction, as a WebRTC data channel does.
    /// The viewer's blocks go both ways through the transfer's command server (HTTP mode).
    /// </summary>
    public class TransferTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "r4-transfer-" + Guid.NewGuid().ToString("N"));
        private readonly TransferControl _viewer, _host;

        static TransferTests()
        {
            PlatformManager.Initialize("Remote.Tests.dll");
        }

        public TransferTests()
        {
            Directory.CreateDirectory(_dir);
            var toHost = Channel.CreateUnbounded<Action>();
            var toViewer = Channel.CreateUnbounded<Action>();
            TransferControl viewer = null, host = null;
            viewer = new TransferControl("V" + Guid.NewGuid().ToString("N"), "H" + Guid.NewGuid().ToString("N"), PointBelongType.VIEWER,
                t => toHost.Writer.TryWrite(() => host.MsgArrived(t)), b => toHost.Writer.TryWrite(() => host.DataArrived(b)));
            // The viewer's page hands the blocks it receives to the transfer's command server (http/POST).
            host = new TransferControl(viewer.RemoteDeviceID, viewer.LocalDeviceID, PointBelongType.CONTROLED,
                t => toViewer.Writer.TryWrite(() => viewer.MsgArrived(t)), b => toViewer.Writer.TryWrite(() => PostBlock(viewer.RemoteDeviceID, b)));
            _viewer = viewer;
            _host = host;
            foreach (var channel in new[] { toHost, toViewer })
                _ = Task.Run(async () => { await foreach (var deliver in channel.Reader.ReadAllAsync()) deliver(); });
        }

        private static readonly System.Net.Http.HttpClient Http = new System.Net.Http.HttpClient();

        private static void PostBlock(string camID, byte[] block)
        {
            var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, $"http://127.0.0.1:{BusinessLogic.WebRTC.Transfer.util.TransCmdServerManager.Port}/")
            {
                Content = new System.Net.Http.ByteArrayContent(block)
            };
            request.Headers.Add("Remote-CamID", camID);
            Http.Send(request).EnsureSuccessStatusCode();
        }

        public void Dispose()
        {
            _viewer.Dispose();
            _host.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private string NewFile(string path, int length)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var bytes = new byte[length];
            new Random(length).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static void WaitFor(Func<bool> done, int seconds = 30)
        {
            for (int i = 0; i < seconds * 20 && !done(); i++)
                Thread.Sleep(50);
            Assert.True(done(), "the transfer did not reach the expected state");
        }

        private static void AssertSameBytes(string expected, string actual)
        {
            Assert.True(File.Exists(actual), actual + " is missing");
            Assert.Equal(File.ReadAllBytes(expected), File.ReadAllBytes(actual));
        }

        private static DirectoryItem Item(string path, bool isDirectory) => new DirectoryItem
        {
            FullPath = path, Name = Path.GetFileName(path), IsDirectory = isDirectory,
            FileLength = isDirectory ? 0 : new FileInfo(path).Length, Size = ""
        };

        [Fact]
        public void FileAndFolderGoToTheHostAndAFileComesBack()
        {
            string file = NewFile(Path.Combine(_dir, "viewer", "report.bin"), 200_000);
            string folder = Path.Combine(_dir, "viewer", "photos");
            string[] inFolder = { NewFile(Path.Combine(folder, "a.jpg"), 70_000), NewFile(Path.Combine(folder, "b.jpg"), 5),
                NewFile(Path.Combine(folder, "sub", "c.jpg"), 40_000), NewFile(Path.Combine(folder, "empty.txt"), 0) };
            Directory.CreateDirectory(Path.Combine(folder, "nothing"));
            string hostDir = Path.Combine(_dir, "host");
            string back = NewFile(Path.Combine(hostDir, "log.txt"), 100_000);
            string viewerDownloads = Path.Combine(_dir, "downloads");
            Directory.CreateDirectory(viewerDownloads);

            _viewer.DownUploadFileOrFolder("", hostDir, "", TransAction.Upload, false, "", 0, new() { Item(file, false) }, "", "");
            _viewer.DownUploadFileOrFolder(folder, hostDir, "photos", TransAction.Upload, false, "", 0, null, "", "");
            _viewer.DownUploadFileOrFolder(viewerDownloads, "", "", TransAction.DOWNLOAD, false, "", 0, new() { Item(back, false) }, "", "");

            WaitFor(() => _viewer.taskManager._taskList.Count == 0);
            AssertSameBytes(file, Path.Combine(hostDir, "report.bin"));
            foreach (var f in inFolder)
                AssertSameBytes(f, Path.Combine(hostDir, Path.GetRelativePath(Path.Combine(_dir, "viewer"), f)));
            Assert.True(Directory.Exists(Path.Combine(hostDir, "photos", "nothing")));
            AssertSameBytes(back, Path.Combine(viewerDownloads, "log.txt"));
        }

        [Fact]
        public void RemoteFolderIsListedAndDownloadedWhole()
        {
            string remote = Path.Combine(_dir, "host", "docs");
            string[] files = { NewFile(Path.Combine(remote, "x.doc"), 33_000), NewFile(Path.Combine(remote, "deep", "y.doc"), 65_600) };
            string local = Path.Combine(_dir, "viewer");
            Directory.CreateDirectory(local);
            DirectoryItem listed = null;
            _viewer.GotFilesListBack += item => listed = item;

            _viewer.SendFILECmdMSG(TransAction.LIST, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(remote)), null, "");
            WaitFor(() => listed != null);
            Assert.Equal(new[] { "deep", "x.doc" }, listed.Children.Select(c => c.Name).OrderBy(n => n));

            _viewer.DownUploadFileOrFolder(local, remote, "docs", TransAction.DOWNLOAD, false, "", 0, null, "", "");
            WaitFor(() => File.Exists(Path.Combine(local, "docs", "deep", "y.doc")) && _viewer.taskManager._taskList.Count == 0);
            AssertSameBytes(files[0], Path.Combine(local, "docs", "x.doc"));
            AssertSameBytes(files[1], Path.Combine(local, "docs", "deep", "y.doc"));
        }

        [Fact]
        public void UnwritableTargetShowsTheWriteError()
        {
            string file = NewFile(Path.Combine(_dir, "a.bin"), 1000);
            _viewer.DownUploadFileOrFolder("", "/sys/r4-not-writable", "", TransAction.Upload, false, "", 0, new() { Item(file, false) }, "", "");

            WaitFor(() => _viewer.taskManager._taskList.Any(t => t.TransStatus == TaskStatus.Error.ToString()));
            var task = _viewer.taskManager._taskList.Single();
            Assert.Equal(2, task.ErrorCode);
            Assert.Equal(BusinessLogic.WebRTC.Transfer.util.TransResource.TaskError2, task.ErrorMsg);
        }

        [Fact]
        public void PausedTransferStopsAndResumesToTheSameBytes()
        {
            string file = NewFile(Path.Combine(_dir, "big.bin"), 30_000_000);
            string target = Path.Combine(_dir, "host");
            _viewer.DownUploadFileOrFolder("", target, "", TransAction.Upload, false, "", 0, new() { Item(file, false) }, "", "");
            var task = _viewer.taskManager._taskList.Single();

            _viewer.UpdateTaskState(new[] { task.TransTaskID }, TaskUpdateType.Issue, -1, "");
            Assert.Equal(TaskStatus.Paused.ToString(), task.TransStatus);
            Thread.Sleep(1000);
            Assert.False(File.Exists(Path.Combine(target, "big.bin")));
            Assert.Equal(TaskStatus.Paused.ToString(), task.TransStatus);

            _viewer.UpdateTaskState(new[] { task.TransTaskID }, TaskUpdateType.Progress, -1, "");
            WaitFor(() => _viewer.taskManager._taskList.Count == 0, 60);
            AssertSameBytes(file, Path.Combine(target, "big.bin"));
        }
    }
}
