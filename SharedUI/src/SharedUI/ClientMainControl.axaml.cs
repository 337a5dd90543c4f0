/*
 * Re-raises each share-screen request from the embedded permission control through this control's
 * own ShareScreenAction, with the arguments unchanged.
 */
using System;
using Avalonia.Controls;
using BusinessLogic.WebRTC;

namespace SharedUI
{
    public partial class ClientMainUserControl : UserControl
    {
        public Action<bool, bool, bool, Permission> ShareScreenAction;
        public ClientMainUserControl()
        {
            InitializeComponent();
            x_ClientMainPermissionUserControl.ShareScreenAction += (timeout, allow, visible, permission) =>
            {
                // Requests are dropped when nothing has subscribed yet.
                ShareScreenAction?.Invoke(timeout, allow, visible, permission);
            };
        }
    }
}
