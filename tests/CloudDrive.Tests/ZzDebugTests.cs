using System;
using System.Linq;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.MainUI.Search;
using Xunit;
namespace CloudDrive.Tests
{
    public class ZzDebugTests
    {
        [AvaloniaFact]
        public void Dbg()
        {
            CloudApiStandIn.Start();
            Singleton<APIUtil>.Instance.Logon("demo", "demo123");
            var w = new SearchWindow(); w.Show();
            for (int i = 0; i < 40; i++) { Dispatcher.UIThread.RunJobs(); Thread.Sleep(25); }
            var f = typeof(SearchWindow).GetField("bFinishedInitUI", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            string s = "init=" + f.GetValue(w) + " path=" + w.FindControl<TextBox>("textBlock_searchPath").Text;
            w.FindControl<Button>("btnSearch").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            for (int i = 0; i < 40; i++) { Dispatcher.UIThread.RunJobs(); Thread.Sleep(25); }
            s += " owned=" + string.Join(",", w.OwnedWindows.Select(x => x.GetType().Name)) + " err=" + w.FindControl<TextBlock>("errorSearchCriteriaTextBlock").Text;
            Assert.Fail(s);
        }
    }
}
