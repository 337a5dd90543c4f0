using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace OBTARIO.SharedUI.MainUI
{
    /// <summary>
    /// Base of the remote-control client's windows. Each window keeps row 0 (30 high) of its root grid
    /// for the title bar that CreateTitle builds: the title text, a minimize button (unless
    /// _bEnableMinimize is false) and a close button.
    /// </summary>
    public class CustomizeWindowBase : Window
    {
        protected bool _bEnableMinimize = true;
        private TextBlock _titleText;

        /// <summary>
        /// bEnableMaximize adds a maximize button. The returned border sits in row 0 of the caller's grid.
        /// </summary>
        public Border CreateTitle(bool bEnableMaximize = false, string title = "")
        {
            _titleText = new TextBlock { Text = string.IsNullOrEmpty(title) ? Title : title, Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, FontWeight = FontWeight.Bold };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            if (_bEnableMinimize)
            {
                buttons.Children.Add(TitleButton("\u2013", () => WindowState = WindowState.Minimized));
            }
            if (bEnableMaximize)
            {
                buttons.Children.Add(TitleButton("\u25A1", () => WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized));
            }
            buttons.Children.Add(TitleButton("\u2715", Close));

            var grid = new Grid();
            grid.Children.Add(_titleText);
            grid.Children.Add(buttons);
            var border = new Border { Height = 30, Background = new SolidColorBrush(Color.FromRgb(0xF0, 0xF4, 0xF8)), Child = grid };
            Grid.SetRow(border, 0);
            // Dragging the bar moves the window, as the system title bar would.
            border.PointerPressed += (s, e) => BeginMoveDrag(e);
            return border;
        }

        private static Button TitleButton(string text, Action onClick)
        {
            var button = new Button { Content = text, Width = 30, Height = 30, Background = Brushes.Transparent, HorizontalContentAlignment = HorizontalAlignment.Center };
            button.Click += (s, e) => onClick();
            return button;
        }

        public void SetWindowTitle(string title)
        {
            Title = title;
            if (_titleText != null)
            {
                _titleText.Text = title;
            }
        }

        public void CenterOnScreen()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }
}
