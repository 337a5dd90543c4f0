using System;
using System.IO;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using CommonRemoteControl;
using PlatformAbstraction;
using TALRORO.Common;
using TALRORO.Common.Share;
using TALRORO.Common.Util;

namespace OBTARIO.SharedUI
{
    /// <summary>
    /// The remote-control client (TALROROTeamAnywhere): loads this OS's platform assembly, starts the
    /// log and shows OBTARIO.SharedUI.MainUI.MainWindow. AuthCode is this device's ID once the server
    /// has given it (LocalDeviceInfoControl.OnDeviceAuthCode); webRTCModel is created then.
    /// </summary>
    public partial class App : Application
    {
        public static string AuthCode;

        /// <summary>The host side (signalling and sessions), started by MainWindow once AuthCode is known.</summary>
        public static WebRTCModel webRTCModel;

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            PlatformManager.Initialize(PlatformManager.PlatformAssemblyName);
            // The account API (and signalling) host: the "host" setting (environment WELLANO_HOST,
            // e.g. http://127.0.0.1:5080), else the product's own.
            WellaNoSystem.Instance.StartApp("", DictUtil.GetValueWithDefault("host", "www.wellano.com"), "", "", true, true);
            string logRoot = Path.Combine(AppDataPath.Instance.DataFolder, "UILog");
            Directory.CreateDirectory(logRoot);
            LogUtil.SetLogRoot(logRoot);
            LogUtil.IsEnabled = true;
            LogUtil.Start();
            LogUtil.LogInfo($"{DateTime.Now} - TALROROTeamAnywhere start");

            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.MainWindow = new MainUI.MainWindow();
            }
            base.OnFrameworkInitializationCompleted();
        }
    }
}
