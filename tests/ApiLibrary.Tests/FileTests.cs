using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TALRORO.APILibrary.API;
using TALRORO.APILibrary.MOD;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;
using Xunit;

namespace ApiLibrary.Tests
{
    /// <summary>Folders, upload, listing and search of the cloud drive against the stand-in.</summary>
    public class FileTests : IClassFixture<CloudApiFixture>
    {
        public FileTests(CloudApiFixture api)
        {
            CloudApiFixture.UseHost(api.Url);
            Assert.Equal("0", api.Logon("alice", "secret1", "dev1"));
        }

        [Fact]
        public void NewFolderUploadListRenameAndSearch()
        {
            ObjItem root = new ObjItem { ObjPath = "\\" };
            Assert.True(CloudApiFixture.Call(new APINewEditFolder(root, "Docs")).Result);
            FuncResult<bool> again = CloudApiFixture.Call(new APINewEditFolder(root, "Docs"));
            Assert.False(again.Result);
            Assert.Equal(2, again.status);

            byte[] content = Encoding.UTF8.GetBytes(new string('x', 200000));
            List<ProgressInfo> progress = new List<ProgressInfo>();
            UploadFileInfo file = new UploadFileInfo { FileName = "notes.txt", FileStreamReader = new MemoryStream(content), Filesize = content.Length, ModifyTime = DateTime.UtcNow };
            FuncResult<long> upload = CloudApiFixture.Call(new APIUpload("\\Docs", new List<UploadFileInfo> { file }, p => progress.Add(p), true));
            Assert.True(upload.Result);
            Assert.Equal(content.Length, upload.ObjValue);
            Assert.Equal(content.Length, progress[progress.Count - 1].DoneSize);

            // The list is asked for zipped; the folder itself is left out.
            FuncResult<List<ObjItemBase>> list = CloudApiFixture.Call(new APIGetFileFolderList("\\Docs", 2, false, 0, 3000));
            Assert.True(list.Result);
            ObjItemBase item = Assert.Single(list.ObjValue);
            Assert.Equal("notes.txt", item.ObjName);
            Assert.Equal("\\Docs\\notes.txt", item.ObjPath);
            Assert.Equal(1, item.ObjType);
            Assert.Equal(content.Length, item.ObjSize);

            Assert.True(CloudApiFixture.Call(new APIRenameFolder(new ObjItemBase { ObjPath = "\\Docs" }, "Reports")).Result);
            FuncResult<ObjItemBase> renamed = CloudApiFixture.Call(new APIGetFolderDetail("\\Reports"));
            Assert.True(renamed.Result);
            Assert.Equal(1, renamed.ObjValue.SubFilesCount);
            FuncResult<ObjItemBase> gone = CloudApiFixture.Call(new APIGetFolderDetail("\\Docs"));
            Assert.False(gone.Result);
            Assert.Equal(DictUtil.GetResource("API.Folder_NotFind"), gone.Description);

            FuncResult<List<SearchResultInfo>> search = CloudApiFixture.Call(new APIGetSearchResultList(new SearchConditionInfo { SearchFolderPath = "\\", SearchName = "NOTES" }));
            Assert.True(search.Result);
            SearchResultInfo hit = Assert.Single(search.ObjValue);
            Assert.Equal("\\Reports\\notes.txt", hit.ObjPath);
            Assert.False(hit.IsFolder);
            Assert.Equal(1, hit.ITotal);
        }
    }
}
