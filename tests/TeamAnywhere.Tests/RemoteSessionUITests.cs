using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using BusinessLogic.WebRTC;
using BusinessLogic.WebRTC.VideoSources;
using OBTARIO.SharedUI;
using PlatformAbstraction;
using SharedUI;
using SharedUI.Model;
using SharedUI.ViewModels;
using TALRORO.Common.Share;
using TALRORO.Common.WebRTC;
using TALRORO.Common.WebRTC.SignalRConnHub;
using Xunit;

namespace TeamAnywhere.Tests
{
    /// <summary>
    /// The device side of a remote session as the program joins it: the main window registers this
    /// device with the hub (served by the cloud API stand-in), and a viewer checks its ID and password.
    /// </summary>
    public class RemoteSessionUITests
    {
        private static void Until(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(100);
            }
            Assert.True(done());
        }

        [AvaloniaFact]
        public void AWrongPasswordIsRefusedAndAnAcceptedViewerGetsAPermissionWindow()
        {
            var opened = new List<Window>();
            Window.WindowOpenedEvent.AddClassHandler<Window>((w, e) => opened.Add(w));
            var lifetime = new ClassicDesktopStyleApplicationLifetime();
            new App { ApplicationLifetime = lifetime }.OnFrameworkInitializationCompleted();
            lifetime.MainWindow.Show();
            Until(() => App.webRTCModel != null && App.webRTCModel.IsConnect);
            string deviceID = App.AuthCode.Replace(" ", string.Empty);
            string password = AppDataPath.Instance.DecryptPassword(AppDataPath.Instance.Setting.AuthCodePassword);

            var answers = new List<string>();
            bool registered = false;
            var viewer = new OBTARIOWebRTCServerSignalR("camera", new string[1], new List<WebRTCServerSignalR.CameraSource> { new() { ID = "444555666" } }, true, "tests");
            viewer.Registed += (ok, ids) => registered = ok;
            viewer.GotRemoteIDOnline += (code, pwd, action, msg) => { lock (answers) answers.Add(msg); };
            try
            {
                Until(() => registered);
                viewer.VerifyOBTARIOAuthCode(deviceID, password + "x", CheckDeviceIDAction.Connect);
                Until(() => { lock (answers) return answers.Contains("password error"); });
                Dispatcher.UIThread.RunJobs();
                Assert.DoesNotContain(opened, w => w is SessionPermissionWindow);

                viewer.VerifyOBTARIOAuthCode(deviceID, password, CheckDeviceIDAction.Connect);
                Until(() => { lock (answers) return answers.Contains("success"); });
                Until(() => opened.OfType<SessionPermissionWindow>().Count() == 1);

                // Disconnect before the data channel opened: the window closes and the session is dropped.
                var session = opened.OfType<SessionPermissionWindow>().Single();
                string tokenID = session.GetTokenID();
                Assert.NotNull(TokenManager.Instance.GetTokenID(tokenID));
                session.FindControl<Button>("disconnectButton").RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
                Until(() => TokenManager.Instance.GetTokenID(tokenID) == null);
            }
            finally
            {
                viewer.Dispose();
                foreach (var w in opened.ToList())
                    w.Close();
            }
        }

        [AvaloniaFact]
        public void PickingAScreenSwitchesTheSessionToIt()
        {
            PlatformManager.Initialize(PlatformManager.PlatformAssemblyName);
            // Screen 1 as the start's first load (FristLoad) lists it, before any refresh (the headless tests have no display to scan).
            SourceViewShareHelper.Instance.RemoteDesktopList.Add(new RemoteItem { ID = 0, Name = "Screen 1", sourceViewType = VideoSrcType.DESKTOP });
            var switched = new List<(int, VideoSrcType)>();
            var window = new SessionPermissionWindow(new Token { TokenID = "screen-test", RemotePcName = "viewer" }, new Permission(), new SessionPermissionWindowProperties());
            window.ChangeVideoSource = (tokenID, hwnd, type, name, permission) => switched.Add((hwnd, type));
            try
            {
                window.Show();
                Dispatcher.UIThread.RunJobs();
                window.ChangeVideosourceFromView(0);
                Assert.Equal((0, VideoSrcType.Screen), Assert.Single(switched));
            }
            finally
            {
                window.Close();
                SourceViewShareHelper.Instance.RemoteDesktopList.Clear();
            }
        }
    }
}
