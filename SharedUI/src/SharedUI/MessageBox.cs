using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using OBTARIO.SharedUI.MainUI;
using SharedUI.Resource;

namespace SharedUI
{
    /// <summary>The buttons a MessageBox shows.</summary>
    public enum MessageBoxButtonType
    {
        enum_OK,
        enum_YESNO,
        /// <summary>OK closes the window handed to the constructor as well.</summary>
        enum_EXIT_Window,
        /// <summary>Enable / Cancel, asked before the service mode is turned on.</summary>
        enum_EnableSerice,
        enum_GrantPermission,
        enum_OpenSystemSetting
    }

    public enum MessageBoxRetunType
    {
        enum_RETURN_NONE,
        enum_RETURN_YES,
        enum_RETURN_NO
    }

    /// <summary>
    /// A modal message with the buttons of its type. ReturnType holds the answer once ShowDialog has
    /// completed; closing the box without a button leaves enum_RETURN_NONE.
    /// </summary>
    public class MessageBox : CustomizeWindowBase
    {
        private readonly Window _exitWindow;
        private readonly MessageBoxButtonType _type;
        public MessageBoxRetunType ReturnType { get; private set; } = MessageBoxRetunType.enum_RETURN_NONE;

        public MessageBox(string content, MessageBoxButtonType type) : this(null, content, type)
        {
        }

        public MessageBox(Window window, string content, MessageBoxButtonType type)
        {
            _exitWindow = window;
            _type = type;
            _bEnableMinimize = false;
            Width = 420;
            SizeToContent = SizeToContent.Height;
            CanResize = false;
            ShowInTaskbar = false;
            Title = AppResource.AppName;

            var root = new Grid { RowDefinitions = new RowDefinitions("30,*,Auto") };
            root.Children.Add(CreateTitle(false, AppResource.AppName));
            var text = new TextBlock { Text = content, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(20, 16, 20, 16) };
            Grid.SetRow(text, 1);
            root.Children.Add(text);

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 10, Margin = new Thickness(0, 0, 16, 12) };
            switch (type)
            {
                case MessageBoxButtonType.enum_YESNO:
                    buttons.Children.Add(AnswerButton("Yes", MessageBoxRetunType.enum_RETURN_YES));
                    buttons.Children.Add(AnswerButton("No", MessageBoxRetunType.enum_RETURN_NO));
                    break;
                case MessageBoxButtonType.enum_EnableSerice:
                    buttons.Children.Add(AnswerButton("Enable", MessageBoxRetunType.enum_RETURN_YES));
                    buttons.Children.Add(AnswerButton("Cancel", MessageBoxRetunType.enum_RETURN_NO));
                    break;
                case MessageBoxButtonType.enum_GrantPermission:
                    buttons.Children.Add(AnswerButton("Grant Permission", MessageBoxRetunType.enum_RETURN_YES));
                    buttons.Children.Add(AnswerButton("Cancel", MessageBoxRetunType.enum_RETURN_NO));
                    break;
                case MessageBoxButtonType.enum_OpenSystemSetting:
                    buttons.Children.Add(AnswerButton("Open System Settings", MessageBoxRetunType.enum_RETURN_YES));
                    buttons.Children.Add(AnswerButton("Cancel", MessageBoxRetunType.enum_RETURN_NO));
                    break;
                default:
                    buttons.Children.Add(AnswerButton("OK", MessageBoxRetunType.enum_RETURN_YES));
                    break;
            }
            Grid.SetRow(buttons, 2);
            root.Children.Add(buttons);
            Content = new Border { Classes = { "WindowBorder" }, Child = root };
        }

        private Button AnswerButton(string text, MessageBoxRetunType answer)
        {
            var button = new Button { Content = text, MinWidth = 80, HorizontalContentAlignment = HorizontalAlignment.Center };
            button.Click += (s, e) =>
            {
                ReturnType = answer;
                Close();
                if (_type == MessageBoxButtonType.enum_EXIT_Window)
                {
                    _exitWindow?.Close();
                }
            };
            return button;
        }

        /// <summary>Clears the answer before the box is shown again.</summary>
        public void ResetMessageBox()
        {
            ReturnType = MessageBoxRetunType.enum_RETURN_NONE;
        }
    }

    /// <summary>A modal "please wait" box; its Cancel button raises StopWaiting and closes it.</summary>
    public class ProgressWindow : CustomizeWindowBase
    {
        public event EventHandler StopWaiting;

        public ProgressWindow(string message, int progress)
        {
            _bEnableMinimize = false;
            Width = 360;
            SizeToContent = SizeToContent.Height;
            CanResize = false;
            ShowInTaskbar = false;
            Title = AppResource.AppName;
            var panel = new StackPanel { Margin = new Thickness(20), Spacing = 12 };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new ProgressBar { IsIndeterminate = progress <= 0, Value = progress });
            var cancel = new Button { Content = "Cancel", HorizontalAlignment = HorizontalAlignment.Right };
            cancel.Click += (s, e) =>
            {
                StopWaiting?.Invoke(this, EventArgs.Empty);
                Close();
            };
            panel.Children.Add(cancel);
            Content = new Border { Classes = { "WindowBorder" }, Child = panel };
        }
    }
}
