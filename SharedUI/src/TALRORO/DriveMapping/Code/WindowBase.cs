/*
 * Window base class that sets its title from a resource string plus the assembly version and
 * offers a loading overlay built on MaskingBox, which callers show, retitle and hide. Two overlays
 * are kept apart: msgBox is owned by this window, while noOwnerMsgBox is shown topmost without
 * activation. Overlay work is passed to AsyncUI.RunOnUISync. The MaskingBox cancel callback sets
 * IsCancle, so calling code can check it after a long operation. ShowTopMost brings the window
 * forward, using a native call when a platform handle exists.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using System;
using TALRORO.Common.Share;
using System.Collections.Generic;
using System.Threading;
using TALRORO.DriveMapping.UserControls;
using TALRORO.Common.Util;

namespace TALRORO.DriveMapping.Code
{
    public class WindowBase : Window
    {
        protected bool _enableClose = true;
        protected bool _enableMin = true;
        protected bool _enableAbout = false;
        protected bool _enableDragMove = true;
        protected bool _bSupportResizeWindow = false;
        protected bool _enableNeedConfirmClose = false;
        protected bool _closeWindow = false;
        protected bool isVisible = true;

        /// <summary>
        /// Keyed MaskingBox instances for each window. The lock object is static, so all WindowBase
        /// instances lock on one object even though each has its own dictionary.
        /// </summary>
        protected readonly Dictionary<string, MaskingBox> loopDlgDict = new Dictionary<string, MaskingBox>();
        protected static readonly object lockLoopDlgDict = new object();

        public WindowBase()
            : base()
        {
        }

        public static String GetResString(String key)
        {
            return ResManager.GetResString(key);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // The title is the resource text, a space, then the assembly version.
            this.Title = ResManager.GetResString("MainWindowTitle") + " " + AppDataPath.Instance.AssemVersion;
        }
        

        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);
        }

        protected override void OnClosing(WindowClosingEventArgs e)
        {
            base.OnClosing(e);
        }

        public virtual void closeButtonEvent()
        {
        }

        MaskingBox msgBox;
        MaskingBox noOwnerMsgBox;

        /// <summary>
        /// Set to true by cancelled when the user cancels an overlay, and reset to false each time
        /// an overlay is shown, so it reflects only the latest one.
        /// </summary>
        public bool IsCancle;
        public void ShowLoading(string msg, bool isNeedActivate = true, CancellationTokenSource cts = null, bool isTimer = false)
        {
            AsyncUI.RunOnUISync(() =>
            {
                // When the window is minimized, no overlay is shown and IsCancle keeps its
                // previous value.
                if (this.WindowState == WindowState.Minimized)
                {
                    return;
                }

                if (isNeedActivate && this.WindowState != WindowState.Minimized)
                {
                    this.Activate();
                }

                // Any existing owned overlay is hidden and dropped first, so at most one msgBox is
                // tracked at a time.
                HideLoading();

                IsCancle = false;

                msgBox = new MaskingBox();

                msgBox.IsTimer = isTimer;
                // MaskingBox calls this back on cancel; the bool argument is ignored.
                msgBox.Cancle = cancelled;

                // A null token is allowed; ShowLoadingWithoutOwner always passes null.
                msgBox.TokenOfCancellation = cts;
                msgBox.Message = msg;

                msgBox.ShowWindow(this);

                InitializeStyle();
            });
        }

        public void ShowLoadingWithoutOwner(string msg)
        {
            AsyncUI.RunOnUISync(() =>
            {
                HideLoadinggWithoutOwner();

                IsCancle = false;

                noOwnerMsgBox = new MaskingBox();

                noOwnerMsgBox.IsTimer = false;
                noOwnerMsgBox.Cancle = cancelled;

                noOwnerMsgBox.TokenOfCancellation = null;
                noOwnerMsgBox.Message = msg;

                noOwnerMsgBox.ShowTopMostNoActivate();

                InitializeStyle();
            });
        }

        public void HideLoadinggWithoutOwner()
        {
            if (noOwnerMsgBox != null)
            {
                noOwnerMsgBox.Close();
            }
        }

        /// <summary>
        /// Records the cancel for callers polling IsCancle and reactivates this window.
        /// </summary>
        private void cancelled(bool cancel)
        {
            IsCancle = true;
            this.Activate();
        }

        public void HideLoading()
        {
            AsyncUI.RunOnUISync(() =>
            {
                if (msgBox != null)
                {
                    msgBox.HideWindow();

                    msgBox = null;
                }
            });
        }

        public void ChangeLoadingText(string msg, bool isNeedActivate = false, CancellationTokenSource cts = null)
        {
            AsyncUI.RunOnUISync(() =>
            {
                if (msgBox != null)
                {
                    msgBox.Message = msg;

                    if (isNeedActivate && this.WindowState != WindowState.Minimized)
                    {
                        this.Activate();
                    }
                }
                else
                {
                    // With no overlay open, a text change opens a new one instead, with isTimer
                    // left at false.
                    ShowLoading(msg, isNeedActivate, cts);
                }
            });
        }

        public void ShowTopMost()
        {
            this.Topmost = true;

            if (!this.IsVisible)
            {
                this.Show();
            }

            // TryGetPlatformHandle can return null, which leaves handle null and falls through to
            // Activate.
            var handle = this.TryGetPlatformHandle()?.Handle;
            if (handle != null && handle != IntPtr.Zero)
            {
                Win32APIUtil.SetWindowTopMostAndActive(handle.Value);
            }
            else
            {   
                this.Activate();
            }
        }

        private void InitializeStyle()
        {


        }
    }
}
