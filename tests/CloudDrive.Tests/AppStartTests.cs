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
            // Two starts of the program's App on the same settings folder, each with its own lifetime.
            var first = new ClassicDesktopStyleApplicationLifetime();
            new MainUI.App { ApplicationLifetime = first }.OnFrameworkInitializationCompleted();
            Assert.IsType<Introduction>(first.MainWindow);

            var next = new ClassicDesktopStyleApplicationLifetime();
            new MainUI.App { ApplicationLifetime = next }.OnFrameworkInitializationCompleted();
            Assert.IsType<Logon>(next.MainWindow);
        }
    }
}
