using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BusinessLogic.BKService;
using TALRORO.Common.Share;
using TALRORO.Common.Util.Windows;
using Xunit;

namespace Remote.Tests
{
    /// <summary>
    /// The monitor's rule: the app it started is started again after it exits, until StopMonitor;
    /// StopApp ends it. The app is a small script placed where the monitor looks (install folder/AssemName).
    /// </summary>
    public class ProcessMonitorTests
    {
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 50 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        [Fact]
        public void RunAsServiceIsReadFromTheSettingsOfTheAppNamed()
        {
            string appName = "RemoteTestsSettings" + Guid.NewGuid().ToString("N");
            AppDataPath.Instance.AssemName = appName;
            try
            {
                Assert.False(AppDataPath.Instance.Setting.RunAsService);
                AppDataPath.Instance.Setting.RunAsService = true;
                AppDataPath.Instance.SaveSetting();

                // As the service does: another program's settings first, then the watched app's.
                AppDataPath.Instance.AssemName = "OBTARIOService";
                _ = AppDataPath.Instance.Setting;
                AppDataPath.Instance.AssemName = appName;
                Assert.True(AppDataPath.Instance.Setting.RunAsService);
            }
            finally
            {
                Directory.Delete(AppDataPath.Instance.DataFolder, true);
            }
        }

        [Fact]
        public void ExitedAppIsStartedAgainUntilMonitoringStops()
        {
            if (OperatingSystem.IsWindows())
            {
                return;
            }
            string appName = "RemoteTestsApp";
            string appPath = Path.Combine(AppContext.BaseDirectory, appName);
            File.WriteAllText(appPath, "#!/bin/sh\nexec sleep 60\n");
            File.SetUnixFileMode(appPath, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            AppDataPath.Instance.AssemName = appName;
            ProcessMonitor monitor = ProcessMonitor.Instance;
            monitor.CheckInterval = 100;
            try
            {
                monitor.StartApp();
                int firstPid = LaunchProcess.ProcessId;
                Assert.True(monitor.IsAppRunning());

                Process.GetProcessById(firstPid).Kill();
                Assert.True(WaitFor(() => LaunchProcess.ProcessId != firstPid && monitor.IsAppRunning()));

                monitor.StopMonitor();
                int secondPid = LaunchProcess.ProcessId;
                Process.GetProcessById(secondPid).Kill();
                Thread.Sleep(500);
                Assert.Equal(secondPid, LaunchProcess.ProcessId);
                Assert.False(monitor.IsAppRunning());

                monitor.StartApp();
                int thirdPid = LaunchProcess.ProcessId;
                monitor.StopMonitor();
                monitor.StopApp();
                Assert.False(monitor.IsAppRunning());
                Assert.True(WaitFor(() => { try { return Process.GetProcessById(thirdPid).HasExited; } catch (ArgumentException) { return true; } }));
            }
            finally
            {
                monitor.StopMonitor();
                monitor.StopApp();
            }
        }
    }
}
