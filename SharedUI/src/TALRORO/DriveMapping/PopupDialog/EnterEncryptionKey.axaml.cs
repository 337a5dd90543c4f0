/*
 * A dialog collects a new encryption key for an upload and sends it to the client named in the
 * inherited _encKeyMsg, which must be set before Submit is clicked. Submit checks that both
 * entries are present, equal and at least 8 characters long. If EncKeyManager recognises the key
 * as the main key, it is stored there. The key is then sent in an EncryptionKeyMessage on a
 * background call while a loading message shows. On an "OK" reply the dialog shows an encrypting
 * notice, waits three seconds, clears _encKeyMsg and closes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using DataContract.Command;
using TALRORO.Common.Encryption;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.EncryptionDialog;
using TALRORO.DriveMapping.Control;
using System;

namespace TALRORO.DriveMapping.PopupDialog
{
    public partial class EnterEncryptionKey : EncryptionKeyWindowBase
    {
        public EnterEncryptionKey() : base()
        {
            InitializeComponent();
            // The description text comes from the resource string for the upload case.
            this.enterDesc = ResManager.GetResString("EnterEncryptionKeyWhenUploading");
        }

        private void InitializeComponent()
        {
            // The generated loader also sets the named fields (txt... boxes) the handlers use.
            InitializeComponent(true);
            this.tbEnterKey = this.FindControl<TextBlock>("TbEnterKeyControl");
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            base.btnCancel_Click(sender, e);
        }

        /// <summary>
        /// Submit new encryption key
        /// </summary>
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // A null Text stays null and whitespace-only input trims to empty, so the check below
            // rejects both.
            string newPassword = txtNewPassword.Text?.Trim();
            string confirmNewPassword = txtConfirmNewPassword.Text?.Trim();

            if (String.IsNullOrEmpty(newPassword) || String.IsNullOrEmpty(confirmNewPassword))
            {
                CustomMsgBox.Show("Encryption key and encryption confirmation are required.", this);
                return;
            }

            if (newPassword != confirmNewPassword)
            {
                CustomMsgBox.Show("Encryption key confirmation does not match.", this);
                return;
            }

            // Length is counted after trimming, so " abc1234 " becomes 7 characters and is
            // rejected.
            if (newPassword.Length < 8)
            {
                CustomMsgBox.Show(ResManager.GetResString("EncKeyLength"), this);
                return;
            }
            EncKeyManager keyMng = Singleton<EncKeyManager>.Instance;
            // The key is stored as the main key only when the manager reports a match.
            if (keyMng.CheckIfIsMainKey(newPassword))
            {
                keyMng.SetMainKey(newPassword);
            }

            EncryptionKeyMessage newKeyMsg = new EncryptionKeyMessage();
            newKeyMsg.NewKey = newPassword;
            ShowLoading("Saving encryption key... ");

            Func<EncryptionKeyMessage> AsyncNotifyFile = delegate ()
            {
                EncryptionKeyMessage ret = null;
                try
                {
                    // Any exception is logged and null is returned, so the completion handler
                    // shows the generic error.
                    ret = (EncryptionKeyMessage)_encKeyMsg.NotifyClient.SendMessageWithAnswer(newKeyMsg, _encKeyMsg.SesID);
                }
                catch (Exception ex)
                {
                    LogUtil.LogError(ex);
                }
                return ret;
            };

            // The first delegate makes the blocking send and the second receives its result,
            // hiding the loading message before any outcome is shown.
            AsyncUI.AsyncRun(AsyncNotifyFile,
                delegate (EncryptionKeyMessage ret)
                {
                    HideLoading();
                    EncryptionKeyMessage retObj = ret;
                    if (retObj == null)
                    {
                        CustomMsgBox.Show("An error occurred, please try again.", this);
                        return;
                    }
                    // Any reply other than "OK" is reported as an incorrect key.
                    if (retObj.Result == "OK")
                    {
                        string fileName = FileSystemUtil.GetFileNameFromPath(_encKeyMsg.FileName);
                        ShowLoading("The encryption key has been saved sucessfully. \r\nEncrypting the file '" + fileName + "'...");

                        //Close this form and trigger encryption progress.
                        Func<bool> AsyncWait = delegate ()
                        {
                            // The 3000 ms pause keeps the encrypting message visible before the
                            // window closes.
                            System.Threading.Thread.Sleep(3000);
                            return true;
                        };
                        AsyncUI.AsyncRun(AsyncWait, delegate (bool retObj)
                        {
                            this._encKeyMsg = null;
                            this.Close();
                        });
                    }
                    else
                    {
                        CustomMsgBox.Show("Encryption key is incorrect.", this);
                    }
                }
            );
        }


    }
}
