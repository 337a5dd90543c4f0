using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using TALRORO.Common.Util;
using TALRORO.Common.WebDAV;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.Options;
using Xunit;

namespace CloudDrive.Tests
{
    /// <summary>The options tests log on and change the shared session and settings, so they run alone.</summary>
    [CollectionDefinition("Options", DisableParallelization = true)]
    public class OptionsCollection
    {
    }

    /// <summary>The options window (OptionWindow) and its System Preferences tab.</summary>
    [Collection("Options")]
    public class OptionsWindowTests
    {
        public OptionsWindowTests()
        {
            CloudApiStandIn.Start();
            Assert.True(Singleton<APIUtil>.Instance.Logon("demo", "demo123").Result);
        }

        [AvaloniaFact]
        public void EachTabHeaderShowsItsPage()
        {
            OptionWindow window = OptionsPages.Open(0);
            var shown = new List<string>();
            foreach (ControlTabHeaderButton header in window.FindControl<StackPanel>("spHeader").Children.Reverse())
            {
                header.IsSelected = true;
                shown.Add(window.FindControl<Border>("Container").Child.GetType().Name);
            }

            Assert.Equal(new[] { "Update", "EventLog", "GroupAccount", "ShellExtention", "AdvancedMapping", "SystemOptions", "Subscription", "ChangePassword", "AccountBalance", "MyProfile" }, shown);
        }

        [AvaloniaFact]
        public void SavedSystemOptionsAreReadAgainAfterARestartAndAutorunFollowsTheBox()
        {
            string autostart = Path.Combine(TestApp.ConfigHome, "autostart", "TALROROCloudDrive.desktop");
            // The settings file of this session, as the program's start picks it.
            WebDAVConfigHelper.Singleleton.SwitchSettingPath(SSIDManager.WindowSSID);
            OptionWindow window = OptionsPages.Open(4);
            SystemOptions page = (SystemOptions)window.FindControl<Border>("Container").Child;
            page.FindControl<CheckBox>("cbxEnableAutoRun").IsChecked = true;
            page.FindControl<CheckBox>("cbxAllowOfflineMode").IsChecked = true;
            page.FindControl<TextBox>("tbMaxCacheSize").Text = "2048";
            page.FindControl<TextBox>("tbCacheExpiredDays").Text = "7";
            OptionsPages.Answer(window, () => OptionsPages.Click(page, "btnSave"));
            window.Close();
            Assert.Contains("autorun", File.ReadAllText(autostart));

            // A new start reads the settings file again.
            WebDAVConfigHelper.Singleleton.SwitchSettingPath(SSIDManager.WindowSSID);
            window = OptionsPages.Open(4);
            page = (SystemOptions)window.FindControl<Border>("Container").Child;
            Assert.Equal("2048", page.FindControl<TextBox>("tbMaxCacheSize").Text);
            Assert.Equal("7", page.FindControl<TextBox>("tbCacheExpiredDays").Text);
            Assert.True(page.FindControl<CheckBox>("cbxAllowOfflineMode").IsChecked);

            page.FindControl<CheckBox>("cbxEnableAutoRun").IsChecked = false;
            OptionsPages.Answer(window, () => OptionsPages.Click(page, "btnSave"));
            window.Close();
            Assert.False(File.Exists(autostart));
        }
    }

    /// <summary>Opens option pages and answers the message boxes they show.</summary>
    internal static class OptionsPages
    {
        public static OptionWindow Open(int tab)
        {
            var window = new OptionWindow(tab);
            window.Show();
            Dispatcher.UIThread.RunJobs();
            return window;
        }

        public static void Click(Avalonia.Controls.Control page, string button)
        {
            page.FindControl<Button>(button).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>Runs act and waits until the first message box that owner shows; gives its text after closing it.</summary>
        public static string Answer(Window owner, Action act)
        {
            string text = null;
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
            timer.Tick += (s, e) =>
            {
                foreach (CustomMsgBox box in owner.OwnedWindows.OfType<CustomMsgBox>().ToList())
                {
                    text ??= box.GetLogicalDescendants().OfType<SelectableTextBlock>().First().Text;
                    box.Close();
                }
            };
            timer.Start();
            act();
            for (int i = 0; i < 600 && text == null; i++)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(25);
            }
            timer.Stop();
            return text;
        }
    }
}
