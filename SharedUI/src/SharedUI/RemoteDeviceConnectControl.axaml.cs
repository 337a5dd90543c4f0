using System;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace SharedUI
{
    /// <summary>
    /// The main window's "connect to a remote machine" box: a device ID and its access password,
    /// handed to Connect as HistoryListControl.Connect hands on a history entry. SetRemoteInfo fills
    /// the fields (HistoryListControl.SetRemoteInfo).
    /// </summary>
    public partial class RemoteDeviceConnectControl : UserControl
    {
        public Action<string, string> Connect;

        public RemoteDeviceConnectControl()
        {
            InitializeComponent();
        }

        public void SetRemoteInfo(string remoteID, string remotePassword)
        {
            txtRemoteID.Text = remoteID;
            txtRemotePassword.Text = remotePassword;
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // The ID is shown in groups ("123 456 789"); spaces are not part of it.
            string id = (txtRemoteID.Text ?? "").Replace(" ", string.Empty);
            if (!string.IsNullOrEmpty(id))
            {
                Connect?.Invoke(id, txtRemotePassword.Text ?? "");
            }
        }
    }
}
