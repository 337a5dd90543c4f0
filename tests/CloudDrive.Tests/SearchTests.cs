using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using TALRORO.APILibrary.API;
using TALRORO.APILibrary.MOD;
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
    /// Searching files (SearchWindow, APIGetSearchResultList, SearchDataComparer) in the folders of
    /// drive X:, which shows the storage root of the stand-in's account.
    /// </summary>
    [Collection("Drives")]
    public class SearchTests
    {
        private readonly string _folder = "Search" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public SearchTests()
        {
            CloudApiStandIn.Start();
            Assert.True(Singleton<APIUtil>.Instance.Logon("demo", "demo123").Result);
            XMLHelper.WriteXML(new List<DirInfo> { new DirInfo { driveLetter = "X", driveName = "demo", cloudPath = "\\", driveURL = "http://127.0.0.5:40962/", driveType = DirType.WEBDAV, isEnabled = true } });
            foreach (string name in new[] { "", "report-2024", "Report-draft", "notes" })
            {
                FuncResult<bool> made = name.Length == 0
                    ? Singleton<APIUtil>.Instance.APICreateFolder("", _folder)
                    : Singleton<APIUtil>.Instance.APICreateFolder("\\" + _folder, name);
                Assert.True(made.Result, made.Description);
            }
        }

        private SearchWindow Open()
        {
            var window = new SearchWindow();
            window.Show();
            // The window takes input 800 ms after it is built.
            for (int i = 0; i < 40; i++)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(25);
            }
            window.SetSearchPath("X:\\" + _folder);
            return window;
        }

        private static void ClickSearch(SearchWindow window)
        {
            window.FindControl<Button>("btnSearch").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        [AvaloniaFact]
        public void ACloudSearchByNameListsTheMatchingItemsOfTheFolder()
        {
            SearchWindow window = Open();
            window.FindControl<TextBox>("TextBox_searchName").Text = "report";
            var results = window.FindControl<SearchResultUserControl>("ListView_result");

            ClickSearch(window);
            for (int i = 0; i < 400 && results.GetItmesCount() == 0; i++)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(25);
            }

            Assert.Equal(new[] { "report-2024", "Report-draft" }, results.items.Select(f => f.Name).OrderBy(n => n, StringComparer.Ordinal));
        }

        [AvaloniaFact]
        public void AnEmptySearchIsRefusedWithTheCodesMessage()
        {
            SearchWindow window = Open();

            string text = OptionsPages.Answer(window, () => ClickSearch(window));

            Assert.Equal(ResManager.GetResString("StringSelSearchContion"), text);
        }

        [Fact]
        public void ADateRangeLeavesOutWhatWasChangedAfterIt()
        {
            var condition = new SearchConditionInfo { SearchFolderPath = "\\" + _folder, SearchName = "report", IsFilterTime = true, ModifyTimeStart = DateTime.Now.AddDays(-2), ModifyTimeEnd = DateTime.Now.AddDays(-1) };
            FuncResult<List<SearchResultInfo>> result = null;
            var done = new ManualResetEvent(false);
            var api = new APIGetSearchResultList(condition);
            api.ActionCallback = r => { result = r; done.Set(); };

            api.SendRequestToServer();

            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            Assert.Equal(0, result.status);
            Assert.Empty(result.ObjValue);
        }

        [Fact]
        public void SizesSortByTheBytesTheirTextStandsFor()
        {
            var items = new List<FileItem> { new FileItem { Size = "2 KB" }, new FileItem { Size = "900 B" }, new FileItem { Size = "1.5 MB" } };

            items.Sort(new SearchDataComparer(CompareBy.Size).Compare);

            Assert.Equal(new[] { "900 B", "2 KB", "1.5 MB" }, items.Select(f => f.Size));
        }
    }
}
