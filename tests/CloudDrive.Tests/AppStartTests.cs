using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using TALRORO.DriveMapping;
using Xunit;

namespace CloudDrive.Tests
{
    public class AppStartTests
    {
        [AvaloniaFact]
        public void FirstStartShowsTheIntroductionAndLaterStartsTheLogOnWindow()
        {
            var app = (MainUI.App)Application.Current;

            var first = new ClassicDesktopStyleApplicationLifetime();
            app.ApplicationLifetime = first;
            app.OnFrameworkInitializationCompleted();
            Assert.IsType<Introduction>(first.MainWindow);

            var next = new ClassicDesktopStyleApplicationLifetime();
            app.ApplicationLifetime = next;
            app.OnFrameworkInitializationCompleted();
            Assert.IsType<Logon>(next.MainWindow);
        }
    }
}
