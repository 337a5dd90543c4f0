using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using OBTARIO.SharedUI.MainUI;
using SharedUI.Resource;
using SharedUI.ViewModels;
using TALRORO.Common.Share;

namespace SharedUI
{
    /// <summary>
    /// The log-on and sign-up form of the main window's "Log on" link, over LoginViewModel. A failed
    /// check or sign-in shows its message under the fields; a sign-in reports OnLogin and closes.
    /// </summary>
    public class LogonWindow : CustomizeWindowBase
    {
        /// <summary>The view model that signed in, and the server's status (69 asks for two-factor).</summary>
        public Action<LoginViewModel, int> OnLogin;

        private readonly LoginViewModel _loginViewModel = new LoginViewModel();
        private readonly TextBox txtUsername = new TextBox { Name = "txtUsername", Watermark = "Username" };
        private readonly TextBox txtPassword = new TextBox { Name = "txtPassword", Watermark = "Password", PasswordChar = '*' };
        private readonly TextBox txtEmail = new TextBox { Name = "txtEmail", Watermark = "Email address", IsVisible = false };
        private readonly TextBox txtConfirm = new TextBox { Name = "txtConfirm", Watermark = "Confirm password", PasswordChar = '*', IsVisible = false };
        private readonly TextBlock txtMessage = new TextBlock { Name = "txtMessage", Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap };
        private readonly Button btLogon = new Button { Name = "btLogon", Content = "Log on" };
        private readonly Button btSignUp = new Button { Name = "btSignUp", Content = "Sign up" };
        private bool _signUpMode;

        public LogonWindow()
        {
            _bEnableMinimize = false;
            Width = 360;
            SizeToContent = SizeToContent.Height;
            CanResize = false;
            ShowInTaskbar = false;
            Title = AppResource.AppName + " - " + AppResource.Login;
            txtUsername.Text = AppDataPath.Instance.Conf.UsernameCameraFTP;

            var fields = new StackPanel { Margin = new Thickness(20, 12, 20, 16), Spacing = 10 };
            fields.Children.Add(txtUsername);
            fields.Children.Add(txtEmail);
            fields.Children.Add(txtPassword);
            fields.Children.Add(txtConfirm);
            fields.Children.Add(txtMessage);
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 10 };
            buttons.Children.Add(btSignUp);
            buttons.Children.Add(btLogon);
            fields.Children.Add(buttons);
            Grid.SetRow(fields, 1);

            var root = new Grid { RowDefinitions = new RowDefinitions("30,*") };
            root.Children.Add(CreateTitle(false, Title));
            root.Children.Add(fields);
            Content = new Border { Classes = { "WindowBorder" }, Child = root };

            btLogon.Click += (s, e) => Logon();
            btSignUp.Click += (s, e) => SignUp();
            _loginViewModel.OnLogin += (result, msg, status) => Dispatcher.UIThread.Post(() =>
            {
                IsEnabled = true;
                if (result)
                {
                    OnLogin?.Invoke(_loginViewModel, status);
                    Close();
                }
                else
                {
                    txtMessage.Text = msg;
                }
            });
            _loginViewModel.OnSignUp += (result, msg) => Dispatcher.UIThread.Post(() =>
            {
                IsEnabled = true;
                if (result)
                {
                    // A new account signs in at once with what was just entered.
                    Logon();
                }
                else
                {
                    txtMessage.Text = msg;
                }
            });
        }

        private void Logon()
        {
            string check = _loginViewModel.CheckLoginInfo(txtUsername.Text, txtPassword.Text);
            txtMessage.Text = check;
            if (check == "")
            {
                IsEnabled = false;
                _loginViewModel.Login(txtUsername.Text, txtPassword.Text);
            }
        }

        /// <summary>The first click shows the e-mail and confirmation fields; the next one signs up.</summary>
        private void SignUp()
        {
            if (!_signUpMode)
            {
                _signUpMode = true;
                txtEmail.IsVisible = txtConfirm.IsVisible = true;
                btLogon.IsVisible = false;
                txtMessage.Text = "";
                return;
            }
            string check = _loginViewModel.CheckSignUpInfo(txtUsername.Text, txtEmail.Text, txtPassword.Text, txtConfirm.Text);
            txtMessage.Text = check;
            if (check == "")
            {
                IsEnabled = false;
                _loginViewModel.SignUp(txtUsername.Text, txtPassword.Text, txtEmail.Text);
            }
        }
    }
}
