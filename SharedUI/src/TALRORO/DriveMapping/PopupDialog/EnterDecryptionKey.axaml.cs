/*
 * Collects a decryption key for the window's pending encryption request and checks it with the
 * client before closing. The submit handler rejects blank input, sends the key as an
 * EncryptionKeyMessage, and shows a loading message while waiting for the answer. An "OK" answer
 * stores the key with EncKeyManager, shows a decrypting notice, and closes the window after a
 * short pause. A missing or other answer shows an error and leaves the window open for another
 * try.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System.Diagnostics.CodeAnalysis;
using System;
using Avalonia.Interactivity;
using TALRORO.DriveMapping.Code.EncryptionDialog;
using DataContract.Command;
using TALRORO.Common.Encryption;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Control;

namespace TALRORO.DriveMapping.PopupDialog
{
    public partial class EnterDecryptionKey : EncryptionKeyWindowBase
    {
        public EnterDecryptionKey()
        {
            InitializeComponent();
            enterDesc = ResManager.GetResString("EnterDecryptionKey");
        }
        private void InitializeComponent()
        {
            // The generated loader also sets the named fields (txt... boxes) the handlers use.
            InitializeComponent(true);
            tbEnterKey = this.FindControl<TextBlock>("TbEnterKeyControl");
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            base.btnCancel_Click(sender, e);
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // A null Text gives null and whitespace-only input trims to "", so the check below
            // rejects both.
            var pwd = txtCurrentPassword.Text?.Trim();
            if (String.IsNullOrEmpty(pwd))
            {
                CustomMsgBox.Show("Decryption key is required.",this,"");
                return;
            }

            var newKeyMsg = new EncryptionKeyMessage();
            newKeyMsg.NewKey = pwd;

            this.ShowLoading("Verifiying decryption key... ");
            // The first lambda's return value is passed to the second; an exception in the send
            // leaves it null.
            AsyncUI.AsyncRun(() =>
            {
                EncryptionKeyMessage? ret = null;
                try
                {
                    ret = (EncryptionKeyMessage)_encKeyMsg.NotifyClient.SendMessageWithAnswer(newKeyMsg,
                                                                              _encKeyMsg.SesID, 15000);
                }
                catch (Exception e1)
                {
                }

                return ret;
            }, (ret) =>
            {
                this.HideLoading();
                var p = ret;
                // A null answer means the send failed, not that the key was wrong.
                if (p == null)
                {
                    CustomMsgBox.Show("An error occurred, please try again.",this,"");
                }else if (p.Result == "OK")
                {
                    var fileName = FileSystemUtil.GetFileNameFromPath(_encKeyMsg.FileName);
                    this.ShowLoading("The decryption key is correct.\r\nDecrypting the file '"+fileName+"'...");
                    
                    //save it as history key if there's main key
                    var kManager = Singleton<EncKeyManager>.Instance;
                    var mainKey = kManager.GetMainKey();
                    // The first accepted key becomes the main key; every later one is saved as a
                    // history key instead.
                    if (string.IsNullOrEmpty(mainKey))
                        kManager.SetMainKey(pwd);
                    else
                    {
                        kManager.SaveHistoryKey(pwd);
                    }
                    AsyncUI.AsyncRun(() =>
                    {
                        // Delays the close by 3 seconds so the decrypting message stays on screen.
                        System.Threading.Thread.Sleep(3000);
                        return true;
                    }, (ret)=> {
                        // Clearing the pending request before Close means this window can no
                        // longer act on it.
                        _encKeyMsg = null;
                        this.Close();
                    } );
                }
                else
                {
                    CustomMsgBox.Show("Decryption key is incorrect.",this,"");
                }
            });
            
        }
    }
}
