using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRORO.APILibrary.MOD;
using TALRORO.Common;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using TALRORO.WindowsPhoneDataEntities.MOD;
using TALRORO.DriveMapping.Code;
using TALRORO.Common.Util;
using System.Reflection;
using TALRORO.DriveMapping.Control;
using TALRORO.Common.Share;
using System.IO;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using WindowBase = TALRORO.DriveMapping.Code.WindowBase;

namespace TALRORO.DriveMapping
{
    public partial class About : WindowBase
    {
        /// <summary>
        /// These fields are static, so all instances share them and each constructor call
        /// overwrites them.
        /// </summary>
        private static string _version="";
        private static string _build = "";
        private Image? _imgBanner;
        private TextBlock? _txtBuild;
        private TextBlock? _copyright;

        public About()
        {
            // This must run before FindControl, because the named controls only exist once the
            // XAML is loaded.
            this.InitializeComponent();
            _imgBanner = this.FindControl<Image>("imgBanner");
            _txtBuild = this.FindControl<TextBlock>("txtBuild");
            _copyright = this.FindControl<TextBlock>("Copyright");
            // Both banners go through LoadBitmap, which returns null for anything that is not an
            // absolute avares URI.
            if(Singleton<WebDAVSystem>.Instance.IsStoreApp)
            {
                _imgBanner!.Source = LoadBitmap("avares://SharedUI/Resources/en-us/AboutBanner-ms-store.png");
            }
            else
                _imgBanner!.Source = LoadBitmap("avares://SharedUI/Resources/en-us/AboutBanner.png");

            // The entry assembly's version is preferred; the executing assembly is the fallback
            // when GetEntryAssembly returns null.
            Version ver = Assembly.GetEntryAssembly()?.GetName().Version ?? Assembly.GetExecutingAssembly().GetName().Version!;

            _version = ResManager.GetResString("Version");
            // Revision is dropped, so version 5.2.1300.0 in a 64-bit process reads "Version 5.2
            // <VersionBuild text> 1300 (x64)".
            _build = "Version " + ver.Major.ToString() + "." + ver.Minor.ToString() + " " + ResManager.GetResString("VersionBuild") + " " + ver.Build.ToString() + (Environment.Is64BitProcess ? " (x64)" : " (x86)");
            _txtBuild!.Text = _build;

            // The year defaults to now and is replaced by the assembly file's last-write year; an
            // empty Location fails File.Exists, and IO errors are only logged.
            DateTime now1 = DateTime.Now;
            var year = now1.Year;
            try
            {
                string fullPath = Assembly.GetExecutingAssembly().Location;
                if (File.Exists(fullPath))
                {
                    DateTime lastWriteTime = File.GetLastWriteTime(fullPath);
                    year = lastWriteTime.Year;
                }
            }
            catch(Exception ex)
            {
                LogUtil.LogError(ex);
            }

            _copyright!.Text = $"© 2003-{year} ";
            
            this.Title = About.GetResString("AboutTitle")+" "+AppDataPath.Instance.AssemVersion;

        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// ShowDialog is not awaited, so Show returns without waiting for the dialog to close.
        /// </summary>
        public static void Show(Window parentWindow)
        {
            About a = new About();
            a.ShowDialog(parentWindow);

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnAboutCheckUpdates_Click(object sender, RoutedEventArgs e)
        {
            Version ver = Assembly.GetEntryAssembly()?.GetName().Version ?? Assembly.GetExecutingAssembly().GetName().Version!;
            // The first lambda makes the update request, and the delegate receives its FuncResult.
            AsyncUI.AsyncRun<FuncResult<WebDAVUpdateModel>>(() => Singleton<APIUtil>.Instance.APIUpdateDMT(1, "latest"),delegate(FuncResult<WebDAVUpdateModel> result)
            {
                if (result.Result)
                {
                    try
                    {
                        string remoteVersion = result.ObjValue.Version;
                        Version remoteVer = new Version(0, 0, 0, 0);
                        bool parseResult = false;
                        if( !String.IsNullOrEmpty(remoteVersion))
                        {
                            parseResult= Version.TryParse(remoteVersion, out remoteVer);
                        }
                      
                        if (parseResult)
                        {
                            // A null or malformed DownloadUrl throws here into the catch, which
                            // skips both the message and SetCheckeUpdateTime.
                            Uri download_Url = new Uri(result.ObjValue.DownloadUrl);
                           
                            // The comparison is by component: local 5.2.1300.0 against remote
                            // "5.2.1301" is smaller at Build, so the prompt is shown. Remote
                            // "5.2.1300" has Revision -1, so the local version is larger and no
                            // prompt appears.
                            if (ver < remoteVer)
                            {
                                String msg = string.Format(ResManager.GetResString("VersionMsg"), result.ObjValue.Version);
                                var onResult = CustomMsgBox.ShowYesOrNo(msg, this);
                                // A null result (dialog dismissed) and false both leave the link
                                // unopened.
                                if( onResult!= null)
                                {
                                    if(onResult==true)
                                    {
                                        string url = download_Url.AbsoluteUri;
                                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
                                    }
                                }                                            

                            }
                            else
                            {
                                String msg = string.Format(ResManager.GetResString("VersionNum"), ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.Build.ToString());                               
                                CustomMsgBox.Show(msg, this);
                            }                                                                                                
                        }
                        else
                        {
                            String msg2 = string.Format(ResManager.GetResString("VersionNum"), ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.Build.ToString());
                            CustomMsgBox.Show(msg2, this);
                        }
                        // The check time is recorded only when the request succeeded and no
                        // exception was thrown above.
                        this.SetCheckeUpdateTime();
                    }
                    catch (Exception ex)
                    {
                        LogUtil.LogError(ex.Message+"---"+ex.StackTrace);
                    }                   
                }
                else
                {
                    // A failed request shows the same current-version message as an up-to-date
                    // check.
                    String msg = string.Format(ResManager.GetResString("VersionNum"), ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.Build.ToString());
                    CustomMsgBox.Show(msg, this);
                }
            });
        }

        private void SetCheckeUpdateTime() 
        {

            // The date separator and the AM/PM designator follow the current culture.
            string time = System.DateTime.Now.ToString("MM/dd/yyyy hh:mm tt");
            if (!String.IsNullOrEmpty(time))
            {
                // The value name is prefixed with the executing assembly's full version, for
                // example "5.2.1300.0CheckedTime", so each version keeps its own time; registry
                // errors are ignored.
                Version ver = Assembly.GetExecutingAssembly().GetName().Version!;
                RegistryHelper regOption = new RegistryHelper();
                try
                {
                    regOption.SetStringValue(Microsoft.Win32.Registry.CurrentUser, "SOFTWARE\\WellaNo\\CloudDrive", ver.ToString() + "CheckedTime", time);
                }
                catch
                {
                }
            }
        }


        private void tutorialVideo_MouseUp(object sender, PointerPressedEventArgs e)
        {
            OpenUrl("https://www.vendor.example/help/supportvideos/video-for-win-dmt.aspx");
        }

        /// <summary>
        /// Because the handler is async void, an exception from ShowAsync is not returned to any
        /// caller.
        /// </summary>
        private async void introduction_MouseUp(object sender, PointerPressedEventArgs e)
        {
            await Introduction.ShowAsync(this);
        }

        private void software_MouseUp(object sender, PointerPressedEventArgs e)
        {
            OpenUrl("https://www.vendor.example/file/df.aspx/publish/Software/WebDAV_Drive_Mapping_Manual.pdf");
        }

        private void wellano_MouseUp(object sender, PointerPressedEventArgs e)
        {
            OpenUrl(WellaNoSystem.Instance.UrlBase);
        }

        private void cloud_MouseUp(object sender, PointerPressedEventArgs e)
        {
            OpenUrl("https://www.recording-service.example");
        }
        private static void OpenUrl(string url)
        {
            try
            {
                // UseShellExecute is needed so that .NET opens the URL with the system's default
                // handler instead of treating it as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch
            {
                // 避免因外链打开失败导致窗口异常
            }
        }

        private static Bitmap? LoadBitmap(string uri)
        {
            // Only absolute avares URIs are accepted; any other input gives null rather than an
            // exception.
            if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsedUri) ||
                !parsedUri.Scheme.Equals("avares", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            using Stream stream = AssetLoader.Open(parsedUri);
            // The stream is disposed when the method returns, after the Bitmap constructor has
            // read it.
            return new Bitmap(stream);
        }
    }
}
