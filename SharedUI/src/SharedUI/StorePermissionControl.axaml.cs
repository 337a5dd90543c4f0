/*
 * Shows whether screen-and-audio capture and accessibility permissions are granted, as green or
 * red text, and opens the settings pages for granting them. On load it reads the three permission
 * checks from CheckPermission.Instance, paints the labels, caches the results in fields and starts
 * a one-second timer. Each tick re-polls and repaints only the labels whose value changed,
 * marshalling the update onto the UI thread. The refresh button re-reads and repaints everything
 * and resets the cache, and StopTimer halts polling.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using BusinessLogic.Utils;
using TALRORO.Common.Share;
using System;
using System.Timers;

namespace SharedUI;

public partial class StorePermissionControl : UserControl
{
  /// <summary>
  /// Last-seen values, written by Window_Loaded, timer_Tick and btnRefresh_Click, and compared on
  /// each tick so a label is touched only when its value changes.
  /// </summary>
  private bool nowScreenPermission;
  private bool nowAccessibilityPermission;
  private int nowMicPermissionStatus;
  /// <summary>
  /// Null until the control has loaded, which is why StopTimer uses a null-conditional call.
  /// </summary>
  public Timer? timer;

  public Action<int>? ShowResetPermissionInfo;
  public Action? ShowMessage;

  public StorePermissionControl()
  {
    InitializeComponent();
    Loaded += Window_Loaded;
  }

  /// <summary>
  /// Runs on a thread-pool thread every 1000 ms. For example, if screen permission goes from false
  /// to true, the cached field becomes true and the label turns green "Granted". If nothing
  /// changed, no UI work is queued.
  /// </summary>
  private void timer_Tick(object? sender, ElapsedEventArgs e)
  {
    bool screenStatus;
    int micStatus;
    bool remoteStatus;
    screenStatus = CheckPermission.Instance.CheckScreenAndAudioPermission();
    micStatus = CheckPermission.Instance.CheckMicPermission();
    remoteStatus = CheckPermission.Instance.CheckRemotePermission();
    if (nowScreenPermission != screenStatus)
    {
      nowScreenPermission = screenStatus;
      // Invoke blocks this timer thread until the UI thread has applied the update, and the lambda
      // reads the field assigned just before.
      Dispatcher.UIThread.Invoke(() =>
      {
        this.tbScreenStatus.Text = nowScreenPermission ? "Granted" : "Not Granted";
        this.tbScreenStatus.Foreground = nowScreenPermission ? new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.Green) : new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.Red);
      });
    }
    if (nowMicPermissionStatus != micStatus)
    {
      nowMicPermissionStatus = micStatus;
    }
    if (nowAccessibilityPermission != remoteStatus)
    {
      nowAccessibilityPermission = remoteStatus;
      Dispatcher.UIThread.Invoke(() =>
      {
        this.tbAccessibilityStatus.Text = nowAccessibilityPermission ? "Granted" : "Not Granted";
        this.tbAccessibilityStatus.Foreground = nowAccessibilityPermission ? new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.Green) : new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.Red);
      });
    }
  }

  public void StopTimer()
  {
    timer?.Stop();
  }

  private void Window_Loaded(object? sender, RoutedEventArgs e)
  {
    bool screenStatus;
    int micStatus;
    bool remoteStatus;
    screenStatus = CheckPermission.Instance.CheckScreenAndAudioPermission();
    micStatus = CheckPermission.Instance.CheckMicPermission();
    remoteStatus = CheckPermission.Instance.CheckRemotePermission();
    ShowStatus(screenStatus, micStatus, remoteStatus);
    nowScreenPermission = screenStatus;
    nowMicPermissionStatus = micStatus;
    nowAccessibilityPermission = remoteStatus;
    // The timer starts only after the cache is filled, so the first tick repaints nothing unless a
    // permission changed in that second.
    timer = new Timer(1000);
    timer.Elapsed += timer_Tick;
    timer.Start();
  }

  protected async void btnOpenScreenSetting_Click(object? sender, RoutedEventArgs re)
  {
    if (!CheckPermission.Instance.CheckScreenAndAudioPermission())
    {
      // The first-time flag is consulted only while permission is missing, and it picks the system
      // screen-recording opener.
      if (AppDataPath.Instance.Conf.IsFirstScreenPermission)
      {
        CheckPermission.Instance.OpenSystemScreenRecording();
      }
      else
      {
        CheckPermission.Instance.OpenScreenAndAudioSetting();
      }
    }
    else
    {
      CheckPermission.Instance.OpenScreenAndAudioSetting();
    }
    // Stays visible until btnRefresh_Click hides it again.
    btScreenStatus.IsVisible = true;
  }

  protected void btnOpenMicSetting_Click(object? sender, RoutedEventArgs re)
  {
    // The mic check returns an int: 0 opens the system mic setting, and any other value opens the
    // app's mic setting.
    if (CheckPermission.Instance.CheckMicPermission() == 0)
    {
      CheckPermission.Instance.OpenSystemMicSetting();
    }
    else
    {
      CheckPermission.Instance.OpenMicSetting();
    }
  }

  protected async void btnOpenAccessibility_Click(object? sender, RoutedEventArgs re)
  {
    if (!CheckPermission.Instance.CheckRemotePermission())
    {
      if (AppDataPath.Instance.Conf.IsFirstAccessibilityPermission)
      {
        CheckPermission.Instance.OpenSystemAccessibility();
      }
      else
      {
        CheckPermission.Instance.OpenRemoteSetting();
      }
    }
    else
    {
      CheckPermission.Instance.OpenRemoteSetting();
    }
    // Like btScreenStatus, this is hidden again by the refresh handler.
    btAccessibilityStatus.IsVisible = true;
  }

  protected void btnRefresh_Click(object? sender, RoutedEventArgs re)
  {
    btScreenStatus.IsVisible = false;
    btAccessibilityStatus.IsVisible = false;

    bool screenStatus;
    int micStatus;
    bool remoteStatus;
    screenStatus = CheckPermission.Instance.CheckScreenAndAudioPermission();
    micStatus = CheckPermission.Instance.CheckMicPermission();
    remoteStatus = CheckPermission.Instance.CheckRemotePermission();
    ShowStatus(screenStatus, micStatus, remoteStatus);
    // Syncing the cache keeps the next tick from repainting the values just shown.
    nowScreenPermission = screenStatus;
    nowMicPermissionStatus = micStatus;
    nowAccessibilityPermission = remoteStatus;
  }

  /// <summary>
  /// Touches controls directly, so it must run on the UI thread. Its callers are UI event handlers.
  /// </summary>
  public void ShowStatus(bool isOpenScreen, int isOpenMicStatus, bool isOpenAccessibility)
  {
    tbScreenStatus.Text = isOpenScreen ? "Granted" : "Not Granted";
    tbScreenStatus.Foreground = isOpenScreen ? new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.Green) : new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.Red);

    tbAccessibilityStatus.Text = isOpenAccessibility ? "Granted" : "Not Granted";
    tbAccessibilityStatus.Foreground = isOpenAccessibility ? new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.Green) : new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.Red);
  }

  protected void btnClose_Click(object? sender, RoutedEventArgs re)
  {
  }
}
