/*
 * Abstract base for option pages hosted inside an OptionWindow. RenderButtons must run first: it
 * binds the host window, which the loading, close and feedback helpers reach through
 * null-conditional calls, so before binding they do nothing. It then moves the page's own buttons
 * into the window's shared button area. If toIntitilizeData is set, it also starts the shared data
 * load, which calls back into the two virtual handlers that derived pages override.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Runtime.Serialization.Json;
using TALRORO.Common;
using TALRORO.DriveMapping.ViewModel;
using TALRORO.Common.Util;
using Avalonia;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using TALRORO.Common.WebDAV;
using System.Net.Http;
using TALRORO.DriveMapping.Options;
using System.Security;
using System.Diagnostics;



namespace TALRORO.DriveMapping.Code.Options
{
    public abstract class OptionControlBase : UserControl
    {
        public abstract OptionControlBase NewInstance();
        protected OptionWindow _windowBase = null;

        protected bool toIntitilizeData = false;

        protected void HideLoading()
        {
            _windowBase?.HideLoading();
        }
        protected void ShowLoading(string msg)
        {
            _windowBase?.ShowLoading(msg);
        }
        public static string GetResString(string key)
        {
            return WindowBase.GetResString(key);
        }

        protected OptionControlBase()
        {
        }

        /// <summary>
        /// Buttons are first copied into a list because removing them from Children while
        /// enumerating that same collection would break the loop. Each is detached from the panel
        /// before AddButton, since an Avalonia control can have only one parent. Non-button
        /// children stay in the panel. Without a "bottomBtns" panel the method returns early, so
        /// the data initialisation below is skipped as well.
        /// </summary>
        public void RenderButtons(OptionWindow windowBase)
        {
            _windowBase = windowBase;
            _windowBase.ClearButtonArea();
            var bottomBtns = this.FindControl<StackPanel>("bottomBtns");
            if (bottomBtns == null)
            {
                return;
            }
            List<Button> buttons = new List<Button>();

            foreach (Avalonia.Controls.Control button in bottomBtns.Children)
            {
                Button btn = button as Button;
                if (btn != null)
                {
                    buttons.Add(btn);
                }
            }
            foreach (Button button in buttons)
            {
                bottomBtns.Children.Remove(button);
                _windowBase.AddButton(button);
            }
            if (toIntitilizeData)
            {
                StaticView.InitialAll(MyAccount_Loaded, Settings_Loaded);
            }
        }

        /// <summary>
        /// Overridden by pages that need account data; it receives the data only when
        /// toIntitilizeData was true at the time RenderButtons ran.
        /// </summary>
        protected virtual void MyAccount_Loaded(object sender, EventArgs e)
        {

        }
        protected virtual void Settings_Loaded(object sender, EventArgs e)
        {

        }


        protected void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this._windowBase?.Close();
        }

        protected void btnFeedBack_Click(object sender, RoutedEventArgs e)
        {
            // The feedback URL carries the current host and session ID. Shell execute hands it to
            // the system's default URL handler, and any failure to launch is ignored.
            var url = $"Https://{TALRORO.Common.WellaNoSystem.Instance.Host}/mobileapp/feedback/feedback.aspx?sesID={TALRORO.Common.WellaNoSystem.Instance.SessionID}&Client=DCD";
            try
            {
                var psi = new ProcessStartInfo(url) { UseShellExecute = true };
                Process.Start(psi);
            }
            catch
            {
            }
        }
    }
}
