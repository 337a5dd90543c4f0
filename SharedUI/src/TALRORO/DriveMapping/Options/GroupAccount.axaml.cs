/*
 * Avalonia option panel whose buttons open web pages in the default browser: one URL read from a
 * resource string, and two auto-logon links built from the API host and the current WebDAV session
 * ID. Any launch failure is swallowed.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRORO.DriveMapping.Code.Options;
using System.Diagnostics;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.Code;
using TALRORO.Common.Util;

namespace TALRORO.DriveMapping.Options;

public partial class GroupAccount : OptionControlBase
{

    public GroupAccount()
    {
        InitializeComponent();
    }

    private void watchVideoButton_Click(object? sender, RoutedEventArgs e)
    {
        var url = GetResString("DescriptionGroupAccount2");
        try
        {
            // UseShellExecute lets the OS open the URL with its default handler instead of running
            // it as a program.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch
        { }
    }

    public override OptionControlBase NewInstance()
    {
        return new GroupAccount();
    }

    private void btnFreeUpgradeToGroupAccount_Click(object? sender, RoutedEventArgs e)
    {
        CustomMsgBox.Show(GetResString("msgWinsettingstr"), this._windowBase, "");
        // The session ID fills {0}, and gotoURL carries an absolute address on the same host.
        var link = new Uri(string.Format(APIUtil.api_host + "/api/secure/autologon.aspx?sesID={0}&gotoURL=" + APIUtil.api_host + "/secure/Subscribe.aspx" , Singleton<WebDAVSystem>.Instance.SessionID));
        try
        {
            Process.Start(new ProcessStartInfo(link.AbsoluteUri) { UseShellExecute = true });
        }
        catch { }
    }

    private void btnLaunchGroupAdminTool_Click(object? sender, RoutedEventArgs e)
    {
        // This link omits the "/api" segment and passes a relative gotoURL.
        var link = new Uri(string.Format(APIUtil.api_host + "/secure/autologon.aspx?sesID={0}&gotoURL=/Desktop.aspx", Singleton<WebDAVSystem>.Instance.SessionID));
        try
        {
            Process.Start(new ProcessStartInfo(link.AbsoluteUri) { UseShellExecute = true });
        }
        catch { }
    }
}
