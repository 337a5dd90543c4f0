/*
 * Settings panel that shows the device name and three option checkboxes, writes each change into
 * the shared AppDataPath settings or config and saves it at once. The checkbox states are read
 * from stored settings when the control loads. One click handler serves all checkboxes and tells
 * them apart by their Tag. Turning on the service option does not store it here; it raises
 * OnEnableService, and the host can later call RestoreSeviceSetting to bring the box back in line
 * with the stored value. Renaming swaps the name label for a text box, and pressing Return or
 * leaving the box puts the label back and saves the name.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using SharedUI.DataModels;
using SharedUI.ViewModels;
using PlatformAbstraction;
using System.Runtime.InteropServices;
using BusinessLogic.Utils;
using Avalonia.Input;
using TALRORO.Common.Share;
using TALRORO.Common.Util;
using TALRORO.Common;

namespace SharedUI
{
    public partial class GeneralUserControl : UserControl
    {
        public Action<string, MessageBoxButtonType> showMessageBox;
        public Action<String> showLoading;

        /// <summary>
        /// Set as DataContext in the constructor so the XAML bindings read from this model.
        /// </summary>
        BlockDeviceIDlistModel blockDeviceIDlistModel = new BlockDeviceIDlistModel();

        public event EventHandler OnEnableService;

        public GeneralUserControl()
        {
            InitializeComponent();
            this.DataContext = blockDeviceIDlistModel;

            Loaded += GeneralUserControl_Loaded;
        }

        private void GeneralUserControl_Loaded(object? sender, RoutedEventArgs e)
        {
            tbName.Text = AppDataPath.Instance.Conf.DeviceName;
            load();
        }

        private void load()
        {
            // In a sandboxed macOS app the general section is hidden, but the checkbox states
            // below are still loaded.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) && XPCBridge.GetInstance().IsAppSandbox())
            {
                GeneralTextBlock.IsVisible = false;
                GeneralStackPane.IsVisible = false;
            }


            cbReStart.IsChecked = AppDataPath.Instance.Setting.AutoRun;
            cbRunInService.IsChecked = AppDataPath.Instance.Setting.RunAsService;

            cbSleep.IsChecked = AppDataPath.Instance.Setting.PreventSleep;
        }

        /// <summary>
        /// Name key passed to RegisterInStartup to add or remove the startup entry.
        /// </summary>
        string appName = "TALROROTeamAnywhere";
        /// <summary>
        /// Tag "0" is auto-start, "1" is run as service and "2" is prevent sleep; SaveSetting runs
        /// for any CheckBox sender, even one whose Tag matches no case.
        /// </summary>
        protected void btnCheckBox_Click(object? sender, RoutedEventArgs re)
        {
            if (sender is CheckBox c)
            {
                if (c.Tag is string stag)
                    switch (stag)
                    {
                        case "0":
                            AppDataPath.Instance.Setting.AutoRun = cbReStart.IsChecked.Value;
                            // The service option depends on auto-start, so clearing auto-start
                            // also clears the service box and its setting before the plists are
                            // updated.
                            if (!cbReStart.IsChecked.Value)
                            {
                                cbRunInService.IsChecked = false;
                                AppDataPath.Instance.Setting.RunAsService = false;
                            }
                            RegistryHelper.RegisterInStartup(appName, AppDataPath.Instance.Setting.AutoRun);

                            if (AppDataPath.Instance.Setting.AutoRun)
                                XPCBridge.GetInstance().SetRunAtLoadOfPlist("/Library/LaunchAgents/com.WellaNo.TeamAnywhere.agent.plist", 1);
                            else
                                XPCBridge.GetInstance().SetRunAtLoadOfPlist("/Library/LaunchAgents/com.WellaNo.TeamAnywhere.agent.plist", 0);

                            // This reads RunAsService after the lines above, so turning auto-start
                            // off also writes 0 to the service plist.
                            if (AppDataPath.Instance.Setting.RunAsService)
                                XPCBridge.GetInstance().SetRunAtLoadOfPlist("/Library/LaunchAgents/com.WellaNo.TeamAnywhereService.agent.plist", 1);
                            else
                                XPCBridge.GetInstance().SetRunAtLoadOfPlist("/Library/LaunchAgents/com.WellaNo.TeamAnywhereService.agent.plist", 0);

                            break;
                        case "1":
                            // Enabling the service forces auto-start on, but RunAsService itself
                            // is left to whoever handles OnEnableService.
                            if (cbRunInService.IsChecked.Value)
                            {
                                cbReStart.IsChecked = true;
                                AppDataPath.Instance.Setting.AutoRun = true;
                                OnEnableService?.Invoke(this, new EventArgs());
                            }
                            else
                            {
                                // In this branch the box is unchecked, so false is stored and the
                                // service plist's run-at-load flag is set to 0.
                                AppDataPath.Instance.Setting.RunAsService = cbRunInService.IsChecked.Value;
                                if (!AppDataPath.Instance.Setting.RunAsService)
                                    XPCBridge.GetInstance().SetRunAtLoadOfPlist("/Library/LaunchAgents/com.WellaNo.TeamAnywhereService.agent.plist", 0);
                            }
                            break;
                        case "2": //allow to sleep/prevent sleep
                            AppDataPath.Instance.Setting.PreventSleep = cbSleep.IsChecked.Value;
                            // The flag is inverted: PreventSleep true gives AllowSleep(false),
                            // which calls CheckPermission.PreventSleep.
                            AllowSleep(!AppDataPath.Instance.Setting.PreventSleep);
                            break;
                    }
                AppDataPath.Instance.SaveSetting();
            }
        }

        private void AllowSleep(bool allow)
        {
            // Invoke runs the delegate on the UI thread and waits for it to finish, so the caller
            // can be on any thread.
            Dispatcher.UIThread.Invoke(() =>
            {
                if (allow)
                    CheckPermission.Instance.AllowSleep();
                else
                    CheckPermission.Instance.PreventSleep();
            });
        }

        /// <summary>
        /// Public and marshalled to the UI thread so the host can call it from a background
        /// callback after trying to enable the service.
        /// </summary>
        public void RestoreSeviceSetting()
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                cbRunInService.IsChecked = AppDataPath.Instance.Setting.RunAsService;
            });
        }

        /// <summary>
        /// Enters edit mode with the current name prefilled and the caret placed after its last
        /// character.
        /// </summary>
        protected void btnChange_Click(object? sender, RoutedEventArgs re)
        {
            btReName.IsVisible = false;
            tbName.IsVisible = false;
            txtLocalName.IsVisible = true;
            txtLocalName.Text = tbName.Text;
            txtLocalName.CaretIndex = txtLocalName.Text.Length;
            txtLocalName.Focus();
        }


        private void OnKeyDown(object? sender, KeyEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                if (e.Key == Key.Return)
                {
                    // An empty entry falls back to the stored name, so Return never commits an
                    // empty name.
                    if (string.IsNullOrEmpty(textBox.Text))
                    {
                        textBox.Text = AppDataPath.Instance.Conf.DeviceName;
                    }

                    tbName.Text = textBox.Text;

                    btReName.IsVisible = true;
                    tbName.IsVisible = true;
                    txtLocalName.IsVisible = false;
                }
                // This runs for every key, not only Return, and KeyDown fires before the key's
                // character is added, so the stored name is the text as it was when the key went
                // down.
                AppDataPath.Instance.Conf.DeviceName = textBox.Text;
                AppDataPath.Instance.SaveConfig();
            }
        }


        /// <summary>
        /// Moving focus to the clicked element takes it away from a focused text box.
        /// </summary>
        private void OnBackgroundClicked(object? sender, PointerPressedEventArgs e)
        {

            (sender as IInputElement)?.Focus();
        }

        /// <summary>
        /// Commits the same way as Return does: an empty text falls back to the stored name, edit
        /// mode ends, and the name is saved.
        /// </summary>
        private void OnTextBoxLostFocus(object? sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                if (string.IsNullOrEmpty(textBox.Text))
                {
                    textBox.Text = AppDataPath.Instance.Conf.DeviceName;
                }

                tbName.Text = textBox.Text;

                btReName.IsVisible = true;
                tbName.IsVisible = true;
                txtLocalName.IsVisible = false;

                AppDataPath.Instance.Conf.DeviceName = textBox.Text;
                AppDataPath.Instance.SaveConfig();
            }
        }

        /// <summary>
        /// Holds public fields for server and current version numbers, a download URL and an
        /// auto-update flag.
        /// </summary>
        public class VersionInfo
        {
            public string SerVerNumber;
            public string CurrVerNumber;
            public string SerVerDFUrl;
            public bool AutoUpdate;

            public VersionInfo() { }
        }
    }
}
