using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Metadata;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.VisualTree;
using System;
using System.Runtime.InteropServices;

namespace SharedUI.Controls;

public partial class UserTitleBar : UserControl
{
    public enum WindowAction
    {
        Minimize,
        Maximize,
        Fullscreen,
        Close,
        DoubleClick,
        ShowStausInfo,
    }

    private DateTime _lastClickTime;
    private bool canDoubleTap;

    /// <summary>
    /// The second argument is ["show"] or ["hide"] for ShowStausInfo, and null for every other
    /// action.
    /// </summary>
    public event Action<WindowAction, string[]>? WindowActionRequested;

    /// <summary>
    /// The status light and the title text share this handler, so hovering over either raises the
    /// same request.
    /// </summary>
    private void OnStatusTBPointerEnter(object? sender, RoutedEventArgs e)
    {
        WindowActionRequested?.Invoke(WindowAction.ShowStausInfo, ["show"]);
    }

    private void OnStatusTBPointerLeave(object? sender, RoutedEventArgs e)
    {
        WindowActionRequested?.Invoke(WindowAction.ShowStausInfo, ["hide"]);
    }

    private void OnMinimizeButtonClick(object? sender, RoutedEventArgs e)
    {
        WindowActionRequested?.Invoke(WindowAction.Minimize,null);
    }

    private void OnMaximizeButtonClick(object? sender, RoutedEventArgs e)
    {
        WindowActionRequested?.Invoke(WindowAction.Maximize,null);
    }

    private void OnFullscreenButtonClick(object? sender, RoutedEventArgs e)
    {
        WindowActionRequested?.Invoke(WindowAction.Fullscreen,null);
    }

    private void OnCloseButtonClick(object? sender, RoutedEventArgs e)
    {
        WindowActionRequested?.Invoke(WindowAction.Close, null);
    }

    private void CloseButton_PointerEntered(object? sender, RoutedEventArgs e)
    {
        CloseButton.SetValue(BackgroundProperty, Brushes.DarkRed);
        CloseButton.SetValue(ForegroundProperty, Brushes.White);
    }

    private void CloseButton_PointerExited(object? sender, RoutedEventArgs e)
    {
        CloseButton.SetValue(BackgroundProperty, Brushes.Transparent);
        CloseButton.SetValue(ForegroundProperty, Brushes.Black);
    }

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            var window = TopLevel.GetTopLevel(this) as Window;
            var now = DateTime.Now;
            // A left press within 300 ms of the previous one is reported as a double-click and
            // starts no drag; presses at 0 ms and 250 ms give one move drag, then DoubleClick.
            if ((now - _lastClickTime).TotalMilliseconds <= 300)
            {
                WindowActionRequested?.Invoke(WindowAction.DoubleClick,null);
            }
            else
            {
                window?.BeginMoveDrag(e);
            }
            // This is updated on every left press, so a third quick press is also reported as a
            // double-click.
            _lastClickTime = now;
        }
    }

    public void RefreshWindowIcos(WindowState state)
    {
        if (state == WindowState.Maximized)
        {
            MaximizeButton.Content = "\uE6F6";
            ToolTip.SetTip(MaximizeButton, "Restore Down");
            FullscreenButton.Content = "\uE83B";
            ToolTip.SetTip(FullscreenButton, "Fullscreen");

            // Only a maximized window on Windows gets a 5 px top margin; the other handled states
            // reset it to zero so it does not carry over after restore.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                Margin = new Thickness(0, +5, 0, 0);
            else
                Margin = new Thickness(0, 0, 0, 0);
            return;
        }
        if (state == WindowState.Normal)
        {
            MaximizeButton.Content = "\uE6F7";
            ToolTip.SetTip(MaximizeButton, "Maximize");
            FullscreenButton.Content = "\uE83B";
            ToolTip.SetTip(FullscreenButton, "Fullscreen");

            Margin = new Thickness(0, 0, 0, 0);
            return;
        }
        // Any other state, such as Minimized, leaves icons, tips and margin unchanged.
        if (state == WindowState.FullScreen)
        {
            MaximizeButton.Content = "\uE6F7";
            ToolTip.SetTip(MaximizeButton, "Maximize");
            FullscreenButton.Content = "\uE700";
            ToolTip.SetTip(FullscreenButton, "Exit Fullscreen");
            Margin = new Thickness(0, 0, 0, 0);
            return;
        }
    }

    public void disableDoubleTap()
    {
        canDoubleTap = false;
    }

    public void setCloseTip()
    {
        ToolTip.SetTip(CloseButton, "Close");
    }

    public void setTitleBarName(string titleStr)
    {
        titleName.Text = titleStr;
    }

    public void setIconStyle()
    {
        StatusTB.IsVisible = false;
        appIcon.IsVisible = true;
        string currentDir = System.AppContext.BaseDirectory;
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            appIcon.Source = new Bitmap(currentDir + "\\Resource\\Assets\\icon.png");
        }
        else
        {
            appIcon.Source = new Bitmap(currentDir + "/Resource/Assets/icon.png");
        }
    }

    public void setStatusOn(bool on)
    {
        // Off sets the same gray the status light starts with.
        StatusTB.Foreground = on ? new SolidColorBrush(Colors.Green,1) : new SolidColorBrush(Colors.DarkGray,1);
    }
}
