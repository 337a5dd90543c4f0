using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRORO.Common.Share;

namespace SharedUI
{
    /// <summary>
    /// The options' security page: how connections are accepted (Setting.EachConnectAuthentication,
    /// DisableUserInput, LockScreen), the devices added here, and when the access password changes
    /// (Setting.RefreshType). Each change is saved at once.
    /// </summary>
    public partial class SecurityUserControl : UserControl
    {
        public Action<string, MessageBoxButtonType> showMessageBox;
        public Action<String> showLoading;

        public SecurityUserControl()
        {
            InitializeComponent();
            Setting setting = AppDataPath.Instance.Setting;
            cbEachConnect.IsChecked = setting.EachConnectAuthentication;
            cbDisableInput.IsChecked = setting.DisableUserInput;
            cbLockScreen.IsChecked = setting.LockScreen;
            // The radio buttons stand in the order of Setting.RefreshPassword's first four values.
            RadioButton[] refresh = { rbNeverChange, rbDaily, rbLaunch, rbConnection };
            int index = (int)setting.RefreshType;
            if (index >= 0 && index < refresh.Length)
                refresh[index].IsChecked = true;
        }

        protected void btnCheckBox_Click(object? sender, RoutedEventArgs re)
        {
            if (sender is CheckBox c && c.Tag is string tag)
            {
                switch (tag)
                {
                    case "0":
                        AppDataPath.Instance.Setting.EachConnectAuthentication = c.IsChecked == true;
                        break;
                    case "1":
                        AppDataPath.Instance.Setting.DisableUserInput = c.IsChecked == true;
                        break;
                    case "2":
                        AppDataPath.Instance.Setting.LockScreen = c.IsChecked == true;
                        break;
                }
                AppDataPath.Instance.SaveSetting();
            }
        }

        protected void btnRefresh_Click(object? sender, RoutedEventArgs re)
        {
            if (sender is RadioButton r && r.Tag is string tag)
            {
                AppDataPath.Instance.Setting.RefreshType = (Setting.RefreshPassword)int.Parse(tag);
                AppDataPath.Instance.SaveSetting();
            }
        }

        public void AddToList(string id)
        {
            lbDevices.Items.Add(id);
            tabSecurity.SelectedIndex = 1;
        }

        /// <summary>Shows tab index: 0 connection, 1 devices, 2 password.</summary>
        public void ChangeIndex(int index)
        {
            tabSecurity.SelectedIndex = index;
        }
    }
}
