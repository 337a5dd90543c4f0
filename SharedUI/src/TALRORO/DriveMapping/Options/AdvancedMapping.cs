/*
 * Options page for advanced drive mapping, built on OptionControlBase. The constructor loads the
 * XAML and looks up the named controls. Settings_Loaded binds the grid to the shared
 * StaticView.vmSettings, and btnSave_Click saves that same object, so edits made in the grid are
 * what get saved. The other button handlers either call a proxy-server method and show its reply,
 * or open web pages in the default browser through an autologon URL carrying the WebDAV session
 * ID.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.Options;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.ViewModel;
using TALRORO.Common.Util;
using System;
using System.Diagnostics;

namespace TALRORO.DriveMapping.Options
{
    /// <summary>
    /// TALRORO.DriveMapping.Options.AdvancedMapping class contains methods to handle the event of Options—AdvancedMapping
    /// </summary>
    public partial class AdvancedMapping : OptionControlBase
    {
        /// <summary>
        /// Instance the AdvancedMapping object
        /// </summary>
        public AdvancedMapping()
        {
            // InitializeComponent throws InvalidOperationException if either named control is
            // missing from the XAML, so construction fails instead of leaving a null field.
            InitializeComponent();
            toIntitilizeData = true;
        }

        /// <summary>
        /// Start to initlialize the component
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            gridAdvanceMapping = this.FindControl<Grid>("gridAdvanceMapping") ?? throw new InvalidOperationException("gridAdvanceMapping not found.");
            btRepair = this.FindControl<Button>("btRepair") ?? throw new InvalidOperationException("btRepair not found.");
        }

        private void btRepair_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                // The repair method is called with an empty argument string, and a null or empty
                // reply skips the message box without telling the user.
                string jsonStr = ProxyServer.ExecRemoteMethod("DRIVEMGR_REPAIR_DRIVE_COMPOMENT", "");
                if (!string.IsNullOrEmpty(jsonStr))
                {
                    // The reply is read as JSON of FuncResult<bool>, and a null result after
                    // deserializing also shows nothing.
                    var funcResult = Newtonsoft.Json.JsonConvert.DeserializeObject<TALRORO.WindowsPhoneDataEntities.MOD.FuncResult<bool>>(jsonStr);
                    if (funcResult != null)
                    {
                        // Both branches show the server's Description text, so the Result flag
                        // does not change what the user sees.
                        if (funcResult.Result)
                        {
                            CustomMsgBox.Show(funcResult.Description, _windowBase, "");
                        }
                        else
                        {
                            CustomMsgBox.Show(funcResult.Description, _windowBase, "");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the remote call or from JSON parsing are only logged as the
                // message text, and no dialog is shown.
                TALRORO.Common.Util.LogUtil.LogError("[AdvancedMapping] Error repairing Dokan: " + ex.Message);
            }
        }

        private void btManagerLockList_Click(object? sender, RoutedEventArgs e)
        {
            // api_host is joined to the format string before formatting, so {0} takes the session
            // ID, and gotoURL chooses the lock list page opened after autologon.
            Uri urlGoToWeb = new Uri(String.Format(APIUtil.api_host + "/secure/autologon.aspx?sesID={0}&gotoURL=/file/locklist.aspx", Singleton<WebDAVSystem>.Instance.SessionID));
            try
            {
                // 创建一个进程实例 
                Process process = new Process
                {
                    // 设置进程启动信息 
                    StartInfo = new ProcessStartInfo(urlGoToWeb.AbsoluteUri)
                    {
                        UseShellExecute = true // 使用系统默认的shell来启动进程 
                    }
                };

                // 启动进程 
                process.Start();
            }
            catch
            {

            }
        }

        private void btSetCloudOptions_Click(object? sender, RoutedEventArgs e)
        {
            // Same autologon pattern as the lock list button, but gotoURL points to the customer
            // options page.
            Uri urlGoToWeb = new Uri(String.Format(APIUtil.api_host + "/secure/autologon.aspx?sesID={0}&gotoURL=/secure/CustOption.aspx", Singleton<WebDAVSystem>.Instance.SessionID));
            try
            {
                // 创建一个进程实例 
                Process process = new Process
                {
                    // 设置进程启动信息 
                    StartInfo = new ProcessStartInfo(urlGoToWeb.AbsoluteUri)
                    {
                        UseShellExecute = true // 使用系统默认的shell来启动进程 
                    }
                };

                // 启动进程 
                process.Start();
            }
            catch
            {

            }
        }

        public override OptionControlBase NewInstance()
        {
            // The new instance runs the constructor again, which reloads the XAML and looks up the
            // controls again.
            return new AdvancedMapping();
        }

        protected override void Settings_Loaded(object? sender, EventArgs e)
        {
            // Post queues the binding on the UI thread to run later, and any exception inside it
            // is swallowed.
            Avalonia.Threading.Dispatcher.UIThread.Post(new Action(
             () =>
             {
                 try
                 {
                     if (gridAdvanceMapping != null)
                     {
                         this.gridAdvanceMapping.DataContext = StaticView.vmSettings;
                     }
                 }
                 catch
                 {
                 }
             }));
        }
        
        private void cbxEnableSubst_Checked(object? sender, RoutedEventArgs e)
        {

        }

        private void btnSave_Click(object? sender, RoutedEventArgs e)
        {
            StaticView.vmSettings.SaveData();
            // The success text comes from the resource key SaveSettingsSuccess and is shown only
            // after SaveData returns, because an exception there leaves the handler first.
            CustomMsgBox.Show(GetResString("SaveSettingsSuccess"), _windowBase, "");
        }
    }
}
