using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;

namespace TALRORO.DriveMapping.Control
{
    /// <summary>
    /// The client's message box: a text, an optional check box and OK or Yes/No buttons. The Show*
    /// methods wait until it is closed (from any thread) and give true for OK/Yes, false for No and
    /// null when it was closed otherwise.
    /// </summary>
    public class CustomMsgBox : Window
    {
        private bool? _result;
        private readonly CheckBox _checkBox;

        private CustomMsgBox(string msg, string title, string yesText, string noText, string checkText, bool isChecked, int width, bool withLinks)
        {
            Title = string.IsNullOrEmpty(title) ? ResManager.GetResString("MainWindowTitle") : title;
            Width = width > 0 ? Math.Max(width, 360) : 420;
            SizeToContent = SizeToContent.Height;
            CanResize = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            Avalonia.Controls.Control text = new SelectableTextBlock { Text = msg, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 16) };
            if (withLinks)
            {
                // Each http(s) word of the message becomes a link that opens in the browser.
                var words = new WrapPanel { Margin = new Thickness(0, 0, 0, 16) };
                foreach (string word in (msg ?? "").Split(' '))
                {
                    var part = new TextBlock { Text = word + " " };
                    if (word.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || word.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    {
                        part.Foreground = Brushes.Blue;
                        part.TextDecorations = TextDecorations.Underline;
                        part.Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Hand);
                        part.PointerPressed += (s, e) => OpenUrl(word);
                    }
                    words.Children.Add(part);
                }
                text = words;
            }

            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(text);
            if (checkText != null)
            {
                _checkBox = new CheckBox { Content = checkText, IsChecked = isChecked, Margin = new Thickness(0, 0, 0, 12) };
                panel.Children.Add(_checkBox);
            }
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8 };
            var yes = new Button { Content = string.IsNullOrEmpty(yesText) ? (noText == null ? "OK" : "Yes") : yesText, MinWidth = 80, HorizontalContentAlignment = HorizontalAlignment.Center };
            yes.Click += (s, e) => { _result = true; Close(); };
            buttons.Children.Add(yes);
            if (noText != null)
            {
                var no = new Button { Content = noText == "" ? "No" : noText, MinWidth = 80, HorizontalContentAlignment = HorizontalAlignment.Center };
                no.Click += (s, e) => { _result = false; Close(); };
                buttons.Children.Add(no);
            }
            panel.Children.Add(buttons);
            Content = panel;
        }

        public bool IsChecked
        {
            get { return _checkBox?.IsChecked == true; }
        }

        public static bool? Show(string msg, Window owner = null, string title = null)
        {
            return ShowModal(new Args { Msg = msg, Owner = owner, Title = title }).Result;
        }

        public static bool? ShowTopMostWithoutOwner(string msg)
        {
            return ShowModal(new Args { Msg = msg, TopMost = true }).Result;
        }

        public static bool? ShowYesOrNo(string msg, Window owner = null, string yesText = "", string noText = "", int width = 0)
        {
            return ShowModal(new Args { Msg = msg, Owner = owner, YesText = yesText, NoText = noText ?? "", Width = width }).Result;
        }

        /// <summary>Yes/No with a check box; the check box's state goes back through isChecked.</summary>
        public static bool? ShowYesOrNoAndCheckBox(string msg, Window owner, string checkText, bool isChecked, bool checkBoxVisible)
        {
            return ShowModal(new Args { Msg = msg, Owner = owner, NoText = "", CheckText = checkBoxVisible ? checkText : null, IsChecked = isChecked }).Result;
        }

        /// <summary>Yes/No that doesn't wait: onClosed gets the answer on the UI thread.</summary>
        public static void ShowYesOrNoByPopupClosedAsync(string msg, Window owner, string popupTypeName, Action<bool?> onClosed)
        {
            Dispatcher.UIThread.Post(async () =>
            {
                var box = new CustomMsgBox(msg, popupTypeName, "", "", null, false, 0, false);
                await ShowBox(box, owner, false);
                onClosed?.Invoke(box._result);
            });
        }

        public static bool? ShowHyperlinkMessage(string msg, Window owner = null, string title = null)
        {
            return ShowModal(new Args { Msg = msg, Owner = owner, Title = title, WithLinks = true }).Result;
        }

        /// <summary>Yes/No with links that doesn't wait: onResult gets true for Yes.</summary>
        public static void ShowHyperlinkMessageWithYesOrNo(string msg, Window owner, bool topMost, string yesText, string noText, int width, Action<bool> onResult)
        {
            Dispatcher.UIThread.Post(async () =>
            {
                var box = new CustomMsgBox(msg, null, yesText, noText ?? "", null, false, width, true);
                await ShowBox(box, owner, topMost);
                onResult?.Invoke(box._result == true);
            });
        }

        /// <summary>Shows where a cloud folder path can point, e.g. \Documents or \Shared\Team.</summary>
        public static bool? ShowExamplePath(Window owner, string title)
        {
            return ShowModal(new Args { Msg = ResManager.GetResString("MsgPathExample"), Owner = owner, Title = string.IsNullOrEmpty(title) ? ResManager.GetResString("MsgPathExampleTitle") : title }).Result;
        }

        public static bool? ShowNeedReopen(string fileName, Window owner, string title)
        {
            return ShowModal(new Args { Msg = fileName, Owner = owner, Title = title }).Result;
        }

        /// <summary>Who locked or unlocked a file, and when.</summary>
        public static bool? ShowLockUnlockDetailMessage(string fileName, object byWhom, Window owner, string title, bool isLocked, string path, object time)
        {
            string msg = string.Format("{0}\n{1}\n{2}: {3}\n{4}", fileName, path, isLocked ? "Locked by" : "Unlocked by", byWhom, time);
            return ShowModal(new Args { Msg = msg, Owner = owner, Title = title }).Result;
        }

        /// <summary>
        /// A file locked or unlocked by another user, with a "don't show again" check box whose
        /// answer is kept in UnlockFileNotifyHelper for that path.
        /// </summary>
        public static bool? ShowLockUnlockByOtherWithCheckBox(string fileName, object byWhom, Window owner, string path, object time, string checkText, bool isChecked, bool checkBoxVisible)
        {
            string msg = string.Format("{0}\n{1}\n{2}\n{3}", fileName, path, byWhom, time);
            var ret = ShowModal(new Args { Msg = msg, Owner = owner, CheckText = checkBoxVisible ? checkText : null, IsChecked = isChecked });
            if (checkBoxVisible)
            {
                UnlockFileNotifyHelper.unlockFileNotifySetting.SetNotify(path, ret.IsChecked);
            }
            return ret.Result;
        }

        private class Args
        {
            public string Msg, Title, YesText, NoText, CheckText;
            public Window Owner;
            public bool IsChecked, TopMost, WithLinks;
            public int Width;
        }

        private class Answer
        {
            public bool? Result;
            public bool IsChecked;
        }

        private static Answer ShowModal(Args a)
        {
            Func<Answer> show = () =>
            {
                var box = new CustomMsgBox(a.Msg, a.Title, a.YesText, a.NoText, a.CheckText, a.IsChecked, a.Width, a.WithLinks);
                Task task = ShowBox(box, a.Owner, a.TopMost);
                // A nested loop keeps the UI alive while the caller waits for the answer.
                using var cts = new CancellationTokenSource();
                task.ContinueWith(_ => cts.Cancel(), TaskScheduler.FromCurrentSynchronizationContext());
                Dispatcher.UIThread.MainLoop(cts.Token);
                return new Answer { Result = box._result, IsChecked = box.IsChecked };
            };
            return Dispatcher.UIThread.CheckAccess() ? show() : Dispatcher.UIThread.Invoke(show);
        }

        private static Task ShowBox(CustomMsgBox box, Window owner, bool topMost)
        {
            box.Topmost = topMost;
            if (owner != null && owner.IsVisible)
            {
                return box.ShowDialog(owner);
            }
            var closed = new TaskCompletionSource<bool>();
            box.Closed += (s, e) => closed.TrySetResult(true);
            box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            box.Show();
            return closed.Task;
        }

        private static void OpenUrl(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                LogUtil.LogError("Open " + url + ": " + ex.Message);
            }
        }
    }
}
