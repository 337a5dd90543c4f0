/*
 * Sets up logging and system constants the first time it runs, then chooses the first window to
 * show. Initialize loads the XAML and calls InitAppRunEnv. A static flag guards InitAppRunEnv so
 * that later calls do nothing. It builds the nested log folder, points the logger at it and starts
 * it, then configures the system singleton and the HTTP user agent. Once the framework is ready, a
 * desktop lifetime gets Introduction on the first launch and Logon after that.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using TALRORO.Common;
using TALRORO.Common.APIUtil;
using TALRORO.Common.Util;
using TALRORO.Common.WebDAV;
using TALRORO.DriveMapping;
using System;
using System.IO;

namespace MainUI;

public partial class App : Application
{
    /// <summary>
    /// Set to true only after the log service has started; from then on InitAppRunEnv skips its
    /// whole body.
    /// </summary>
    private static bool _appInitialized = false;
    public static void InitAppRunEnv()
    {
        if (!_appInitialized)
        {
            // Clears the shutdown flag on the system singleton before any other setup step.
            WellaNoSystem.Instance.IsShuttingDown = false;
            //Steps--------------------
            //1. Create Log Folder In ProgramData folder
            string logRoot = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            // This builds <CommonApplicationData>/WellaNo/CloudDrive/UILog one level at a time. On
            // Windows that is usually C:\ProgramData\WellaNo\CloudDrive\UILog.
            logRoot = Path.Combine(logRoot, "WellaNo");
            if (!Directory.Exists(logRoot))
            {
                Directory.CreateDirectory(logRoot);
            }
            logRoot = Path.Combine(logRoot, "CloudDrive");
            if (!Directory.Exists(logRoot))
            {
                Directory.CreateDirectory(logRoot);
            }
            logRoot = Path.Combine(logRoot, "UILog");
            if (!Directory.Exists(logRoot))
            {
                Directory.CreateDirectory(logRoot);
            }
            // The root and the enabled flag are both set before Start is called.
            LogUtil.SetLogRoot(logRoot);
            var isLogEnabled = true;
            LogUtil.IsEnabled = isLogEnabled;

            //2. Start Log service
            LogUtil.Start();

            // The flag is set before StartApp runs, so if StartApp throws, a later call will not
            // repeat any of this setup.
            _appInitialized = true;

            // *Write App Status Log
            LogUtil.LogInfo($"{DateTime.Now} - InitAppRunEnv start");

            //4. Init Sys constants
            WellaNoSystem.Instance.StartApp("", TALRORO.DriveMapping.Code.Config.StartHost, "YOUR_APP_ID", "10", TALRORO.DriveMapping.Code.Config.IsHttps, true);
            WellaNoSystem.Instance.SrcID = TALRORO.DriveMapping.Code.Config.Version;
            APIConfigBase.UserAgent = "WellaNo Cloud Drive" + APIConfigBase.UserAgentVersion;
        }
    }
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        InitAppRunEnv();
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // The settings path is switched to the WindowSSID set before any value is read, so the
            // first-login flag is read from and stored in that set.
            Singleton<WebDAVConfigHelper>.Instance.SwitchSettingPath(SSIDManager.WindowSSID);
            // A missing or empty IsFirstLogin marks the first launch. The value is written before
            // Introduction is created, so every later launch opens Logon.
            string strFirstLogin = WebDAVConfigHelper.Singleleton.GetValue("IsFirstLogin");
            if (string.IsNullOrEmpty(strFirstLogin))
            {
                WebDAVConfigHelper.Singleleton.SetValue("IsFirstLogin", "false");
                desktop.MainWindow = new Introduction();
            }
            else
            {
                desktop.MainWindow = new Logon();
            }
        }
        // The base call comes after MainWindow is assigned.
        base.OnFrameworkInitializationCompleted();
    }
}
