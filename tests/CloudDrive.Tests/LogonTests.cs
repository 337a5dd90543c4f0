using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using Xunit;

namespace CloudDrive.Tests
{
    /// <summary>The drive client's log-on (APIUtil.Logon) against the cloud API stand-in.</summary>
    public class LogonTests
    {
        public LogonTests()
        {
            CloudApiStandIn.Start();
        }

        [Fact]
        public void TheRightPasswordOpensASessionForTheCustomer()
        {
            var result = Singleton<APIUtil>.Instance.Logon("demo", "demo123");

            Assert.True(result.Result);
            Assert.Equal(0, result.StatusCode);
            Assert.False(string.IsNullOrEmpty(Singleton<WebDAVSystem>.Instance.SessionID));
            Assert.Equal("demo", Singleton<WebDAVSystem>.Instance.CurrentCustomer.Username);
        }

        [Fact]
        public void AWrongPasswordGivesTheServersStatusAndText()
        {
            var result = Singleton<APIUtil>.Instance.Logon("demo", "wrong");

            Assert.False(result.Result);
            Assert.NotEqual(0, result.StatusCode);
            Assert.False(string.IsNullOrEmpty(result.Description));
        }

        [Fact]
        public void AnUncheckedDeviceGetsTheTwoFactorPage()
        {
            var result = Singleton<APIUtil>.Instance.Logon("tfa", "tfa123");

            Assert.True(result.Result);
            Assert.Equal(69, result.StatusCode);
            Assert.Contains("/secure/mobiletfactorauthentication.aspx?sesID=", result.Description);
        }
    }
}
