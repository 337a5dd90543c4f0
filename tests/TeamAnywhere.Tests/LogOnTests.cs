using System.Threading;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using OBTARIO.SharedUI.MainUI;
using SharedUI.ViewModels;
using TALRORO.Common;
using TALRORO.Common.Share;
using Xunit;

namespace TeamAnywhere.Tests
{
    public class LogOnTests
    {
        /// <summary>Runs a log-on of LoginViewModel and waits for what it reports.</summary>
        private static (bool result, string msg, int status) Login(LoginViewModel model, string username, string password)
        {
            (bool, string, int) reported = (false, null, int.MinValue);
            using ManualResetEvent done = new ManualResetEvent(false);
            model.OnLogin += (r, m, s) =>
            {
                reported = (r, m, s);
                done.Set();
            };
            model.Login(username, password);
            Assert.True(done.WaitOne(20000), "OnLogin was not called");
            return reported;
        }

        [AvaloniaFact]
        public void TheStartOpensTheMainWindowWithTheLogOnLink()
        {
            // No account saved by an earlier test signs in again at start.
            AppDataPath.Instance.Conf.PasswordCameraFTP = "";
            var lifetime = new ClassicDesktopStyleApplicationLifetime();
            new OBTARIO.SharedUI.App { ApplicationLifetime = lifetime }.OnFrameworkInitializationCompleted();

            MainWindow window = Assert.IsType<MainWindow>(lifetime.MainWindow);
            MainWindowViewModel model = Assert.IsType<MainWindowViewModel>(window.DataContext);
            Assert.True(model.LoginVisible);
            Assert.False(model.WelcomeVisible);
        }

        [AvaloniaFact]
        public void LogOnKeepsTheAccountAndLogOffForgetsThePassword()
        {
            LoginViewModel model = new LoginViewModel();
            var reported = Login(model, "demo", "demo123");

            Assert.Equal((true, "", 0), reported);
            Assert.Equal("demo", WellaNoSystem.Instance.Customer.Username);
            Assert.Equal("demo", AppDataPath.Instance.Conf.UsernameCameraFTP);
            Assert.Equal("demo123", AppDataPath.Instance.DecryptPassword(AppDataPath.Instance.Conf.PasswordCameraFTP));

            model.LogOff();
            SpinWait.SpinUntil(() => WellaNoSystem.Instance.Customer == null, 20000);
            Assert.Null(WellaNoSystem.Instance.SessionID);
            Assert.Equal("", AppDataPath.Instance.Conf.PasswordCameraFTP);
        }

        /// <summary>
        /// A refused log-on hands on the server's message and status and keeps nothing; status 69
        /// (two-factor) is a success whose status the main window turns into the authentication window.
        /// </summary>
        [AvaloniaTheory]
        [InlineData("demo", "wrong", false, "Invalid user name or password.", 2)]
        [InlineData("tfa", "secret2", true, "", 69)]
        public void LogOnHandsOnTheServersStatus(string username, string password, bool result, string msg, int status)
        {
            AppDataPath.Instance.Conf.PasswordCameraFTP = "";
            var reported = Login(new LoginViewModel(), username, password);

            Assert.Equal((result, msg, status), reported);
            Assert.Equal(result, AppDataPath.Instance.Conf.PasswordCameraFTP != "");
        }

        [AvaloniaFact]
        public void AnUnreachableServerGivesStatusMinus3()
        {
            string host = WellaNoSystem.Instance.Host;
            // A port of this machine that nothing listens on.
            WellaNoSystem.Instance.Host = "http://127.0.0.1:9";
            try
            {
                var reported = Login(new LoginViewModel(), "demo", "demo123");
                Assert.False(reported.result);
                Assert.Equal(-3, reported.status);
            }
            finally
            {
                WellaNoSystem.Instance.Host = host;
            }
        }

        [AvaloniaFact]
        public void SignUpTakesAnAddressWithALongTopLevelDomain()
        {
            Assert.Equal("", new LoginViewModel().CheckSignUpInfo("bob", "bob@example.info", "secret", "secret"));
        }
    }
}
