using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Avalonia.Media.Imaging;

namespace PlatformAbstraction.Linux;

/// <summary>
/// Screens, audio devices, permissions and sleep on Linux. Linux asks no permission for screen,
/// microphone or accessibility, so those report granted. Sleep is held off with systemd-inhibit for
/// as long as PreventSleep's child process lives. Window lists, thumbnails and secure display have no
/// Linux side yet and return nothing.
/// </summary>
public class LinuxAppWindowManager : AppWindowManager
{
    private static Process _sleepInhibitor;
    private static readonly object _locker = new object();

    public override List<AppWindow> GetScreenWindows() => new List<AppWindow>();
    public override List<AppWindow> GetAppWindows(int processID) => new List<AppWindow>();
    public override Bitmap GetThumbnail(int srcType, int id) => null;
    public override string GetProcessName(int id)
    {
        try { return Process.GetProcessById(id).ProcessName; } catch (ArgumentException) { return string.Empty; }
    }
    public override bool GetWindowAsRect(IntPtr hwnd, out RECT rect) { rect = new RECT(); return false; }
    public override bool IsMinimized(IntPtr hwnd) => false;
    public override bool IsVisible(IntPtr hwnd) => false;
    public override void CaptureRestore(int id) { }

    /// <summary>The ALSA capture devices listed in /proc/asound/pcm ("cc-dd: id : name : capture 1").</summary>
    public override List<string> GetMicrophoneNames() => ReadPcmDevices("capture");
    public override List<string> GetSpeakerNames() => ReadPcmDevices("playback");

    private static List<string> ReadPcmDevices(string kind)
    {
        var names = new List<string>();
        if (File.Exists("/proc/asound/pcm"))
        {
            foreach (string line in File.ReadAllLines("/proc/asound/pcm"))
            {
                string[] parts = line.Split(':');
                if (parts.Length >= 3 && line.Contains(kind))
                    names.Add(parts[2].Trim());
            }
        }
        return names;
    }

    public override bool HasScreenRecordingPermission() => true;
    public override void OpenScreenRecording() { }
    public override void OpenSystemScreenRecording() { }
    /// <summary>3 = authorized, the value the callers take as granted (the macOS numbering).</summary>
    public override int HasMicrophonePermission() => 3;
    public override void OpenMicrophone() { }
    public override void RequestMicrophonePermission() { }
    public override bool CanAccessPath(string path) => Directory.Exists(path) || File.Exists(path);
    public override void OpenFilesAndFolderSetting() { }
    public override bool IsAccessibilityGranted() => true;
    public override void OpenAccessibilitySettings() { }

    public override void PreventSleep()
    {
        lock (_locker)
        {
            if (_sleepInhibitor != null && !_sleepInhibitor.HasExited)
                return;
            try
            {
                _sleepInhibitor = Process.Start(new ProcessStartInfo("systemd-inhibit",
                    $"--what=sleep:idle --who=TALROROTeamAnywhere --why=\"Remote sessions\" --mode=block sleep infinity")
                { UseShellExecute = false });
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // No systemd on this machine: nothing holds sleep off.
                _sleepInhibitor = null;
            }
        }
    }

    public override void AllowSleep()
    {
        lock (_locker)
        {
            if (_sleepInhibitor != null && !_sleepInhibitor.HasExited)
                _sleepInhibitor.Kill(true);
            _sleepInhibitor = null;
        }
    }

    public override void PreventDisplaySleep() => PreventSleep();
    public override void AllowDisplaySleep() => AllowSleep();
    public override bool IsScreenLocked() => false;
    public override bool IsDisplaySleeping(int id) => false;
    public override void LockOSScreen()
    {
        try { Process.Start(new ProcessStartInfo("loginctl", "lock-session") { UseShellExecute = false }); }
        catch (System.ComponentModel.Win32Exception) { }
    }

    public override void OpenSecureDisplay(string type, string tokenID, int hwnd, int count, object model) { }
    public override string GetOpenedSecureDisplay() => string.Empty;
    public override void CloseOpenedSecureDisplay(string displays) { }
    public override void CloseSecureDisplay() { }
}
