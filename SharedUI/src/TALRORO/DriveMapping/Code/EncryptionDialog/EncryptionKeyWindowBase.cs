/*
 * Base window for asking the user for an encryption key for a file. Init stores the incoming
 * EncryptionKeyMessage and NotifyClient and takes the message's FileName as the path. On load, the
 * path is shown in tbEnterKey through the enterDesc format string. Whenever the window closes
 * while a message is set, a "_CANCELLED_" result goes back on that message's session.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia;

namespace TALRORO.DriveMapping.Code.EncryptionDialog
{
    public class EncryptionKeyWindowBase : WindowBase
    {
        protected DataContract.Command.EncryptionKeyMessage _encKeyMsg;
        protected DataContract.NotifyClient _notifyClient;
        protected string enterDesc;
        public TextBlock tbEnterKey;

        protected string filePath = "";
        public EncryptionKeyWindowBase()
            : base()
        {
            _enableMin = false;
            filePath = @"\My Documents\My Encrypted Data\";
        }
        /// <summary>
        /// Paths over 130 characters are cut to their first 130 plus "...", so a 200-character path
        /// shows as 133 characters; enterDesc must hold a {0} placeholder for it.
        /// </summary>
        protected void w_Loaded(object sender, EventArgs e)
        {
            ShowInCenter();

            string filePath1 = filePath;
            int maxDisplayFilePathLength = 130;
            if (filePath1.Length > maxDisplayFilePathLength)
            {
                filePath1 = filePath1.Substring(0, maxDisplayFilePathLength) + "...";
            }

            if (tbEnterKey != null)
            {
                tbEnterKey.Text = string.Format(enterDesc, filePath1);
            }
        }
        protected void ShowInCenter()
        {
        }
        protected override void OnClosed(EventArgs e)
        {
            if (_encKeyMsg != null)
            {
                // A new message carries the cancel result, sent through the incoming message's own
                // NotifyClient and session ID rather than the stored _notifyClient.
                DataContract.Command.EncryptionKeyMessage msg = new DataContract.Command.EncryptionKeyMessage();
                msg.Result = "_CANCELLED_";
                _encKeyMsg.NotifyClient.SendMessageWithSession(msg, _encKeyMsg.SesID, 0);
            }
            base.OnClosed(e);
        }
        /// <summary>
        /// Call this before the window loads, or w_Loaded shows the default path set in the
        /// constructor.
        /// </summary>
        public void Init(DataContract.Command.EncryptionKeyMessage encKeyMsg, DataContract.NotifyClient notifyClient)
        {
            _encKeyMsg = encKeyMsg;
            _notifyClient = notifyClient;

            this.filePath = encKeyMsg.FileName;
        }

        protected void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
