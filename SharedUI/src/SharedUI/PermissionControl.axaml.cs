using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using BusinessLogic.WebRTC;
using SharedUI.Resource;
using SharedUI.ViewModels;

namespace SharedUI
{
    /// <summary>
    /// The permission buttons of a session (SessionPermissionWindow) or of a share (ClientMain,
    /// ShareAppToGroupUsersWindow): keyboard and mouse, microphone (the voice call), clipboard and
    /// file transfer. Each click hands on the changed permission; the microphone button of a live
    /// session starts or stops the call instead.
    /// </summary>
    public partial class PermissionControl : UserControl
    {
        public Action<Permission> ChangePermission;
        public Action<bool> ChangeCallStatus;

        private readonly PermissionViewModel _viewModel = new PermissionViewModel();
        private Permission _permission = new Permission();
        private bool _bSession;
        private DispatcherTimer _callTimer;
        private DateTime _callStart;

        public Permission RemotePermission => _permission;

        public PermissionControl()
        {
            InitializeComponent();
            DataContext = _viewModel;
        }

        /// <summary>bSession: the permission of a live session, whose microphone button is the voice call.</summary>
        public void SetPermission(Permission permission, bool bSession)
        {
            _permission = permission ?? new Permission();
            _bSession = bSession;
            btnKeyboardMouse.IsChecked = _permission.KeyboardMouse;
            btnMicrophone.IsChecked = bSession ? false : _permission.Microphone;
            btnClipboard.IsChecked = _permission.Clipboard;
            btnTransfer.IsChecked = _permission.Transfer;
        }

        private void Permission_Click(object sender, RoutedEventArgs e)
        {
            _permission.KeyboardMouse = btnKeyboardMouse.IsChecked == true;
            _permission.Clipboard = btnClipboard.IsChecked == true;
            _permission.Transfer = btnTransfer.IsChecked == true;
            ChangePermission?.Invoke(_permission);
        }

        private void Microphone_Click(object sender, RoutedEventArgs e)
        {
            if (_bSession)
            {
                ChangeCallStatus?.Invoke(btnMicrophone.IsChecked == true);
                return;
            }
            _permission.Microphone = btnMicrophone.IsChecked == true;
            ChangePermission?.Invoke(_permission);
        }

        public void ChangeMicStatus(bool status)
        {
            btnMicrophone.IsChecked = status;
        }

        public void StartUpdateCallDuration()
        {
            StopUpdateCallDuration();
            _callStart = DateTime.Now;
            _callTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _callTimer.Tick += (s, e) => _viewModel.CallDuration = (DateTime.Now - _callStart).ToString(@"hh\:mm\:ss");
            _callTimer.Start();
        }

        public void StopUpdateCallDuration()
        {
            _callTimer?.Stop();
            _callTimer = null;
            _viewModel.CallDuration = AppResource.PermissionMicrophone;
        }

        /// <summary>The transfer button follows the permission again (a transfer started or ended).</summary>
        public void ChangeTransfer()
        {
            btnTransfer.IsChecked = _permission.Transfer;
        }

        public void ClearAll()
        {
            StopUpdateCallDuration();
            _viewModel.ClearBitmap();
        }
    }
}
