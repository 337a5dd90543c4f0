/*
 * Avalonia user control with save and close buttons whose click handlers both raise OnClose, so a
 * subscribing host can dismiss it; the constructor keeps the given SecurityUserControl in a field.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;

namespace SharedUI
{
    public partial class SecurityButtonsControl : UserControl
    {
        private SecurityUserControl _userControl;

        public SecurityButtonsControl(SecurityUserControl userControl)
        {
            InitializeComponent();
            _userControl = userControl;

        }

        public event EventHandler? OnClose;

        /// <summary>
        /// Save raises the same event as close, and nothing else runs here.
        /// </summary>
        protected void btnSave_Click(object? sender, RoutedEventArgs re)
        {
            if (OnClose != null)
            {
                OnClose?.Invoke(this, new EventArgs());
            }
        }

        protected void btnClose_Click(object? sender, RoutedEventArgs re)
        {
            if (OnClose != null)
            {
                OnClose?.Invoke(this, new EventArgs());
            }
        }
    }
}
