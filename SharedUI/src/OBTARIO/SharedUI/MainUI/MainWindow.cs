using System;
using System.Runtime.InteropServices;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using SharedUI;
using SharedUI.ViewModels;
using TALRORO.Common;
using TALRORO.Common.Share;
using BusinessLogic.Utils;
using CommonRemoteControl;

namespace OBTARIO.SharedUI.MainUI
{
    /// <summary>
    /// The remote-control client's main window: the rest of the class whose layout
    /// MainWindow.axaml.cs builds. It signs in with the saved account on start, and its menu opens the
    /// log-on, options, about and devices windows.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>Raised each time this window is activated; OptionWindow.Regist subscribes to it.</summary>
        public EventHandler MainWindowActivatedEvent;

        private readonly MainWindowViewModel _viewModel = new MainWindowViewModel();
        private LoginViewModel _loginViewModel;

        public MainWindow()
        {
            InitializeComponent();
            DataContext = _viewModel;
            Activated += (s, e) => MainWindowActivatedEvent?.Invoke(this, e);

            controlLocalDeviceInfo.OnShowMessage += msg => Dispatcher.UIThread.Post(() => _viewModel.Message = msg);
            controlLocalDeviceInfo.OnDeviceAuthCode += (result, msg) => Dispatcher.UIThread.Post(() =>
            {
                if (result)
                {
                    App.AuthCode = controlLocalDeviceInfo.AuthCode;
                    StartWebRTC();
                }
                _viewModel.Message = msg;
            });
            controlLocalDeviceInfo.GetDeviceAuthCode();
            // The share lists' first load, once the share list has loaded and so hears its LoadFinishedEvent.
            controlLocalShareList.Loaded += (s, e) => SourceViewShareHelper.Instance.FristLoad();
            // Choosing a device of the history fills the connect box.
            controlHistoryList.SetRemoteInfo += controlRemoteDeviceConnect.SetRemoteInfo;

            // The saved account signs in again at start, retrying every 30 seconds while the server
            // cannot be reached (status -3).
            if (!string.IsNullOrEmpty(AppDataPath.Instance.Conf.UsernameCameraFTP) && !string.IsNullOrEmpty(AppDataPath.Instance.Conf.PasswordCameraFTP))
            {
                _loginViewModel = new LoginViewModel(true);
                _loginViewModel.OnLogin += LoginBack;
                _loginViewModel.Login(AppDataPath.Instance.Conf.UsernameCameraFTP, AppDataPath.Instance.DecryptPassword(AppDataPath.Instance.Conf.PasswordCameraFTP));
            }
        }

        /// <summary>
        /// Starts the host side once this device has its ID: the signalling connection that lets
        /// viewers reach this device, sharing screen 0 (HistoryHWnd/HistoryHWndType keep the last choice).
        /// </summary>
        private void StartWebRTC()
        {
            if (App.webRTCModel != null)
                return;
            App.webRTCModel = new WebRTCModel(App.AuthCode.Replace(" ", string.Empty), 0, 0);
            App.webRTCModel.StartWebRTC();
            ConnectSessions();
        }

        /// <summary>Connects the viewer and device sides of the remote sessions; see MainWindow.Devices.cs.</summary>
        partial void ConnectSessions();

        /// <summary>Opens the devices page (Group/ManageDevices); see MainWindow.Devices.cs.</summary>
        partial void OpenManageDevices();

        /// <summary>
        /// The sign-in result, from a worker thread. Status 69 asks for the two-factor page first and
        /// shows the account only when it reports success.
        /// </summary>
        private void LoginBack(bool result, string msg, int status)
        {
            Dispatcher.UIThread.Post(() =>
            {
                if (!result)
                {
                    _viewModel.Message = msg;
                    return;
                }
                if (status == 69)
                {
                    AuthenticationWindow authenticationWindow = new AuthenticationWindow(WellaNoSystem.Instance.Customer.URL);
                    authenticationWindow.CallBack += r =>
                    {
                        if (r)
                            ShowAccount();
                        else
                            _loginViewModel.LogOff();
                    };
                    authenticationWindow.ShowDialog(this);
                }
                else
                {
                    ShowAccount();
                }
            });
        }

        private void ShowAccount()
        {
            // The log-on reply has no e-mail address; the customer's profile (the account page's) is read now.
            TALRORO.APILibrary.APIUtil.Instance.APIGetCustomerInfo(null);
            _viewModel.Username = WellaNoSystem.Instance.Customer?.Username ?? WellaNoSystem.Instance.username;
            _viewModel.LoginVisible = false;
            _viewModel.Message = "";
        }

        private void LogonClick(object sender, TappedEventArgs e)
        {
            LogonWindow logonWindow = new LogonWindow { WindowStartupLocation = WindowStartupLocation.CenterOwner };
            logonWindow.OnLogin += (loginViewModel, status) =>
            {
                _loginViewModel = loginViewModel;
                LoginBack(true, "", status);
            };
            logonWindow.ShowDialog(this);
        }

        private void LogOffClick(object sender, TappedEventArgs e)
        {
            _loginViewModel ??= new LoginViewModel();
            _loginViewModel.StopTimer();
            _loginViewModel.OnLogoff = (result, msg) => Dispatcher.UIThread.Post(() => _viewModel.Message = msg);
            _loginViewModel.LogOff();
            _viewModel.Username = null;
            _viewModel.LoginVisible = true;
        }

        private void ShowOption(int index)
        {
            OptionWindow optionWindow = new OptionWindow(index);
            optionWindow.Regist(this);
            optionWindow.Show(this);
        }

        private void AccountClick(object sender, TappedEventArgs e) => ShowOption(0);

        private void SettingClick(object sender, TappedEventArgs e) => ShowOption(1);

        private void EventLogClick(object sender, TappedEventArgs e) => ShowOption(5);

        private void DevicesClick(object sender, TappedEventArgs e) => OpenManageDevices();

        private void AboutClick(object sender, TappedEventArgs e)
        {
            new AboutWindow { WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog(this);
        }

        /// <summary>The "Permission Required" mark: the options' permission page (macOS only).</summary>
        private void OnImageTapped(object sender, TappedEventArgs e)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                ShowOption(3);
        }

        private void btnRefreshHistory_Click(object sender, RoutedEventArgs e)
        {
            controlHistoryList.RefreshHistory();
        }
    }
}
