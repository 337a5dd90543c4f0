using System;
using System.Net.Http;
using System.Threading.Tasks;
using TALRORO.APILibrary.API;
using TALRORO.Common;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;
using Xunit;

namespace ApiLibrary.Tests
{
    /// <summary>Sign-up, log-on, the device check and log-off against the stand-in.</summary>
    public class AccountTests : IClassFixture<CloudApiFixture>
    {
        private readonly CloudApiFixture _api;

        public AccountTests(CloudApiFixture api)
        {
            _api = api;
            CloudApiFixture.UseHost(api.Url);
        }

        [Fact]
        public void SignUpThenLogOnReadsProfileAndLogOffEndsTheSession()
        {
            string[] keys = APISignup.GenerateSignupUniqueIDandSecureKey();
            FuncResult<bool> signup = CloudApiFixture.Call(new APISignup("carol", "pw-carol", "carol@example.test", keys[1], keys[0]));
            Assert.True(signup.Result);
            Assert.Equal("NoNeedConfirm", signup.Description);

            Assert.Equal("0", _api.Logon("carol", "pw-carol", "dev1"));
            FuncResult<bool> info = CloudApiFixture.Call(new APIGetCustomerInfo());
            Assert.True(info.Result);
            Assert.Equal("carol", WellaNoSystem.Instance.Customer.Username);
            Assert.Equal("carol@example.test", WellaNoSystem.Instance.Customer.EmailAddress);

            FuncResult<AccountBalance> balance = CloudApiFixture.Call(new APIGetAccountBalance(true));
            Assert.True(balance.Result);
            Assert.True(balance.ObjValue.Maxspace > 0);
            Assert.Equal(0, balance.ObjValue.FileSpaceUsed);

            Assert.True(CloudApiFixture.Call(new APILogOff()).Result);
            FuncResult<bool> after = CloudApiFixture.Call(new APIGetCustomerInfo());
            Assert.False(after.Result);
            Assert.Equal(1, after.status);
            Assert.Equal(DictUtil.GetResource("API.NotLogOn"), after.Description);
        }

        [Fact]
        public void WrongPasswordAndRefusedSignUpsGiveTheServersStatus()
        {
            Assert.Equal("2", _api.Logon("alice", "not-the-password", "dev1"));

            string[] keys = APISignup.GenerateSignupUniqueIDandSecureKey();
            FuncResult<bool> taken = CloudApiFixture.Call(new APISignup("alice", "x", "other@example.test", keys[1], keys[0]));
            Assert.False(taken.Result);
            Assert.Equal(2, taken.status);
            Assert.Equal("The user name is already taken.", taken.Description);

            FuncResult<bool> forged = CloudApiFixture.Call(new APISignup("dave", "x", "dave@example.test", "not-the-key", keys[0]));
            Assert.False(forged.Result);
            Assert.Equal(4, forged.status);
        }

        [Fact]
        public async Task DeviceCheckHoldsTheSessionUntilTheDeviceIsApproved()
        {
            Assert.Equal("69", _api.Logon("tfa", "secret2", "devA"));
            string sesID = WellaNoSystem.Instance.SessionID;

            FuncResult<bool> pending = CloudApiFixture.Call(new APIVerifyDevice(sesID, "devA"));
            Assert.False(pending.Result);
            Assert.Equal(2, pending.status);
            Assert.Equal(DictUtil.GetResource("API.VerifyDeviceStatusCode2"), pending.Description);
            Assert.Equal(1, CloudApiFixture.Call(new APIGetCustomerInfo()).status);

            // The page the client's web view shows; its form approves the device.
            using (HttpClient client = new HttpClient())
            {
                HttpResponseMessage response = await client.PostAsync($"{_api.Url}/secure/mobiletfactorauthentication.aspx?sesID={sesID}&DeviceID=devA", null);
                string page = await response.Content.ReadAsStringAsync();
                Assert.Contains("PassedTFactAuthentication|" + sesID, page);
            }

            Assert.True(CloudApiFixture.Call(new APIVerifyDevice(sesID, "devA")).Result);
            Assert.True(CloudApiFixture.Call(new APIGetCustomerInfo()).Result);
            Assert.Equal("0", _api.Logon("tfa", "secret2", "devA"));
        }
    }
}
