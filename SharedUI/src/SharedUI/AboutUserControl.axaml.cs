using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRORO.APILibrary.API;
using TALRORO.Common.Share;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;
using SharedUI.Resource;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.VisualTree;
using System.Runtime.InteropServices.ComTypes;
using ReactiveUI;

namespace SharedUI
{
    public partial class AboutUserControl : UserControl
    {
        public AboutUserControl()
        {
            InitializeComponent();
            // Text and image are set on Loaded rather than here, and they are set again each time
            // Loaded fires.
            this.Loaded += Window_Loaded;
        }

        /// <summary>
        /// Invoked with the message, the download URL (empty when no upgrade is offered) and which
        /// buttons the host should show.
        /// </summary>
        public Action<string, string, MessageBoxButtonType> CheckVersionBack;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The enum name is lowercased for display, so X64 appears as "(x64)".
            var currentRuntime = RuntimeInformation.ProcessArchitecture.ToString(); // current runtime
            VersionTextBlock.Text = AppResource.AboutVersion + AppDataPath.Instance.AssemVersion+" (" + currentRuntime.ToLower() + ")" ;
            string picturePath = AppContext.BaseDirectory;
            // Only the separator differs between the two branches; both resolve under
            // Resource/Assets beside the executable.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                this.ImageIcon.Source = new Avalonia.Media.Imaging.Bitmap($"{picturePath}\\Resource\\Assets\\icon.png");
            }
            else
            {
               ImageIcon.Source = new Avalonia.Media.Imaging.Bitmap($"{picturePath}/Resource/Assets/icon.png");
            }
            
            // Uses the local clock's year to fill the resource string's placeholder.
            var year = DateTime.Now;
            this.CopyrightTextBlock.Text = string.Format(AppResource.AboutCopyYear,year.Year);
        }

        private async void CheckUpdateClick(object sender, RoutedEventArgs e)
        {
            GeneralUserControl.VersionInfo vinfo = new GeneralUserControl.VersionInfo();
            TALRORO.APILibrary.API.APICheckVersion versionApi = null;
            string mesg = "";
            try
            {
                // Starts unsignaled, so the wait below blocks until the request's callback sets
                // it.
                ManualResetEvent mre = new ManualResetEvent(false);
                bool successed = false;
                versionApi = new APICheckVersion("WellaNo Team Anywhere", AppDataPath.Instance.AssemVersion);
                versionApi.ActionCallback += new Action<FuncResult<bool>>((fRet) =>
                {
                    successed = fRet.Result;
                    mre.Set();
                });
                versionApi.SendRequestToServer();
                // Waits on a worker thread, leaving the calling thread free, until the request's
                // callback sets the event; the fields read below are only taken after this returns.
                await Task.Run(() => mre.WaitOne());
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
            // Null only when the API object could not be constructed; if the request itself threw,
            // the result fields are still read and reported. Nothing is reported once this page has
            // left its window (the window closed or another page shown) while the check ran.
            if (versionApi == null || !this.IsAttachedToVisualTree())
            {
                return;
            }
            vinfo.AutoUpdate = versionApi.autoUpdate;
            vinfo.CurrVerNumber = AppDataPath.Instance.AssemVersion;
            vinfo.SerVerNumber = versionApi.newVersion;
            vinfo.SerVerDFUrl = versionApi.newVersionDFUrl;
            // An upgrade is offered only when the server version is newer and a download URL came
            // back; otherwise the up-to-date message is shown even if the server reported a higher
            // version.
            if (IsNewerVersion(vinfo.SerVerNumber, vinfo.CurrVerNumber) && !string.IsNullOrEmpty(vinfo.SerVerDFUrl))//Server version is newer than client version
            {
                mesg = "A new version of WellaNo Team Anywhere (V{0}) is available. Do you want to upgrade now?";
                CheckVersionBack?.Invoke(string.Format(mesg, vinfo.SerVerNumber), vinfo.SerVerDFUrl, MessageBoxButtonType.enum_YESNO);

            }
            else
            {
                mesg = "There are no updates available at this time. You are using the latest version of WellaNo Team Anywhere (ver {0})";
                CheckVersionBack?.Invoke(string.Format(mesg, vinfo.CurrVerNumber), "", MessageBoxButtonType.enum_OK);
               
            }

        }

        /// <summary>
        /// Parses both as System.Version when it can, so "1.10.0" beats "1.9.2". If either fails to
        /// parse, it falls back to a case-insensitive string comparison, where "1.10" would sort
        /// below "1.9".
        /// </summary>
        private static bool IsNewerVersion(string serverVersion, string currentVersion)
        {
            if (Version.TryParse(serverVersion, out Version server) && Version.TryParse(currentVersion, out Version current))
            {
                return server > current;
            }
            return string.Compare(serverVersion, currentVersion, true) > 0;
        }

        protected void btnClose_Click(object sender, RoutedEventArgs re)
        {
           
        }

        /// <summary>
        /// Each link handler passes a fixed address to BrowserUtil.
        /// </summary>
        private void OpenWellaNoWebsite(object sender, RoutedEventArgs e)
        {
            BrowserUtil.EVROVIAOpenUrl("https://www.storage-vendor.example/"); 
        }

        private void OpenSelneTorWebsite(object sender, RoutedEventArgs e)
        {
            BrowserUtil.EVROVIAOpenUrl("https://www.camera-service.example/");
        }
    }
}
