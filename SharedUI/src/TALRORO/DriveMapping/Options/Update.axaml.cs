/*
 * Options page for updates: a manual check for a newer version, a link to download it, and a
 * switch that turns automatic checks off. One button works in two states held in its Tag. In the
 * "100" state it asks the update API for the latest version on a background call. If that version
 * is newer, it stores the download URL and moves the button to "101", where a click opens that
 * URL. The time of each completed check is kept in the current user's registry and shown again.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using TALRORO.APILibrary.MOD;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.Options;
using TALRORO.WindowsPhoneDataEntities.MOD;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Web;

namespace TALRORO.DriveMapping.Options
{
    public partial class Update : OptionControlBase
    {
        /// <summary>
        /// Download URL from the last check that found a newer version; it is only read when the
        /// button is in its "101" state.
        /// </summary>
        private string download = "";
        public Update()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it writes to the controls that
            // InitializeComponent looks up.
            UpdateCheckUpdateDate();
        }

        /// <summary>
        /// Each lookup throws if the XAML has no control of that name, so a renamed element fails
        /// when the page is built rather than on first use.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            gridUpdate = this.FindControl<Grid>("gridUpdate") ?? throw new InvalidOperationException("gridUpdate not found.");
            cbxDisableAutomaticallyCheckForpdates = this.FindControl<CheckBox>("cbxDisableAutomaticallyCheckForpdates") ?? throw new InvalidOperationException("cbxDisableAutomaticallyCheckForpdates not found.");
            tbUpdateTips = this.FindControl<TextBlock>("tbUpdateTips") ?? throw new InvalidOperationException("tbUpdateTips not found.");
            tbCheckUpdteDate = this.FindControl<TextBlock>("tbCheckUpdteDate") ?? throw new InvalidOperationException("tbCheckUpdteDate not found.");
            btnUpdate = this.FindControl<Button>("btnUpdate") ?? throw new InvalidOperationException("btnUpdate not found.");
            btnFeedBack11 = this.FindControl<Button>("btnFeedBack11") ?? throw new InvalidOperationException("btnFeedBack11 not found.");
            bottomBtns = this.FindControl<StackPanel>("bottomBtns") ?? throw new InvalidOperationException("bottomBtns not found.");
        }

        private void UpdateCheckUpdateDate()
        {
            var dte = GetCheckedUpdateTime();
            // A missing or empty stored time hides the date line instead of showing an empty
            // message.
            if (!string.IsNullOrEmpty(dte))
            {
                if (tbCheckUpdteDate != null)
                {
                    tbCheckUpdteDate.IsVisible = true;
                    tbCheckUpdteDate.Text = string.Format(GetResString("CheckedVersionUpdateTime"), dte);
                }
            }
            else
            {
                if (tbCheckUpdteDate != null)
                {
                    tbCheckUpdteDate.IsVisible = false;
                }
            }
            // The config stores "enable" but the checkbox means "disable", hence the negation: a
            // stored "true" leaves the box unchecked.
            bool isAuto = StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("EnableAutomaticallyCheckForpdates"));
            if (cbxDisableAutomaticallyCheckForpdates != null)
            {
                cbxDisableAutomaticallyCheckForpdates.IsChecked = !isAuto;
            }
        }

        private string GetCheckedUpdateTime()
        {
            // The entry assembly can be null, so the executing assembly's version is the fallback.
            var ver = Assembly.GetEntryAssembly()?.GetName().Version ?? Assembly.GetExecutingAssembly().GetName().Version;
            // Retrieve value
            RegistryHelper helper = new RegistryHelper();
            // The value name is the version string plus "CheckedTime", so each installed version
            // keeps its own time and a new version starts with none shown.
            string retrievedValue = helper.GetStringValue(Registry.CurrentUser, @"SOFTWARE\WellaNo\CloudDrive", ver.ToString() + "CheckedTime");
            return retrievedValue;
        }
        private void SetCheckeUpdateTime()
        {
            // Month/day/year with a 12-hour clock and an AM/PM marker; this text is shown as-is by
            // UpdateCheckUpdateDate.
            var dtt = DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
            if (!string.IsNullOrEmpty(dtt))
            {
                var ver = Assembly.GetEntryAssembly()?.GetName().Version ?? Assembly.GetExecutingAssembly().GetName().Version;
                RegistryHelper helper = new RegistryHelper();
                helper.SetStringValue(Registry.CurrentUser, @"SOFTWARE\WellaNo\CloudDrive", ver.ToString() + "CheckedTime", dtt);
            }
        }


        public override OptionControlBase NewInstance()
        {
            // Lets the options host create a fresh copy of this page.
            return new Update();
        }

        private void btnUpdate_Click(object? sender, RoutedEventArgs e)
        {
            // The Tag is later set to the integer 101, whose ToString gives "101", so both
            // comparisons below still match.
            string tg = btnUpdate?.Tag?.ToString() ?? "";
            if (tg.Equals("100"))
            {
                Version ver = Assembly.GetEntryAssembly()?.GetName().Version ?? Assembly.GetExecutingAssembly().GetName().Version;

                // Hiding first clears any indicator still showing before the new one appears.
                HideLoading();
                ShowLoading(GetResString("UpdateCheckingForUpdates"));
                AsyncUI.AsyncRun<FuncResult<WebDAVUpdateModel>>(() => { return Singleton<APIUtil>.Instance.APIUpdateDMT(1, "latest"); },
                   result =>
                   {
                       HideLoading();
                       if (result.Result)
                       {
                           try
                           {
                               string newVer = result.ObjValue.Version;
                               Version newVersion = new Version(0, 0, 0, 0);
                               bool isSccuess = false;
                               if (!string.IsNullOrEmpty(newVer))
                               {
                                   isSccuess = Version.TryParse(newVer, out newVersion);
                               }
                               if (isSccuess)
                               {
                                   // A malformed URL throws here, which skips recording the check
                                   // time and falls to the catch below.
                                   Uri uri = new Uri(result.ObjValue.DownloadUrl);
                                   if (ver < newVersion)
                                   {
                                       download = uri.AbsoluteUri;
                                       if (tbUpdateTips != null)
                                       {
                                           tbUpdateTips.Text = GetResString("NewVersionMsg");
                                       }
                                       if (btnUpdate != null)
                                       {
                                           btnUpdate.Tag = 101;
                                           btnUpdate.Content = GetResString("UpdateDownload");
                                       }
                                   }
                                   else
                                   {
                                       if (tbUpdateTips != null)
                                       {
                                           // Only Major.Minor.Build of the running version is
                                           // shown; the revision is dropped.
                                           tbUpdateTips.Text = string.Format(GetResString("VersionNum"), ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.Build.ToString());
                                       }
                                   }
                               }
                               else
                               {
                                   if (tbUpdateTips != null)
                                   {
                                       tbUpdateTips.Text = string.Format(GetResString("VersionNum"), ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.Build.ToString());
                                   }
                               }
                               // The time is saved after any reply that parsed without an
                               // exception, including when no update was found, and the label is
                               // refreshed at once.
                               SetCheckeUpdateTime();
                               UpdateCheckUpdateDate();
                           }
                           catch (Exception ex)
                           {
                               LogUtil.LogError(ex.Message + "---" + ex.StackTrace);
                               if (tbUpdateTips != null)
                               {
                                   tbUpdateTips.Text = string.Format(GetResString("VersionNum"), ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.Build.ToString());
                               }
                           }
                       }
                       else
                       {
                           if (tbUpdateTips != null)
                           {
                               tbUpdateTips.Text = string.Format(GetResString("VersionNum"), ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.Build.ToString());
                           }
                       }
                   });
                // Logged as soon as the check starts, before the reply arrives.
                LogUtil.LogInfo("Manually check update at " + DateTime.Now.ToString());
            }
            else if (tg.Equals("101"))
            {
                try
                {
                    // Only absolute http or https URLs are opened; an empty or other value does
                    // nothing.
                    if (Uri.TryCreate(download, UriKind.Absolute, out Uri? target)
                        && (target.Scheme == Uri.UriSchemeHttps || target.Scheme == Uri.UriSchemeHttp))
                    {
                        // UseShellExecute hands the URL to the operating system, which opens it in
                        // the default browser.
                        Process.Start(new ProcessStartInfo(target.AbsoluteUri) { UseShellExecute = true });
                    }
                }
                catch { }
            }
        }

        private void btnAutomaticallyUpdate_Click(object? sender, RoutedEventArgs e)
        {
            // A null IsChecked is treated as unchecked, so the setting is saved as enabled.
            if (cbxDisableAutomaticallyCheckForpdates?.IsChecked ?? false)
            {
                WebDAVConfigHelper.Singleleton.SetValue("EnableAutomaticallyCheckForpdates", "false");
            }
            else
            {
                WebDAVConfigHelper.Singleleton.SetValue("EnableAutomaticallyCheckForpdates", "true");
            }
        }
    }
}
