using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using TALRORO.DriveMapping;
using TALRORO.DriveMapping.Control;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.Drive;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.ViewModel;
using Xunit;
using DirInfo = TALRORO.DriveMapping.Code.WebDAV.DirInfo;

namespace CloudDrive.Tests
{
    /// <summary>
    /// The drive manager's rules: a mapping token registered with the proxy, then the drive mapped,
    /// renamed and unmapped through it (DirInfoExtension → ProxyMap → ProxyServer), and the local
    /// URL and drive letters it hands out.
    /// </summary>
    [Collection("Drives")]
    public class DriveManagerTests
    {
        public DriveManagerTests()
        {
            CloudApiStandIn.Start();
            Singleton<APIUtil>.Instance.Logon("demo", "demo123");
        }

        private static int MappedTimes
        {
            get { return StringUtil.StrToInt(WebDAVConfigHelper.Singleleton.GetValue("MappedTimes")); }
        }

        [Fact]
        public void ARegisteredDriveIsServedWhileMappedAndRenamedAndUnmapped()
        {
            DriveProxyStandIn.Use(true);
            int before = MappedTimes;
            string code = "";

            Assert.True(ProxyServer.RegistryMappingToken("\\Docs", ref code));
            Assert.Equal(System.Math.Max(before, 1) + 1, MappedTimes);
            DirInfo di = new DirInfo { driveLetter = "Q", driveName = "Docs", cloudPath = "\\Docs", driveURL = ProxyServer.GetLocalMappingURL("\\Docs", code) };

            Assert.True(di.Map().Result);
            Assert.True(ProxyServer.TryToSendMsgToProxyProfind(di));
            di.driveName = "Documents";
            Assert.True(di.Update().Result);
            Assert.True(di.Unmap().Result);
            Assert.False(ProxyServer.TryToSendMsgToProxyProfind(di));
        }

        [Fact]
        public void WithNoProxyNothingIsRegisteredOrMapped()
        {
            DriveProxyStandIn.Use(false);
            int closedPort = DriveProxyStandIn.Port + 1;
            WebDAVConfigHelper.Singleleton.SetValue("ServiceProxyPort", closedPort.ToString());
            ProxyServer.defaultPort = closedPort;
            try
            {
                int before = MappedTimes;
                string code = "";

                Assert.False(ProxyServer.RegistryMappingToken("\\Docs", ref code));
                Assert.Equal(before, MappedTimes);
                var result = new DirInfo { driveLetter = "Q", cloudPath = "\\Docs" }.Map();
                Assert.False(result.Result);
                Assert.Equal("The proxy service returned empty.", result.Description);
            }
            finally
            {
                DriveProxyStandIn.Use(false);
            }
        }

        [Fact]
        public void TheLocalURLTakesItsHostFromTheCodeAndItsPathFromTheCloud()
        {
            DriveProxyStandIn.Use(false);
            WebDAVConfigHelper.Singleleton.EnableNewCacheEngine = false;

            Assert.Equal("http://127.0.0.5:" + DriveProxyStandIn.Port + "/Docs/a", ProxyServer.GetLocalMappingURL("/webdav/Docs/a", "5"));
            Assert.Equal("http://127.0.1.254:" + DriveProxyStandIn.Port + "/Docs", ProxyServer.GetLocalMappingURL("/Docs", "255"));
        }

        [Fact]
        public void DrivesOfTheSettingsWithoutALetterEachGetOneOfTheirOwn()
        {
            var settings = new WebDAVSettings();

            Assert.True(settings.Parse("DefaultPathsToMap = \\Docs|\\Pics::Pictures\n"));

            Assert.Equal(new[] { 'Z', 'Y' }, settings.DefaultPathsToMap.Select(d => d.Drive_Letter));
        }

        [AvaloniaFact]
        public void ACheckedDriveThatIsDisconnectedLeavesTheSettings()
        {
            DriveProxyStandIn.Use(true);
            var drives = new List<DirInfo>();
            foreach (var (letter, folder) in new[] { ("Q", "\\Docs"), ("R", "\\Pics") })
            {
                string code = "";
                Assert.True(ProxyServer.RegistryMappingToken(folder, ref code));
                var drive = new DirInfo { driveLetter = letter, driveName = folder.Substring(1), cloudPath = folder, driveURL = ProxyServer.GetLocalMappingURL(folder, code) };
                Assert.True(drive.Map().Result);
                drives.Add(drive);
            }
            XMLHelper.WriteXML(drives);
            var window = new MainWindow();
            window.Show();
            var list = new DriveList { HostWindow = window, MapDriveControl = new MapDrive() };
            Assert.True(list.InitDriveList());
            MainWindowViewModel.GetInstance.MappedDriveList.First(d => d.driveLetter == "Q").isChecked = true;
            var timer = new DispatcherTimer { Interval = System.TimeSpan.FromMilliseconds(50) };
            timer.Tick += (s, e) =>
            {
                foreach (CustomMsgBox box in window.OwnedWindows.OfType<CustomMsgBox>().ToList())
                    box.GetLogicalDescendants().OfType<Button>().First().RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            };
            try
            {
                timer.Start();
                list.DeleteSelectedDrives();
                LogonTests.Pump(() => MainWindowViewModel.GetInstance.MappedDriveList.Count == 1);

                Assert.Equal(new[] { "R" }, XMLHelper.ReadXML(string.Empty).Select(d => d.driveLetter));
                Assert.Equal(new[] { "R" }, MainWindowViewModel.GetInstance.MappedDriveList.Select(d => d.driveLetter));
            }
            finally
            {
                timer.Stop();
                drives[1].Unmap();
                XMLHelper.WriteXML(new List<DirInfo>());
                MainWindowViewModel.GetInstance.MappedDriveList.Clear();
                // Close only hides the main window to the tray; at the program's exit its background loops stop on this flag.
                typeof(MainWindow).GetField("_isShoutingdown", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(window, true);
                window.Close();
            }
        }

        [AvaloniaFact]
        public void AMappedLetterIsNotOfferedAgain()
        {
            MainWindowViewModel.GetInstance.MappedDriveList.Add(new DirInfo { driveLetter = "Z", cloudPath = "\\" });
            try
            {
                var letters = DriveLetter.GetAvailableDriveLetter();

                Assert.DoesNotContain('Z', letters);
                Assert.Equal('Y', letters[0]);
            }
            finally
            {
                MainWindowViewModel.GetInstance.MappedDriveList.Clear();
            }
        }
    }
}
