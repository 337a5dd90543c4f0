using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using SharedUI;
using TALRORO.Common.Share;
using Xunit;

namespace TeamAnywhere.Tests
{
    public class OptionsTests
    {
        private static CheckBox ShowGeneralPage(out OptionWindow window)
        {
            window = new OptionWindow(1);
            window.Show();
            Dispatcher.UIThread.RunJobs();
            GeneralUserControl page = Assert.IsType<GeneralUserControl>(window.FindControl<Border>("Container").Child);
            return page.FindControl<CheckBox>("cbSleep");
        }

        [AvaloniaFact]
        public void AGeneralSettingIsKeptAfterARestart()
        {
            CheckBox cbSleep = ShowGeneralPage(out OptionWindow window);
            Assert.False(cbSleep.IsChecked);
            cbSleep.IsChecked = true;
            cbSleep.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            window.Close();

            // A new start reads the settings from disk again.
            AppDataPath.Instance.AssemName = AppDataPath.Instance.AssemName;
            cbSleep = ShowGeneralPage(out window);
            Assert.True(AppDataPath.Instance.Setting.PreventSleep);
            Assert.True(cbSleep.IsChecked);

            cbSleep.IsChecked = false;
            cbSleep.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            window.Close();
        }
    }
}
