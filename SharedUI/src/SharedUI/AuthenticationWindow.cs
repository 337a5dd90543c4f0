/*
 * Shows a two-factor authentication page and reports its outcome through CallBack. On load, the
 * embedded control gets the URL and a result handler. That handler stores the result and closes
 * the window, and the Closed handler then passes the stored value to CallBack.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using BusinessLogic;
using OBTARIO.SharedUI.MainUI;
using SharedUI.MainUI;
using SharedUI.ViewModels;

namespace SharedUI
{
    public partial class AuthenticationWindow : CustomizeWindowBase
    {
        private string URL;
        public Action<bool> CallBack;
        /// <summary>
        /// Stays false unless the control reports a result, so closing the window any other way
        /// reports false.
        /// </summary>
        private bool mobiletfactorauthente = false;
        public AuthenticationWindow(string url)
        {
            InitializeComponent();

            _bEnableMinimize = false;
            // Add top bar for resizing and closing.
            // base.Content must be of type Border.
            var customTitle = this.CreateTitle(true, "");
            var border = this.Content as Avalonia.Controls.Border;
            // If Content is not a Border holding a Grid, the custom title bar is not added.
            if (border != null)
            {
                var titleGrid = border.Child as Grid;
                if (titleGrid != null)
                    titleGrid.Children.Add(customTitle);
            }

            WindowTracker.AddWindow(this);

            SetWindowTitle("Two-Factor Authentication");
            CenterOnScreen();

            URL = url;
            this.Loaded += AuthenticationWindow_Loaded;
            this.Closed += AuthenticationWindow_Closed;
        }

        private void AuthenticationWindow_Closed(object sender, EventArgs e)
        {
            if (CallBack != null)
                CallBack(mobiletfactorauthente);
        }

        private void AuthenticationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            AuthenControl.transferResult += transferResult;
            AuthenControl.LoadURL(URL);
        }

        void transferResult(bool result)
        {
            // Stored before Close so that the Closed handler passes this value to CallBack.
            mobiletfactorauthente = result;
            this.Close();
        }
    }
}
