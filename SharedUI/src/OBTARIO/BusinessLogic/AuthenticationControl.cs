using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Threading;
using TALRORO.APILibrary;
using TALRORO.APILibrary.API;
using TALRORO.Common;
using TALRORO.Common.Util;

namespace BusinessLogic
{
    /// <summary>
    /// The two-factor step of a log-on (status 69): LoadURL opens the server's device-check page in
    /// the browser; "Continue" asks the server whether this device has passed it and reports the
    /// answer through transferResult, "Cancel" reports false.
    /// </summary>
    public class AuthenticationControl : UserControl
    {
        public Action<bool> transferResult;
        private readonly TextBlock _message = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap };

        public AuthenticationControl()
        {
            var panel = new StackPanel { Margin = new Thickness(20), Spacing = 12 };
            panel.Children.Add(new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap, Text = "Confirm this device on the page opened in your browser, then press Continue." });
            panel.Children.Add(_message);
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 10 };
            var cancel = new Button { Content = "Cancel" };
            cancel.Click += (s, e) => transferResult?.Invoke(false);
            var next = new Button { Content = "Continue" };
            next.Click += (s, e) => Verify();
            buttons.Children.Add(cancel);
            buttons.Children.Add(next);
            panel.Children.Add(buttons);
            Content = panel;
        }

        public void LoadURL(string url)
        {
            BrowserUtil.EVROVIAOpenUrl(url);
        }

        private void Verify()
        {
            APIVerifyDevice api = new APIVerifyDevice(WellaNoSystem.Instance.SessionID, APIUtil.Instance._deviceID);
            api.ActionCallback += r => Dispatcher.UIThread.Post(() =>
            {
                if (r.Result)
                    transferResult?.Invoke(true);
                else
                    _message.Text = r.Description;
            });
            api.SendRequestToServer();
        }
    }
}
