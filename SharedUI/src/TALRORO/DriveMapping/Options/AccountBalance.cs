/*
 * Shows the account balance in an options panel by pointing a grid's DataContext at the shared
 * StaticView.vmBasicInfo.Balance. Binding happens at construction, on load and after a refresh. If
 * the shared info or its balance is missing, it is initialized first and the grid is rebound. The
 * deposit button opens a browser to an autologon URL carrying the current session ID. Refresh
 * empties the grid, reloads the profile and view model, then rebinds and asks the main window to
 * refresh.
 */
using System;
using Avalonia.Interactivity;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.Options;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.ViewModel;
using System.Diagnostics;
using TALRORO.Common.Util;


namespace TALRORO.DriveMapping.Options
{
    public partial class AccountBalance : OptionControlBase
    {


        public AccountBalance()
        {
            InitializeComponent();
            toIntitilizeData = true;        // so that control will be reinitialized when parent is visible.
            BindBalanceData();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            gridAccountBlance = this.FindControl<Grid>("gridAccountBlance") ?? throw new InvalidOperationException("gridAccountBlance not found.");
        }

        protected override void MyAccount_Loaded(object sender, EventArgs e)
        {
            BindBalanceData();
        }

        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);
            BindBalanceData();
        }

        void BindBalanceData()
        {
            // Posting defers the assignment to the UI thread, so callers on any thread can use
            // this method. Errors are shown in a message box instead of propagating.
            Dispatcher.UIThread.Post(() =>
            {
                try
                {
                    if (gridAccountBlance != null)
                    {
                        gridAccountBlance.DataContext = StaticView.vmBasicInfo?.Balance;
                    }
                }
                catch (Exception msg)
                {
                    CustomMsgBox.Show(msg.Message, _windowBase, "");
                }
            });


            // If the balance is missing, the posted binding above sets DataContext to null, so the
            // grid is bound again from the initialization callback.
            if (StaticView.vmBasicInfo == null || StaticView.vmBasicInfo.Balance == null)
            {


                StaticView.InitialvmBasicInfo((_, __) =>
                {
                    Dispatcher.UIThread.Post(() =>
                    {
                        if (gridAccountBlance != null)
                        {
                            gridAccountBlance.DataContext = StaticView.vmBasicInfo?.Balance;
                        }
                    });
                });
            }
        }
        public override OptionControlBase NewInstance()
        {
            return new AccountBalance();
        }

        private void btnDeposit_Click(object sender, RoutedEventArgs e)
        {

            CustomMsgBox.Show(GetResString("msgWinsettingstr"), _windowBase, "");

            // The session ID is formatted into an autologon URL whose gotoURL parameter leads to
            // the deposit page.
            Uri urldeposit = new Uri(string.Format(APIUtil.api_host + "/secure/autologon.aspx?sesID={0}&gotoURL=/secure/Deposit.aspx", Singleton<WebDAVSystem>.Instance.SessionID));

            try
            {
                // UseShellExecute lets the OS open the URL in the default browser. Launch failures
                // are ignored.
                Process.Start(new ProcessStartInfo(urldeposit.AbsoluteUri) { UseShellExecute = true });

            }
            catch { }
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible)
            {
                ShowLoading(GetResString("btnRefresh") + "...");
            }
            if (gridAccountBlance != null)
            {
                // Clearing the DataContext empties the grid while the data reloads.
                gridAccountBlance.DataContext = null;
            }

            AsyncUI.AsyncRun(() =>
            {
                // The profile is fetched before the shared view model reloads. The completion
                // delegate then hides the loading overlay and rebinds.
                Singleton<APIUtil>.Instance.ApiGetMyProfile();
                StaticView.vmBasicInfo.LoadData();
                return true;
            }, (_) =>
            {
                HideLoading();
                BindBalanceData();
                try
                {
                    // Errors from the main window refresh are swallowed, so they cannot undo this
                    // panel's rebinding.
                    MainWindow._mainW?.MyaccountRefresh();
                }
                catch { }
            });
        }

    }
}
