using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.MainUI.Search;
using TALRORO.WindowsPhoneDataEntities.MOD;
using Xunit;
using DirInfo = TALRORO.DriveMapping.Code.WebDAV.DirInfo;
using DirType = TALRORO.Common.WebDAV.DirInfo.DirType;

namespace CloudDrive.Tests
{
    /// <summary>
    /// The Explorer context-menu commands as the command line "ShellExtensionMenu &lt;type&gt; &lt;data&gt;"
    /// hands them to ShellExtensionHandler, and the share the handler saves.
    /// </summary>
    [Collection("Drives")]
    public class ShellCommandTests
    {
        public ShellCommandTests()
        {
            CloudApiStandIn.Start();
            Assert.True(Singleton<APIUtil>.Instance.Logon("demo", "demo123").Result);
            XMLHelper.WriteXML(new List<DirInfo> { new DirInfo { driveLetter = "X", driveName = "demo", cloudPath = "\\", driveURL = "http://127.0.0.5:40962/", driveType = DirType.WEBDAV, isEnabled = true } });
        }

        /// <summary>Runs a command as the command line hands it over; gives the windows it opened.</summary>
        private static List<Window> Run(COPYDATASTRUCT_TYPE_OF_DATA type, string data)
        {
            var opened = new List<Window>();
            using IDisposable watch = Window.WindowOpenedEvent.AddClassHandler<Window>((w, e) => opened.Add(w));
            new ShellExtensionHandler((int)type, data).StartProcess();
            Dispatcher.UIThread.RunJobs();
            return opened;
        }

        [AvaloniaFact]
        public void ASearchCommandOpensTheSearchWindowOnItsFolder()
        {
            List<Window> opened = Run(COPYDATASTRUCT_TYPE_OF_DATA.search, "X:\\Docs");

            SearchWindow search = Assert.Single(opened.OfType<SearchWindow>());
            Assert.Equal("X:\\Docs", search.FindControl<TextBox>("textBlock_searchPath").Text);
        }

        [AvaloniaFact]
        public void AFileCommandWithoutAPathOpensNothing()
        {
            Assert.Empty(Run(COPYDATASTRUCT_TYPE_OF_DATA.createQuickShareLink, ""));
        }

        [AvaloniaFact]
        public void SharingAFolderSavesTheShareAndGivesItsURL()
        {
            string folder = "Shared" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Assert.True(Singleton<APIUtil>.Instance.APICreateFolder("", folder).Result);
            var handler = new ShellExtensionHandler((int)COPYDATASTRUCT_TYPE_OF_DATA.sharecommand, "");
            var share = new ShareListDetail { ObjPath = "\\" + folder, ShareName = folder, ShareDescr = "", toUsers = "alice@example.test", SharePassword = "pw1", Filters = "", permissionID = 5 };

            FuncResult<int> result = handler.SharePathFunction(share, "\\" + folder);

            Assert.Equal(0, result.status);
            Assert.True(result.ObjValue > 0);
            Assert.EndsWith("/sharing/ShareLogon.aspx?key=" + result.ObjValue + "/pw1", handler.GetShareURL(result.ObjValue, "pw1"));
        }

        [AvaloniaFact]
        public void SharingAFolderTheCloudLacksFailsWithItsPath()
        {
            var handler = new ShellExtensionHandler((int)COPYDATASTRUCT_TYPE_OF_DATA.sharecommand, "");
            var share = new ShareListDetail { ObjPath = "\\NoSuchFolder", ShareName = "x", ShareDescr = "", toUsers = "alice@example.test", Filters = "" };

            FuncResult<int> result = handler.SharePathFunction(share, "\\NoSuchFolder");

            Assert.Equal(1, result.status);
            Assert.Contains("\\NoSuchFolder", result.Description);
        }
    }
}
