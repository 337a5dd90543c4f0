/*
 * A button bar whose save button stores settings through the shared AppDataPath instance and then
 * raises OnClose, while its close button raises OnClose without saving.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRORO.Common.Share;

namespace SharedUI
{
    public partial class GeneralButtonsControl : UserControl
    {
        public GeneralButtonsControl()
        {
            this.InitializeComponent();
        }

        public event EventHandler OnClose;

        protected void btnSave_Click(object sender, RoutedEventArgs re)
        {
            // Saving runs before OnClose, so if SaveSetting throws, handlers are not notified.
            AppDataPath.Instance.SaveSetting();

            // With no subscribers the event is null, so nothing is raised.
            if (this.OnClose != null)
                this.OnClose(this, new EventArgs());
        }

        protected void btnClose_Click(object sender, RoutedEventArgs re)
        {
            if (this.OnClose != null)
                this.OnClose(this, new EventArgs());
        }
    }
}
