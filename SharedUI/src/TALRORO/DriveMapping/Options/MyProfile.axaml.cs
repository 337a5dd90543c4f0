/*
 * Options page that shows the current customer's profile by setting a grid's DataContext to the
 * customer held by the WebDAVSystem singleton. Binding runs at construction, on load and in the
 * account-loaded override, and each time posts the assignment to the UI thread. When there is no
 * customer or no username, it also fetches the profile through APIUtil in the background and
 * rebinds afterwards. The refresh button clears the binding and shows a loading indicator while
 * the page is visible. It then reloads the profile and basic info off the UI thread, hides the
 * indicator, rebinds and asks the main window to refresh its account display.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.Options;
using TALRORO.DriveMapping.Resources;
using System;
using TALRORO.Common.Util;

namespace TALRORO.DriveMapping.Options
{
    public partial class MyProfile : OptionControlBase
    {
        public MyProfile()
        {
            InitializeComponent();
            toIntitilizeData = true;
            BindProfileData();
            // OnLoaded 会在控件加载后自动调用 BindProfileData()
        }

        /// <summary>
        /// Throws if the grid is missing from the loaded markup, so the later null checks on
        /// gridMyProfile only guard calls that happen before this runs.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            gridMyProfile = this.FindControl<Grid>("gridMyProfile") ?? throw new InvalidOperationException("gridMyProfile not found.");
        }
        
        protected override void MyAccount_Loaded(object sender, EventArgs e)
        {
            // 重新绑定数据，确保显示最新的数据
            BindProfileData();
        }
        
        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);
            // The constructor has already bound once, so if the customer is still empty, a second
            // background fetch can start here.
            BindProfileData();
        }
        
        /// <summary>
        /// 绑定用户数据到界面控件
        /// </summary>
        private void BindProfileData()
        {
            // 确保在 UI 线程中更新绑定
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                try
                {
                    if (gridMyProfile != null)
                    {
                        gridMyProfile.DataContext = Singleton<WebDAVSystem>.Instance.CurrentCustomer;
                    }
                }
                catch (Exception exp)
                {
                    // Binding errors are shown to the user in a message box owned by _windowBase
                    // instead of being thrown out of the posted callback.
                    Control.CustomMsgBox.Show(exp.Message, _windowBase, "");
                }
            });
            // 如果用户数据为空，从API获取最新用户信息
            if (Singleton<WebDAVSystem>.Instance.CurrentCustomer == null || 
                string.IsNullOrWhiteSpace(Singleton<WebDAVSystem>.Instance.CurrentCustomer.Username))
            {
                // The fetch is skipped once a username exists, so updated server data appears only
                // through the refresh button.
                AsyncUI.AsyncRun(() =>
                {
                    Singleton<APIUtil>.Instance.ApiGetMyProfile();
                    return true;
                }, (_) =>
                {
                    // 数据获取完成后，更新界面
                    Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                    {
                        if (gridMyProfile != null)
                        {
                            gridMyProfile.DataContext = Singleton<WebDAVSystem>.Instance.CurrentCustomer;
                        }
                    });
                });
            }
        }
        public override OptionControlBase NewInstance()
        {
            return new MyProfile();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // 如果控件可见，始终显示进度窗口
            if (this.IsVisible)
            {
                // 显示进度窗口
                ShowLoading(GetResString(nameof(TextResx.btnRefresh)) + "...");
            }
            // 清空界面绑定
            if (gridMyProfile != null)
            {
                // Blanks the displayed fields until BindProfileData rebinds in the completion
                // callback.
                gridMyProfile.DataContext = null;
            }
            // 异步刷新用户信息
            AsyncUI.AsyncRun(() =>
            {
                // 请求最新的用户信息
                Singleton<APIUtil>.Instance.ApiGetMyProfile();
                // 刷新 BasicInfo 数据
                ViewModel.StaticView.vmBasicInfo.LoadData();
                return true;
            }, (_) =>
            {
                // 隐藏进度窗口
                HideLoading();
                // 更新界面绑定
                BindProfileData();
                // 更新主窗口的账户显示
                try
                {
                    // Any failure here is swallowed, because the loading indicator is already
                    // hidden and the profile is already rebound.
                    MainWindow._mainW?.MyaccountRefresh();
                }
                catch
                {
                    // 这里忽略异常
                }
            });
        }
    }
}
