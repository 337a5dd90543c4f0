using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using TALRORO.Common.Util;
using System;
using SharedUI.Resource;
using TALRORO.APILibrary;

using System.Threading;
using System.Threading.Tasks;
using TALRORO.APILibrary.API;
using System.Runtime.InteropServices;
using Avalonia.Media.Imaging;
using TALRORO.Common.Share;
using TALRORO.WindowsPhoneDataEntities.MOD;
using static SharedUI.GeneralUserControl;



namespace SharedUI
{
    public partial class AboutWindow : OBTARIO.SharedUI.MainUI.CustomizeWindowBase
    {
        /// <summary>
        /// constructor
        /// </summary>
        public AboutWindow()
        {
            InitializeComponent();
            // Minimizing is turned off before CreateTitle builds the title bar.
            this._bEnableMinimize = false;
            Avalonia.Controls.Border ab = this.CreateTitle(false, "");
            // The title is added only when the content is a Border wrapping a Grid; with any other
            // layout the window silently has no title bar.
            if (this.Content is Avalonia.Controls.Border content)
            {
                if (content.Child  is Avalonia.Controls.Grid grid)
                {
                    grid.Children.Add(ab);
                }
            }
            this.Loaded += Window_Loaded;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string processArchitecture = RuntimeInformation.ProcessArchitecture.ToString();

            // The architecture is lowercased, so X64 appears as "(x64)" after the assembly
            // version.
            VersionTextBlock.Text = AppResource.AboutVersion         + AppDataPath.Instance.AssemVersion +" (" +                      processArchitecture.ToLower() +")";
            string exePath = AppContext.BaseDirectory;
            // The path separator is picked per platform so the icon is found under the application
            // base directory on Windows and Unix-like systems.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                ImageIcon.Source = new Bitmap(exePath + @"\Resource\Assets\icon.png");
            else
                ImageIcon.Source = new Bitmap(exePath + @"/Resource/Assets/icon.png");

            DateTime dt = DateTime.Now;

            // The year comes from the local clock and fills the {0} placeholder in the resource
            // string.
            CopyrightTextBlock.Text = string.Format(AppResource.AboutCopyYear, dt.Year);
        }

        /// <summary>
        /// CheckUpgrade
        /// </summary>
        async private void CheckUpdateClick(object sender, RoutedEventArgs e)
        {

            VersionInfo verinfo = new VersionInfo();

            APICheckVersion api = null;
            string sMsg = "";
            try
            {
                // The event bridges the callback-based request to await, and WaitOne runs on a
                // pool thread so the UI thread stays responsive while waiting.
                ManualResetEvent mEvent = new ManualResetEvent(false);

                bool bSuccessed = false;

                api = new APICheckVersion("WellaNo Team Anywhere", AppDataPath.Instance.AssemVersion);
                api.ActionCallback += (fRet) =>
                {
                    bSuccessed = fRet.Result;
                    mEvent.Set();
    
                };
                api.SendRequestToServer();
                await Task.Run(() => mEvent.WaitOne());

            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }

            // Only a throw from the constructor leaves api null. A throw after construction still
            // falls through and reads whatever the api fields hold. Nothing is shown once the
            // window was closed while the check ran.
            if (api == null || !IsVisible)
                return;
   

            // These values are read from the api object after the callback has fired, or after an
            // exception.
            verinfo.AutoUpdate = api.autoUpdate;
            verinfo.CurrVerNumber = AppDataPath.Instance.AssemVersion;
            verinfo.SerVerNumber = api.newVersion;
            verinfo.SerVerDFUrl = api.newVersionDFUrl;

            int compareResult;
            // Version parsing compares numerically, so server "1.10.0" beats current "1.9.0" with
            // a positive result. The case-insensitive string fallback, used when either string
            // fails to parse, would rank "1.10.0" below "1.9.0".
            if (Version.TryParse(verinfo.SerVerNumber, out Version serverVersion) && Version.TryParse(verinfo.CurrVerNumber, out Version currentVersion))
                compareResult = serverVersion.CompareTo(currentVersion);
            else
                compareResult = string.Compare(verinfo.SerVerNumber, verinfo.CurrVerNumber, true);
          
            // The upgrade prompt appears only when the server version is newer and a download URL
            // is present. An older or equal version, an unparsable result or an empty URL all lead
            // to the up-to-date message.
            if (compareResult > 0 && !string.IsNullOrEmpty(verinfo.SerVerDFUrl))
            {
                sMsg = "A new version of WellaNo Team Anywhere (V{0}) is available. Do you want to upgrade now?";
                MessageBox msg = new MessageBox(string.Format(sMsg, verinfo.SerVerNumber), MessageBoxButtonType.enum_YESNO);
                msg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                await msg.ShowDialog(this);
                
                // The download link opens only after the user answers Yes in the modal dialog.
                if (msg.ReturnType == MessageBoxRetunType.enum_RETURN_YES)
                    BrowserUtil.EVROVIAOpenUrl(verinfo.SerVerDFUrl);
            }
            else
            {
                sMsg = "There are no updates available at this time. You are using the latest version of WellaNo Team Anywhere (ver {0})";
                MessageBox msg2 = new MessageBox(string.Format(sMsg, verinfo.CurrVerNumber), MessageBoxButtonType.enum_OK);
                msg2.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                await msg2.ShowDialog(this);

            }

        }

        /// <summary>
        /// btnClose_Click
        /// </summary>
        protected void btnClose_Click(object sender, RoutedEventArgs re)
            {
                this.Close();
            }


            private void OpenWellaNoWebsite(object sender, RoutedEventArgs e)
            {
            // Opens the company website in the browser through the same helper used for the
            // download link.
            BrowserUtil.EVROVIAOpenUrl("https://www.wellano.com/");
        }           
       
            private void OpenSelneTorWebsite(object sender, RoutedEventArgs e)
            {
            BrowserUtil.EVROVIAOpenUrl("https://www.selnetor.com/");
        }


          
    }

}
