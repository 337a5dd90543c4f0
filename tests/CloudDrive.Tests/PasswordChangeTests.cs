using System;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using TALRORO.APILibrary.API;
using TALRORO.Common;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Options;
using TALRORO.DriveMapping.Resources;
using Xunit;

namespace CloudDrive.Tests
{
    /// <summary>The Change Password tab against the cloud API stand-in, each test on an account of its own.</summary>
    [Collection("Options")]
    public class PasswordChangeTests
    {
        private readonly string _user = "pw" + Guid.NewGuid().ToString("N").Substring(0, 10);

        public PasswordChangeTests()
        {
            CloudApiStandIn.Start();
            string[] keys = APISignup.GenerateSignupUniqueIDandSecureKey();
            var signup = new APISignup(_user, "old-pass1", _user + "@example.test", keys[1], keys[0]);
            var done = new ManualResetEvent(false);
            signup.ActionCallback += r => done.Set();
            signup.SendRequestToServer();
            done.WaitOne(10000);
            Assert.True(Singleton<APIUtil>.Instance.Logon(_user, "old-pass1").Result);
        }

        private string Save(string current, string newPassword, string confirm)
        {
            OptionWindow window = OptionsPages.Open(2);
            var page = (ChangePassword)window.FindControl<Border>("Container").Child;
            page.FindControl<TextBox>("sourcePSWTextBox").Text = current;
            page.FindControl<TextBox>("updatePSWTextBox").Text = newPassword;
            page.FindControl<TextBox>("confirmPSWTextBox").Text = confirm;
            string message = OptionsPages.Answer(window, () => OptionsPages.Click(page, "btnSaveChange"));
            window.Close();
            return message;
        }

        [AvaloniaFact]
        public void AConfirmationThatDiffersIsRefusedBeforeTheServerIsAsked()
        {
            Assert.Equal(TextResx.ChangePWDNotMatch, Save("old-pass1", "new-pass2", "new-pass3"));
            Assert.True(Singleton<APIUtil>.Instance.Logon(_user, "old-pass1").Result);
        }

        [AvaloniaFact]
        public void AWrongCurrentPasswordGivesTheCodesMessageAndChangesNothing()
        {
            Assert.Equal(TextResx.ChangePWDCurPWDWrong, Save("not-it", "new-pass2", "new-pass2"));
            Assert.True(Singleton<APIUtil>.Instance.Logon(_user, "old-pass1").Result);
        }

        [AvaloniaFact]
        public void TheRightCurrentPasswordChangesItAndOnlyTheNewOneLogsOn()
        {
            Assert.Equal(TextResx.ChangePWDSuccess, Save("old-pass1", "new-pass2", "new-pass2"));

            Assert.Equal("new-pass2", WebDAVConfigHelper.Singleleton.GetValue("Password"));
            // A session that ends is renewed with the new password.
            Singleton<APIUtil>.Instance.LogOff(WellaNoSystem.Instance.SessionID);
            Assert.True(Singleton<APIUtil>.Instance.APIGetFolderDetail("\\").Result);
            Assert.False(Singleton<APIUtil>.Instance.Logon(_user, "old-pass1").Result);
            Assert.True(Singleton<APIUtil>.Instance.Logon(_user, "new-pass2").Result);
        }
    }
}
