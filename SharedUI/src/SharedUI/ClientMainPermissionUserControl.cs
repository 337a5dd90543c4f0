/*
 * Shows a permission editor that starts from a new Permission and, on accept, passes the edited
 * remote permission to ShareScreenAction.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using BusinessLogic.WebRTC;

namespace SharedUI
{
    public partial class ClientMainPermissionUserControl : UserControl
    {
        public Action<bool, bool, bool, Permission> ShareScreenAction;
        public ClientMainPermissionUserControl()
        {
            InitializeComponent();
            x_PermissionControl.SetPermission(new Permission(), true);
        }

        protected void btnAccept_Click(object sender, RoutedEventArgs re)
        {
            // Accepting does nothing unless a handler has been assigned.
            if (ShareScreenAction!=null)
            {
                ShareScreenAction(false, true, false, x_PermissionControl.RemotePermission);
            }
        }
    }
}
