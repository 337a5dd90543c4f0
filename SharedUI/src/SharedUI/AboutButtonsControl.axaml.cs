/*
 * Avalonia control that forwards its close-button click as the OnClose event so the host decides
 * how to close, and keeps the AboutUserControl it was built for.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;

namespace SharedUI
{
    public partial class AboutButtonsControl : UserControl
    {
        AboutUserControl _userControl;
        public AboutButtonsControl(AboutUserControl userControl) 
        {
            InitializeComponent();
            _userControl = userControl;
        }

        /// <summary>
        /// Raised with this control as sender; a click does nothing when no handler is attached.
        /// </summary>
        public event EventHandler OnClose;

        protected void btnClose_Click(object? sender, RoutedEventArgs re)
        {
            if (OnClose != null)
            {
                OnClose?.Invoke(this, new EventArgs());
            }
        }
    }
}
