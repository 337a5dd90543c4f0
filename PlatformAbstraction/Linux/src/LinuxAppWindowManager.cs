using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace PlatformAbstraction.Linux;

/// <summary>
/// Screens, audio devices, permissions and sleep on Linux. Linux asks no permission for screen,
/// microphone or accessibility, so those report granted. Sleep is held off with systemd-inhibit for
/// as long as PreventSleep's child process lives. Screens and application windows are those of the X
/// display (libX11): one entry per X screen, and the named, mapped top-level windows. Secure display
/// has no Linux side yet and does nothing.
/// </summary>
public class LinuxAppWindowManager : AppWindowManager
{
    private static Process _sleepInhibitor;
    private static readonly object _locker = new object();

    public override List<AppWindow> GetScreenWindows()
    {
        List<AppWindow> screens = new List<AppWindow>();
        WithDisplay(display =>
        {
            for (int i = 0; i < XScreenCount(display); i++)
                screens.Add(new AppWindow { Id = i, Title = "Screen " + (i + 1) });
        });
        return screens;
    }

    /// <summary>The top-level windows with a name that are shown (processID is not told apart on X).</summary>
    public override List<AppWindow> GetAppWindows(int processID)
    {
        List<AppWindow> windows = new List<AppWindow>();
        WithDisplay(display =>
        {
            if (XQueryTree(display, XDefaultRootWindow(display), out _, out _, out IntPtr children, out uint count) == 0)
                return;
            for (int i = 0; i < count; i++)
            {
                IntPtr window = Marshal.ReadIntPtr(children, i * IntPtr.Size);
                if (!IsViewable(display, window) || XFetchName(display, window, out IntPtr name) == 0)
                    continue;
                string title = Marshal.PtrToStringUTF8(name);
                XFree(name);
                if (!string.IsNullOrEmpty(title))
                    windows.Add(new AppWindow { Id = (int)window, Title = title });
            }
            XFree(children);
        });
        return windows;
    }
    /// <summary>
    /// The picture of a screen (an id below the screen count, as GetScreenWindows numbers them) or of
    /// a window's area on its screen, read from the root window with XGetImage (ZPixmap, 32 bits a
    /// pixel in BGRX order on a 24-bit display; data at byte 16, bytes_per_line at 44 of the XImage).
    /// </summary>
    public override Bitmap GetThumbnail(int srcType, int id)
    {
        Bitmap picture = null;
        WithDisplay(display =>
        {
            bool isScreen = id >= 0 && id < XScreenCount(display);
            int screen = isScreen ? id : XDefaultScreen(display), width = XDisplayWidth(display, screen), height = XDisplayHeight(display, screen);
            RECT area = new RECT { Right = width, Bottom = height };
            if (!isScreen && !GetWindowAsRect((IntPtr)id, out area))
                return;
            int left = Math.Max(area.Left, 0), top = Math.Max(area.Top, 0);
            width = Math.Min(area.Right, width) - left;
            height = Math.Min(area.Bottom, height) - top;
            IntPtr image = width > 0 && height > 0 ? XGetImage(display, XRootWindow(display, screen), left, top, (uint)width, (uint)height, ~0UL, 2) : IntPtr.Zero;
            if (image == IntPtr.Zero)
                return;
            IntPtr data = Marshal.ReadIntPtr(image, 16);
            picture = new Bitmap(PixelFormat.Bgra8888, AlphaFormat.Opaque, data, new PixelSize(width, height), new Vector(96, 96), Marshal.ReadInt32(image, 44));
            XFree(data);
            XFree(image);
        });
        return picture;
    }
    public override string GetProcessName(int id)
    {
        try { return Process.GetProcessById(id).ProcessName; } catch (ArgumentException) { return string.Empty; }
    }
    /// <summary>The window's area on the root window: its size from XGetWindowAttributes (width, height at bytes 8, 12), its origin from XTranslateCoordinates.</summary>
    public override bool GetWindowAsRect(IntPtr hwnd, out RECT rect)
    {
        RECT area = new RECT();
        bool found = false;
        if (hwnd != IntPtr.Zero)
            WithDisplay(display =>
            {
                IntPtr attributes = Marshal.AllocHGlobal(256);
                try
                {
                    found = XGetWindowAttributes(display, hwnd, attributes) != 0
                        && XTranslateCoordinates(display, hwnd, XDefaultRootWindow(display), 0, 0, out area.Left, out area.Top, out _) != 0;
                    area.Right = area.Left + Marshal.ReadInt32(attributes, 8);
                    area.Bottom = area.Top + Marshal.ReadInt32(attributes, 12);
                }
                finally
                {
                    Marshal.FreeHGlobal(attributes);
                }
            });
        rect = area;
        return found;
    }
    public override bool IsMinimized(IntPtr hwnd) => false;
    public override bool IsVisible(IntPtr hwnd)
    {
        bool visible = false;
        WithDisplay(display => visible = IsViewable(display, hwnd));
        return visible;
    }

    private static void WithDisplay(Action<IntPtr> action)
    {
        IntPtr display = IntPtr.Zero;
        try
        {
            display = XOpenDisplay(IntPtr.Zero);
            if (display != IntPtr.Zero)
                action(display);
        }
        catch (DllNotFoundException)
        {
        }
        finally
        {
            if (display != IntPtr.Zero)
                XCloseDisplay(display);
        }
    }

    /// <summary>map_state (at byte 92 of XWindowAttributes on 64-bit) is IsViewable, 2.</summary>
    private static bool IsViewable(IntPtr display, IntPtr window)
    {
        IntPtr attributes = Marshal.AllocHGlobal(256);
        try
        {
            return XGetWindowAttributes(display, window, attributes) != 0 && Marshal.ReadInt32(attributes, 92) == 2;
        }
        finally
        {
            Marshal.FreeHGlobal(attributes);
        }
    }

    [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
    [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);
    [DllImport("libX11.so.6")] private static extern int XScreenCount(IntPtr display);
    [DllImport("libX11.so.6")] private static extern int XDefaultScreen(IntPtr display);
    [DllImport("libX11.so.6")] private static extern int XDisplayWidth(IntPtr display, int screen);
    [DllImport("libX11.so.6")] private static extern int XDisplayHeight(IntPtr display, int screen);
    [DllImport("libX11.so.6")] private static extern IntPtr XRootWindow(IntPtr display, int screen);
    [DllImport("libX11.so.6")] private static extern IntPtr XGetImage(IntPtr display, IntPtr drawable, int x, int y, uint width, uint height, ulong planeMask, int format);
    [DllImport("libX11.so.6")] private static extern IntPtr XDefaultRootWindow(IntPtr display);
    [DllImport("libX11.so.6")] private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out uint count);
    [DllImport("libX11.so.6")] private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
    [DllImport("libX11.so.6")] private static extern int XGetWindowAttributes(IntPtr display, IntPtr window, IntPtr attributes);
    [DllImport("libX11.so.6")] private static extern int XFree(IntPtr data);
    [DllImport("libX11.so.6")] private static extern int XTranslateCoordinates(IntPtr display, IntPtr src, IntPtr dest, int x, int y, out int destX, out int destY, out IntPtr child);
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
