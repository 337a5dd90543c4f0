using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Avalonia.Headless.XUnit;
using TALRORO.APILibrary.API;
using TALRORO.APILibrary.MOD;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.MainUI.Search;
using TALRORO.WindowsPhoneDataEntities.MOD;
using Xunit;

namespace CloudDrive.Tests
{
    /// <summary>
    /// Searching files: the cloud search (APIGetSearchResultList) with the window's filters, and the
    /// order of the results (SearchDataComparer).
    /// </summary>
    public class SearchTests
    {
        private readonly string _folder = "Search" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public SearchTests()
        {
            CloudApiStandIn.Start();
            Assert.True(Singleton<APIUtil>.Instance.Logon("demo", "demo123").Result);
            foreach (string name in new[] { "", "report-2024", "Report-draft", "notes" })
            {
                FuncResult<bool> made = name.Length == 0
                    ? Singleton<APIUtil>.Instance.APICreateFolder("", _folder)
                    : Singleton<APIUtil>.Instance.APICreateFolder("\\" + _folder, name);
                Assert.True(made.Result, made.Description);
            }
        }

        private FuncResult<List<SearchResultInfo>> Search(SearchConditionInfo condition)
        {
            FuncResult<List<SearchResultInfo>> result = null;
            var done = new ManualResetEvent(false);
            var api = new APIGetSearchResultList(condition);
            api.ActionCallback = r => { result = r; done.Set(); };
            api.SendRequestToServer();
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            Assert.Equal(0, result.status);
            return result;
        }

        [AvaloniaFact]
        public void ACloudSearchByNameFindsTheMatchingItemsOfTheFolderWithoutRegardToCase()
        {
            var result = Search(new SearchConditionInfo { SearchFolderPath = "\\" + _folder, SearchName = "report" });

            Assert.Equal(new[] { "Report-draft", "report-2024" }, result.ObjValue.Select(f => f.ObjName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [AvaloniaFact]
        public void ADateRangeLeavesOutWhatWasChangedAfterIt()
        {
            var result = Search(new SearchConditionInfo { SearchFolderPath = "\\" + _folder, SearchName = "report", IsFilterTime = true, ModifyTimeStart = DateTime.Now.AddDays(-2), ModifyTimeEnd = DateTime.Now.AddDays(-1) });

            Assert.Empty(result.ObjValue);
        }

        [AvaloniaFact]
        public void SizesSortByTheBytesTheirTextStandsFor()
        {
            var items = new List<FileItem> { new FileItem { Size = "2 KB" }, new FileItem { Size = "900 B" }, new FileItem { Size = "1.5 MB" } };

            items.Sort(new SearchDataComparer(CompareBy.Size).Compare);

            Assert.Equal(new[] { "900 B", "2 KB", "1.5 MB" }, items.Select(f => f.Size));
        }
    }
}
