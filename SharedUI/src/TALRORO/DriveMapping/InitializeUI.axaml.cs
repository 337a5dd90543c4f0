/*
 * Shows a startup window with a banner image and a localized status message. When the window
 * opens, it reads the configured host and, for any host other than the default site, asks for
 * reseller info for the current WebDAV session, switching the message if that result is empty. It
 * then opens the Logon window and closes itself.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using TALRORO.Common.Util;
using TALRORO.APILibrary;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace TALRORO.DriveMapping
{
    public partial class InitializeUI : Window
    {
        #region Control
        private Image _image1;
        private Label _lbInitializeInfo;
        #endregion //Control

        #region Initialize
        public InitializeUI()
        {
            InitializeComponent();
            // These lookups depend on the XAML loaded by InitializeComponent just above.
            _image1 = this.FindControl<Image>("image1");
            _lbInitializeInfo = this.FindControl<Label>("lbInitializeInfo");
            _image1.Source = LoadBitmap("avares://SharedUI/Resources/en-us/InitializationBanner.png");
            _lbInitializeInfo.Content = TALRORO.DriveMapping.Code.ResManager.GetResString("InitializeUI");
        }
        #endregion//Initialize

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }


        #region Function

        #endregion//Function

        #region Event Handle
        private void initializeUI_Opened(object? sender, EventArgs e)
        {
           string host = DictUtil.GetValue("host");
          // Case-insensitive comparison, so any casing of the default host skips the reseller
          // lookup.
          if (string.Compare(host, "www.default-site.example", true) != 0)
          {
              string strLogoImageURL = TALRORO.Common.Util.Singleton<Code.APIUtil>.Instance.GetResellerInfo(TALRORO.Common.Util.Singleton<Code.WebDAVSystem>.Instance.SessionID);
              if (String.IsNullOrEmpty(strLogoImageURL))
              {
                  _lbInitializeInfo.Content = Code.ResManager.GetResString("DownloadResource");
              }
          }
 
     
            // Logon is shown before this window closes, whether or not the reseller lookup ran.
            Logon logon = new Logon();
            logon.Show();

            this.Close();
        }


        #endregion//Event Handle

        private static Bitmap LoadBitmap(string uri)
        {
            // A relative URI or a non-avares scheme yields null instead of throwing.
            if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsedUri) ||
                !parsedUri.Scheme.Equals("avares", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            using (var assetStream = AssetLoader.Open(parsedUri, null))
            {
                // The Bitmap is built while the asset stream is still open, and the stream is
                // disposed afterwards.
                return new Bitmap(assetStream);
            }
        }
    }
}
