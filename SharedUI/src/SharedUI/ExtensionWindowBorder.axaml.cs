/*
 * Provides a window that tells a subscriber about a drag through RemoveForegroundWindowEvent.
 * Pressing the left button records the pointer position and sends (0, 0, true); releasing the
 * pointer sends the recorded position with false. Other methods switch to a transparent
 * background, show or hide WndBorder, and return the stored handle (null by default) and the
 * primary screen's scaling.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Platform;
using System;

namespace SharedUI
{
    public partial class ExtensionWindowBorder : Window
    {
        private IntPtr? handle = null;
        private Point _dragStartPoint; // 新增：记录拖拽起始点（窗口内相对坐标）

        //前端窗口移动事件
        public Action<double, double, bool> RemoveForegroundWindowEvent = null;
        private void DragAndMoveWindowEvent(object? sender, PointerPressedEventArgs e)
        {
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                // The position is relative to this window. It is kept for the release handler;
                // pressing any button other than the left one leaves the earlier point in place.
                _dragStartPoint = e.GetCurrentPoint(this).Position;
                if (RemoveForegroundWindowEvent != null)
                {
                   RemoveForegroundWindowEvent.Invoke(0,0,true);
                }
            }
        }

        private void Window_PointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            if (RemoveForegroundWindowEvent != null)
            {
                // This runs for any button and even without an earlier left press; in that case it
                // sends the last recorded point, which is (0, 0) before any press.
                RemoveForegroundWindowEvent.Invoke(_dragStartPoint.X, _dragStartPoint.Y, false);
            }
        }


        //设置窗体透明背景
        public void SetWindowTransparent()
        {
            ExtendClientAreaToDecorationsHint = false;
            Background = Brushes.Transparent;
            WndBorder.IsVisible = false;
            // The transparent look needs all of these together: an undecorated client area, a
            // transparent brush, a hidden border and the transparency hint.
            TransparencyLevelHint = new[] { WindowTransparencyLevel.Transparent };
        }

        //显示最上层窗体边界
        public void SetWndBackground(IImmutableSolidColorBrush colorBrush)
        {
            WndBorder.IsVisible = true;
        }

        //显示和隐藏边界
        public void ShowBorder()
        {
            WndBorder.IsVisible = true;
        }

        public void HiderBorder()
        {
            WndBorder.IsVisible = false;
        }

        //获取最上层窗体句柄
        public IntPtr? GetWindowHandle() { return handle; }

        //获取屏幕显示缩放比例
        public double GetScale()
        {
            // Falls back to 1 when there is no primary screen; a display scaled to 150% gives 1.5.
            return Screens.Primary is not null ? Screens.Primary.Scaling : 1d;
        }
    }
}
