/*
 * Shows the signed-in customer's account through a view model bound as DataContext, and opens a
 * deposit page. At construction the view model is refreshed when the customer's Cash is empty and
 * reset otherwise; nothing happens without a customer. On load, under a macOS app sandbox, two
 * text blocks are hidden.
 */
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRORO.Common;
using TALRORO.Common.Util;
using PlatformAbstraction;
using SharedUI.ViewModels;

namespace SharedUI;

public partial class AccountUserControl : UserControl
{

    private AccountUserViewModel accountUserViewModel = new();

    public AccountUserControl()
    {
        InitializeComponent();
        // Bound before the refresh or reset so the UI shows this same instance's updates.
        DataContext = accountUserViewModel;
        if (WellaNoSystem.Instance.Customer != null)
        {
            if (string.IsNullOrEmpty(WellaNoSystem.Instance.Customer.Cash))
            {
                RefreshAccount();
            }
            else
            {
                accountUserViewModel.ResetAccount();
            }
        }

        // The sandbox check waits for Loaded, after the named text blocks exist.
        Loaded += GeneralUserControl_Loaded;
    }

    private void GeneralUserControl_Loaded(object? sender, RoutedEventArgs e)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            if (XPCBridge.GetInstance().IsAppSandbox())
            {
                TextBlock.IsVisible = false;
                CloudCashTextBlock.IsVisible = false;
            }
        }
    }

    public void RefreshAccount()
    {
        accountUserViewModel.RefreshAccount();
    }

    public void Deposit()
    {
        // The deposit path is wrapped in an auto-logon URL and opened in the browser.
        BrowserUtil.EVROVIAOpenUrl(WellaNoSystem.Instance.GetAutoLogonUrl("/secure/Deposit.aspx"));
    }
}
