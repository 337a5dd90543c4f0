using System.Diagnostics;
using TALRORO.Common.Share;
using TALRORO.Common.Util;
using TALRORO.Common.Util.Windows;

namespace BusinessLogic.BKService;

/// <summary>
/// Keeps the remote-control program running for the service: StartApp starts
/// &lt;install folder&gt;/&lt;AppDataPath.AssemName&gt; in the user's session and then checks every
/// CheckInterval ms that it still runs, starting it again when it has exited. StopMonitor ends the
/// checks; StopApp ends the program.
/// </summary>
public class ProcessMonitor : Singleton<ProcessMonitor>
{
    private readonly object _locker = new object();
    private Timer _timer;
    private int _processId;

    public int CheckInterval { get; set; } = 3000;

    private string AppPath
    {
        get { return Path.Combine(FileSystemUtil.GetAppInstallationPath(), AppDataPath.Instance.AssemName + (OperatingSystem.IsWindows() ? ".exe" : "")); }
    }

    public void StartApp()
    {
        lock (_locker)
        {
            if (!IsAppRunning())
            {
                LaunchApp();
            }
            _timer ??= new Timer(_ => CheckApp(), null, CheckInterval, CheckInterval);
        }
    }

    public void StopMonitor()
    {
        lock (_locker)
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    public void StopApp()
    {
        lock (_locker)
        {
            if (IsAppRunning())
            {
                using (Process process = Process.GetProcessById(_processId))
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
                LogUtil.LogInfo($"App stopped, pid={_processId}");
            }
            _processId = 0;
        }
    }

    public bool IsAppRunning()
    {
        if (_processId == 0)
        {
            return false;
        }
        try
        {
            using (Process process = Process.GetProcessById(_processId))
            {
                return !process.HasExited;
            }
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    private void CheckApp()
    {
        lock (_locker)
        {
            if (_timer != null && !IsAppRunning())
            {
                LogUtil.LogInfo($"App is not running (pid={_processId}), starting it again");
                LaunchApp();
            }
        }
    }

    private void LaunchApp()
    {
        string appPath = AppPath;
        try
        {
            if (LaunchProcess.Launch(appPath, "", "user", "default"))
            {
                _processId = LaunchProcess.ProcessId;
                LogUtil.LogInfo($"App started: {appPath}, pid={_processId}");
            }
        }
        catch (Exception ex)
        {
            _processId = 0;
            LogUtil.LogError($"Unable to start {appPath}: {ex.Message}");
        }
    }
}
