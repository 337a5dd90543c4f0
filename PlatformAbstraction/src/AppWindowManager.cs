namespace PlatformAbstraction;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Avalonia.Media.Imaging;

/// <summary>
/// Screens and application windows that can be shared, their thumbnails, and the OS permissions,
/// sleep and secure-display calls the sharing side needs. Each platform assembly implements it.
/// </summary>
public abstract class AppWindowManager
{
    /// <summary>A window's edges in screen pixels.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    public static AppWindowManager GetInstance()
    {
        return PlatformManager.GetClassInstance<AppWindowManager>();
    }

    // Screens and application windows
    public abstract List<AppWindow> GetScreenWindows();
    public abstract List<AppWindow> GetAppWindows(int processID);
    public abstract Bitmap GetThumbnail(int srcType, int id);
    public abstract string GetProcessName(int id);
    public abstract bool GetWindowAsRect(IntPtr hwnd, out RECT rect);
    public abstract bool IsMinimized(IntPtr hwnd);
    public abstract bool IsVisible(IntPtr hwnd);
    public abstract void CaptureRestore(int id);

    // Audio devices
    public abstract List<string> GetMicrophoneNames();
    public abstract List<string> GetSpeakerNames();

    // Permissions
    public abstract bool HasScreenRecordingPermission();
    public abstract void OpenScreenRecording();
    public abstract void OpenSystemScreenRecording();
    public abstract int HasMicrophonePermission();
    public abstract void OpenMicrophone();
    public abstract void RequestMicrophonePermission();
    public abstract bool CanAccessPath(string path);
    public abstract void OpenFilesAndFolderSetting();
    public abstract bool IsAccessibilityGranted();
    public abstract void OpenAccessibilitySettings();

    // Sleep and screen state
    public abstract void PreventSleep();
    public abstract void AllowSleep();
    public abstract void PreventDisplaySleep();
    public abstract void AllowDisplaySleep();
    public abstract bool IsScreenLocked();
    public abstract bool IsDisplaySleeping(int id);
    public abstract void LockOSScreen();

    // Secure display: a mask window over the shared desktop. model is the caller's WebRTCModel.
    public abstract void OpenSecureDisplay(string type, string tokenID, int hwnd, int count, object model);
    public abstract string GetOpenedSecureDisplay();
    public abstract void CloseOpenedSecureDisplay(string displays);
    public abstract void CloseSecureDisplay();
}
