using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using TALRORO.APILibrary;
using TALRORO.APILibrary.API;
using TALRORO.APILibrary.MOD;
using TALRORO.Common;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;
using Xunit;

namespace ApiLibrary.Tests
{
    /// <summary>The share, link and drop-box calls, and the remote-control client's APIUtil (log-on, device code), against the stand-in.</summary>
    public class ShareAndRemoteTests : IClassFixture<CloudApiFixture>
    {
        private readonly CloudApiFixture _api;

        public ShareAndRemoteTests(CloudApiFixture api)
        {
            _api = api;
            CloudApiFixture.UseHost(api.Url);
        }

        private static FuncResult<bool> LogOn(string username, string password, string deviceID)
        {
            APIUtil.Instance._deviceID = deviceID;
            return CloudApiFixture.Await<bool>(cb => APIUtil.Instance.APILogon(username, password, false, cb));
        }

        /// <summary>Logs on as username and puts a file in a new folder of its drive.</summary>
        private static void LogOnWithFile(string username, string password, string folder, string fileName, string text)
        {
            Assert.True(LogOn(username, password, "dev1").Result);
            CloudApiFixture.Call(new APINewEditFolder(new ObjItem { ObjPath = "\\" }, folder));
            byte[] content = Encoding.UTF8.GetBytes(text);
            UploadFileInfo file = new UploadFileInfo { FileName = fileName, FileStreamReader = new MemoryStream(content), Filesize = content.Length, ModifyTime = DateTime.UtcNow };
            Assert.True(CloudApiFixture.Call(new APIUpload("\\" + folder, new List<UploadFileInfo> { file }, p => { }, true)).Result);
        }

        [Fact]
        public void QuickLinkServesTheFileAndAMissingPathIsRefused()
        {
            LogOnWithFile("alice", "secret1", "Links", "plan.txt", "the plan");

            FuncResult<ShareListDetail> link = CloudApiFixture.Call(new APICreateALink(Uri.EscapeDataString("\\Links\\plan.txt")));
            Assert.True(link.Result);
            Assert.Contains("/sharing/ShareLogon.aspx?key=" + link.ObjValue.ShareID + "/" + link.ObjValue.SharePassword, link.ObjValue.ShareURL);
            using (HttpClient client = new HttpClient())
            {
                Assert.Equal("the plan", client.GetStringAsync(link.ObjValue.ShareURL).Result);
            }

            FuncResult<ShareListDetail> missing = CloudApiFixture.Call(new APICreateALink(Uri.EscapeDataString("\\Links\\none.txt")));
            Assert.False(missing.Result);
            Assert.Equal(2, missing.status);
            Assert.Equal(DictUtil.GetResource("API.FileNotExist"), missing.Description);
        }

        [Fact]
        public void ShareWithAUserIsListedForThemAndMoreInfoGivesItsPath()
        {
            LogOnWithFile("alice", "secret1", "Team", "a.txt", "a");
            long aliceID = WellaNoSystem.Instance.Customer.CustomerID;
            // The drive client sends the path, name and description URL-encoded.
            ShareListDetail detail = new ShareListDetail { ObjPath = Uri.EscapeDataString("\\Team"), ShareName = Uri.EscapeDataString("Team share"), toUsers = "bob@example.test", permissionID = 6.5, SharePassword = "pw" };
            FuncResult<int> saved = CloudApiFixture.Call(new APIEditShare(detail));
            Assert.True(saved.Result);
            Assert.True(saved.ObjValue > 0);

            Assert.True(LogOn("bob", "secret3", "dev2").Result);
            ShareListDetail received = Assert.Single(CloudApiFixture.Call(new APIGetShareListDetail("\\")).ObjValue);
            Assert.Equal(saved.ObjValue, received.ShareID);
            Assert.Equal("Team share", received.ShareName);
            Assert.Equal(aliceID, received.CreatorID);
            Assert.Equal("", received.ObjPath);

            FuncResult<ShareListDetail> more = APIUtil.Instance.APIGetShareMoreInfo(received.ShareID, "", "", "");
            Assert.True(more.Result);
            Assert.Equal("\\Team", more.ObjValue.ObjPath);
            Assert.Equal(6.5, more.ObjValue.permissionID);
            Assert.Equal(2, APIUtil.Instance.APIGetShareMoreInfo(received.ShareID + 100, "", "", "").status);
        }

        [Fact]
        public void DropBoxIsListedUnderItsParentAndTakesUploads()
        {
            LogOnWithFile("alice", "secret1", "Inbox", "readme.txt", "r");
            long aliceID = WellaNoSystem.Instance.Customer.CustomerID;

            FuncResult<string> created = CloudApiFixture.Call(new APICreateFileDropBox("\\Inbox"));
            Assert.True(created.Result);
            Assert.False(string.IsNullOrEmpty(created.ObjValue));
            FuncResult<string> onFile = CloudApiFixture.Call(new APICreateFileDropBox("\\Inbox\\readme.txt"));
            Assert.False(onFile.Result);
            Assert.Equal(2, onFile.status);

            DropBoxPathInfo box = Assert.Single(CloudApiFixture.Call(new APIGetDropBoxPathList("\\", aliceID)).ObjValue, b => b.DropBoxPath == "\\Inbox");
            Assert.Equal(aliceID, box.CusID);
            Assert.Equal(1, box.DrobBoxSubFilesCount);
            Assert.Equal(created.ObjValue, box.DropBoxURL);

            // An upload into the drop box lands in its folder.
            using (HttpClient client = new HttpClient())
            {
                string url = _api.Url + APIURLsPool.API_Uploadtodropbox + "?sesID=" + WellaNoSystem.Instance.SessionID + "&dropboxID=" + box.DropBoxID + "&fileName=up.txt&Subfolder=";
                Assert.Contains("RETURN_STATUS=0", client.PostAsync(url, new ByteArrayContent(Encoding.UTF8.GetBytes("up"))).Result.Content.ReadAsStringAsync().Result);
            }
            Assert.Equal(2, CloudApiFixture.Call(new APIGetFolderDetail("\\Inbox")).ObjValue.SubFilesCount);
        }

        [Fact]
        public void ContactGroupsAndTheirContactsComeFromTheAddressBook()
        {
            // A server of its own, whose account has an address book (kept by hand in accounts.json).
            string dataRoot = Path.Combine(Path.GetTempPath(), "ApiLibraryTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataRoot);
            File.WriteAllText(Path.Combine(dataRoot, "accounts.json"), "[{\"CustomerID\":1001,\"Username\":\"dora\",\"Password\":\"pw\",\"Email\":\"dora@example.test\","
                + "\"Contacts\":{\"Work\":[\"ann@example.test\",\"ben@example.test\"],\"Family\":[]}}]");
            Microsoft.AspNetCore.Builder.WebApplication app = CloudApi.CloudApiServer.Start("http://127.0.0.1:0", dataRoot);
            try
            {
                CloudApiFixture.UseHost(System.Linq.Enumerable.First(app.Urls));
                Assert.True(LogOn("dora", "pw", "dev1").Result);
                List<ContactGroupInfo> groups = CloudApiFixture.Call(new APIGetContactsGroup()).ObjValue;
                Assert.Equal(new[] { "Family", "Work" }, groups.ConvertAll(g => g.GroupName));
                List<ContactInfo> work = CloudApiFixture.Call(new APIGetContactsByGroup(groups[1].GroupID)).ObjValue;
                Assert.Equal(new[] { "ann@example.test", "ben@example.test" }, work.ConvertAll(c => c.Email));
                Assert.Null(CloudApiFixture.Call(new APIGetContactsByGroup(groups[0].GroupID)).ObjValue);
            }
            finally
            {
                app.StopAsync().GetAwaiter().GetResult();
                Directory.Delete(dataRoot, true);
            }
        }

        [Fact]
        public void LogOnGivesTheServersStatusAndSetsTheSession()
        {
            FuncResult<bool> wrong = LogOn("alice", "nope", "dev1");
            Assert.False(wrong.Result);
            Assert.Equal(2, wrong.status);
            Assert.Equal("Invalid user name or password.", wrong.Description);

            // Two-factor account from a new device: signed in, but the device check page is due.
            FuncResult<bool> check = LogOn("tfa", "secret2", "devNew");
            Assert.True(check.Result);
            Assert.Equal(69, check.status);
            Assert.True(WellaNoSystem.Instance.NeedAuthentication);
            Assert.StartsWith(_api.Url + "/secure/mobiletfactorauthentication.aspx?sesID=" + WellaNoSystem.Instance.SessionID + "&DeviceID=devNew", WellaNoSystem.Instance.Customer.URL);
            Assert.Equal(1, CloudApiFixture.Await<bool>(cb => APIUtil.Instance.APIGetCustomerInfo(cb)).status);

            FuncResult<bool> ok = LogOn("alice", "secret1", "dev1");
            Assert.True(ok.Result);
            Assert.Equal(0, ok.status);
            Assert.False(WellaNoSystem.Instance.NeedAuthentication);
            Assert.True(CloudApiFixture.Await<bool>(cb => APIUtil.Instance.APIGetCustomerInfo(cb)).Result);
            Assert.Equal("alice@example.test", WellaNoSystem.Instance.Customer.EmailAddress);
            Assert.True(CloudApiFixture.Await<bool>(cb => APIUtil.Instance.APILogOff(cb)).Result);
            Assert.Equal(1, CloudApiFixture.Await<AccountBalance>(cb => APIUtil.Instance.APIGetAccountBalance(cb)).status);

            // No server: -3, which the client retries on.
            CloudApiFixture.UseHost("http://127.0.0.1:9");
            Assert.Equal(-3, LogOn("alice", "secret1", "dev1").status);
        }

        [Fact]
        public void DeviceKeepsItsAccessCode()
        {
            FuncResult<DeviceAuthCodeInfo> first = CloudApiFixture.Await<DeviceAuthCodeInfo>(cb => APIUtil.Instance.ThreadAPIGetDeviceAuthCode("machine-1", "PC1", "", "", cb));
            Assert.True(first.Result);
            Assert.Matches("^[0-9]{9}$", first.ObjValue.AuthCodeID);
            Assert.Equal(first.ObjValue.AuthCodeID, CloudApiFixture.Await<DeviceAuthCodeInfo>(cb => APIUtil.Instance.ThreadAPIGetDeviceAuthCode("machine-1", "PC1", "", "", cb)).ObjValue.AuthCodeID);
            Assert.NotEqual(first.ObjValue.AuthCodeID, CloudApiFixture.Await<DeviceAuthCodeInfo>(cb => APIUtil.Instance.ThreadAPIGetDeviceAuthCode("machine-2", "PC2", "", "", cb)).ObjValue.AuthCodeID);
        }
    }
}
