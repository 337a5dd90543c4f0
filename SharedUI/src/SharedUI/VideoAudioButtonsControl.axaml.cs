/*
 * Avalonia control with save and close buttons: save persists the shared settings through
 * AppDataPath.Instance and then raises OnClose, while close raises OnClose without saving.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using ReactiveUI;
using System;

namespace SharedUI
{
    public partial class VideoAudioButtonsControl : UserControl
    {
        private VideoAudioUserControl _userControl;

        public VideoAudioButtonsControl(VideoAudioUserControl userControl)
        {
            this.InitializeComponent();
            _userControl = userControl;
        }
        /// <summary>
        /// 当保存或关闭时触发
        /// </summary>
        public event EventHandler OnClose;
        protected void btnSave_Click(object sender, RoutedEventArgs re)
        {
            // Saving runs before OnClose is raised, so any handler reacting to the close already
            // sees the settings stored.
            TALRORO.Common.Share.AppDataPath.Instance.SaveSetting();
            if (OnClose != null)
            {
                OnClose?.Invoke(this, new EventArgs());
            }
        }
        /// <summary>
        /// Discards unsaved changes.
        /// </summary>
        protected void btnClose_Click(object sender, RoutedEventArgs re)
        {
            if (OnClose != null)
            {
                OnClose?.Invoke(this, new EventArgs());
            }
        }
    }
}
