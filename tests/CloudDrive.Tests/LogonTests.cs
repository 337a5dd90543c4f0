using System.Linq;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.MainUI;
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

        [AvaloniaFact]
        public void ASecondLogOnUsesTheNewSessionAfterTheMapDialogMadeAFolder()
        {
            Assert.True(Singleton<APIUtil>.Instance.Logon("demo", "demo123").Result);
            // The map dialog opened on the storage root creates a folder there.
            var dialog = new SelectServerPathDialog("\\");
            dialog.Show();
            Dispatcher.UIThread.RunJobs();
            TreeViewWithIcons storage = dialog.FindControl<TreeView>("treeView").ItemsSource.Cast<TreeViewWithIcons>().First();
            Pump(() => !storage.HasChildren);
            dialog.FindControl<TreeView>("treeView").SelectedItem = storage;
            dialog.FindControl<Button>("tbNewFolder").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            TextBlock path = dialog.FindControl<TextBlock>("textBlockPath");
            Pump(() => path.Text != "\\");
            dialog.Close();

            Singleton<APIUtil>.Instance.LogOff(Singleton<WebDAVSystem>.Instance.SessionID);
            Assert.True(Singleton<APIUtil>.Instance.Logon("demo", "demo123").Result);
            var folder = Singleton<APIUtil>.Instance.GetFolderDetail(path.Text);

            Assert.Equal(0, folder.status);
            Assert.True(folder.Result);
        }

        [AvaloniaFact]
        public void ANewFolderRenamedAfterAnotherFolderWasOpenedIsTheOneRenamed()
        {
            Assert.True(Singleton<APIUtil>.Instance.Logon("demo", "demo123").Result);
            string id = System.Guid.NewGuid().ToString("N").Substring(0, 6);
            Assert.True(Singleton<APIUtil>.Instance.APICreateFolder("", "Other " + id).Result);
            var dialog = new SelectServerPathDialog("\\");
            dialog.Show();
            Dispatcher.UIThread.RunJobs();
            TreeView tree = dialog.FindControl<TreeView>("treeView");
            TreeViewWithIcons storage = tree.ItemsSource.Cast<TreeViewWithIcons>().First();
            Pump(() => storage.Items.Any(n => n.HeaderText == "Other " + id));
            tree.SelectedItem = storage;
            dialog.FindControl<Button>("tbNewFolder").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            TextBlock path = dialog.FindControl<TextBlock>("textBlockPath");
            Pump(() => path.Text != "\\");
            string created = path.Text;
            TreeViewWithIcons other = storage.Items.First(n => n.HeaderText == "Other " + id);

            other.IsExpanded = true;
            Pump(() => other.IsInit);
            TreeViewWithIcons newFolder = storage.Items.Last();
            newFolder.HeaderText = "Renamed " + id;
            newFolder.FinishEditing();
            Pump(() => path.Text.EndsWith("Renamed " + id));
            dialog.Close();

            Assert.True(Singleton<APIUtil>.Instance.GetFolderDetail("\\Renamed " + id).Result);
            Assert.False(Singleton<APIUtil>.Instance.GetFolderDetail(created).Result);
            Assert.True(Singleton<APIUtil>.Instance.GetFolderDetail("\\Other " + id).Result);
        }

        internal static void Pump(System.Func<bool> done)
        {
            for (int i = 0; i < 600 && !done(); i++)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(25);
            }
            Assert.True(done());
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
