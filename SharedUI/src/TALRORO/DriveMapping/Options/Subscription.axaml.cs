/*
 * Options panel that explains a subscription and sends the user to a browser. Its description text
 * is built from resource strings when the panel is created. One button opens a video link taken
 * from the resources; the other shows a message box and then opens a subscription page signed in
 * with the current session ID.
 */
using TALRORO.DriveMapping.Code.Options;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.Resources;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using System;
using System.Diagnostics;
using TALRORO.DriveMapping.Code;

namespace TALRORO.DriveMapping.Options
{
    public partial class Subscription: OptionControlBase
    {
        public Subscription()
        {
            InitializeComponent();
            if (this.descriptionSubscriptionTextBlock != null)
            {
                // Joins the description resources one per line, with a blank line before the video
                // tip.
                this.descriptionSubscriptionTextBlock.Text = OptionControlBase.GetResString("DescriptionSubscription") + "\n" + OptionControlBase.GetResString("DescriptionSubscription1") + "\n" + OptionControlBase.GetResString("DescriptionSubscription2") + "\n" + OptionControlBase.GetResString("DescriptionSubscription3") + "\n" + OptionControlBase.GetResString("DescriptionSubscription4") + "\n" + OptionControlBase.GetResString("DescriptionSubscription5") + "\n\n" + OptionControlBase.GetResString("SubscriptionWatchVideoTip");
            }
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            descriptionSubscriptionTextBlock = this.FindControl<TextBlock>("descriptionSubscriptionTextBlock") ?? throw new InvalidOperationException("descriptionSubscriptionTextBlock not found.");
        }

        /// <summary>
        /// Gives a fresh panel each time, so panel instances share no state.
        /// </summary>
        public override OptionControlBase NewInstance()
        {
            return new Subscription();
        }

        private void watchVideoButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The resource string itself is the target that shell execute opens; any launch
                // failure is ignored.
                ProcessStartInfo psInfo = new ProcessStartInfo(OptionControlBase.GetResString("DescriptionSubscription7"))
                {
                    UseShellExecute = true
                };
                Process.Start(psInfo);
            }
            catch { }
        }

        private void btnSubscribe_Click(object sender, RoutedEventArgs e)
        {
            // Shown before the browser opens, so the message appears first.
            CustomMsgBox.Show(OptionControlBase.GetResString("msgWinsettingstr"), _windowBase!, "");
            // The session ID from the shared WebDAVSystem instance goes into the sesID parameter,
            // so the page opens signed in as this session.
            Uri uri = new Uri(string.Format(APIUtil.api_host + "/secure/autologon.aspx?sesID={0}&gotoURL=/Secure/Subscribe.aspx?srcID=394500&refID=46162", TALRORO.Common.Util.Singleton<TALRORO.DriveMapping.Code.WebDAVSystem>.Instance.SessionID));
            try
            {
                ProcessStartInfo psInfo = new ProcessStartInfo(uri.AbsoluteUri)
                {
                    UseShellExecute = true
                };
                Process.Start(psInfo);
            }
            catch { }
        }
    }
}
