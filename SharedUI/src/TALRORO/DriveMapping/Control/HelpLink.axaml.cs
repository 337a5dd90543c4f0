/*
 * Shows a localized help text and opens a help web page when its link is clicked, but hides the
 * whole control unless the configured API host contains one particular name.
 */
using System;
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using TALRORO.DriveMapping.Code;

namespace TALRORO.DriveMapping.Control
{
    public partial class HelpLink : UserControl
    {

        public HelpLink()
        {
            this.InitializeComponent();
            TextBlock _text = this.FindControl<TextBlock>("helpText");
            if (_text != null)
            {
                _text.Text = ResManager.GetResString("LogonHelp");
            }
            // The host is lowercased before the substring test, so the match ignores case.
            if (!APIUtil.api_host.ToLower().Contains("wellano"))
                this.IsVisible = false;

        }

        private void hyperlink0_Click(object sender, RoutedEventArgs e)
        {
            string uriToLaunch = "http://www.wellano.com/help/doc/EnterpriseWebDAVSolution/EnterpriseWebDAV-DriveMapping.htm";
            // UseShellExecute lets the operating system open the address with its default handler
            // instead of running it as a program.
            ProcessStartInfo psi = new ProcessStartInfo(uriToLaunch) { UseShellExecute = true };
            Process.Start(psi);
        }
    }
}
