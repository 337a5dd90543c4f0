/*
 * Lets the user change their account password from an options page, using one of two save paths.
 * On load, a background comparison of the stored password with the server decides the mode: any
 * false result hides the current-password label and shows a set-password prompt, and a status of 3
 * also clears bSetSSOPassword. The save button then either checks the current password and changes
 * it in two chained requests, or sets a new one in a single request. Each request blocks on a
 * ManualResetEvent for up to ten seconds inside AsyncUI.AsyncRun. A successful change is written
 * to the config store, the global password and the current customer. Three eye buttons toggle
 * masking on the three text boxes and swap their icons.
 */
using TALRORO.APILibrary.API;
using TALRORO.Common;
using TALRORO.Common.Enums;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.Options;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.Resources;
using TALRORO.WindowsPhoneDataEntities.MOD;
using System;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Threading;

namespace TALRORO.DriveMapping.Options
{
    public partial class ChangePassword : OptionControlBase
    {
        /// <summary>
        /// Base of the avares resource path for the eye icons; LoadBitmap appends a file name such
        /// as Hide-password.png to it.
        /// </summary>
        private readonly string resizeImagePath = "avares://SharedUI/Resources/en-us/";
        /// <summary>
        /// Loads the XAML and binds each named control to its field, throwing
        /// InvalidOperationException for the first control that is missing. All three eye images
        /// start with the hide icon.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            DescriptionChangePasswordTextBlock = this.FindControl<TextBlock>("DescriptionChangePasswordTextBlock") ?? throw new InvalidOperationException("DescriptionChangePasswordTextBlock not found.");
            CurrentPasswordTextBlock = this.FindControl<TextBlock>("CurrentPasswordTextBlock") ?? throw new InvalidOperationException("CurrentPasswordTextBlock not found.");
            sourcePSWTextBox = this.FindControl<TextBox>("sourcePSWTextBox") ?? throw new InvalidOperationException("sourcePSWTextBox not found.");
            peekOldBtn = this.FindControl<Button>("peekOldBtn") ?? throw new InvalidOperationException("peekOldBtn not found.");
            sourceShowHideImage = this.FindControl<Avalonia.Controls.Image>("sourceShowHideImage") ?? throw new InvalidOperationException("sourceShowHideImage not found.");
            updatePSWTextBox = this.FindControl<TextBox>("updatePSWTextBox") ?? throw new InvalidOperationException("updatePSWTextBox not found.");
            peekNewPSWBtn = this.FindControl<Button>("peekNewPSWBtn") ?? throw new InvalidOperationException("peekNewPSWBtn not found.");
            updateShowHideImage = this.FindControl<Avalonia.Controls.Image>("updateShowHideImage") ?? throw new InvalidOperationException("updateShowHideImage not found.");
            confirmPSWTextBox = this.FindControl<TextBox>("confirmPSWTextBox") ?? throw new InvalidOperationException("confirmPSWTextBox not found.");
            peekConfirmPSWBtn = this.FindControl<Button>("peekConfirmPSWBtn") ?? throw new InvalidOperationException("peekConfirmPSWBtn not found.");
            confirmShowHideImage = this.FindControl<Avalonia.Controls.Image>("confirmShowHideImage") ?? throw new InvalidOperationException("confirmShowHideImage not found.");

            btnSaveChange = this.FindControl<Button>("btnSaveChange") ?? throw new InvalidOperationException("btnSaveChange not found.");
            if (sourceShowHideImage != null)
            {
                sourceShowHideImage.Source = LoadBitmap(resizeImagePath + "Hide-password.png");
            }
            if (updateShowHideImage != null)
            {
                updateShowHideImage.Source = LoadBitmap(resizeImagePath + "Hide-password.png");
            }
            if (confirmShowHideImage != null)
            {
                confirmShowHideImage.Source = LoadBitmap(resizeImagePath + "Hide-password.png");
            }
        }

        /// <summary>
        /// Chooses the save path in btnSaveChange_Click: true checks the current password before
        /// changing it, and false sets a new password without one. It starts true and is only ever
        /// cleared, by a status of 3 from the comparison in checkSSOPasswordStatus.
        /// </summary>
        private bool bSetSSOPassword = true;


        public ChangePassword()
        {
            InitializeComponent();
            toIntitilizeData = true;
        }

        /// <summary>
        /// Returns a new, separately initialized page rather than this one, so no typed text and no
        /// bSetSSOPassword state carries over.
        /// </summary>
        public override OptionControlBase NewInstance()
        {
            return new ChangePassword();
        }

        protected override void MyAccount_Loaded(object sender, EventArgs e)
        {
            // Posting to the UI thread runs the status checks after the loaded event has returned.
            // An exception these calls throw synchronously is shown in a message box instead of
            // propagating.
            Dispatcher.UIThread.Post(() =>
            {
                try
                {
                    UpdateSourceShowHideButtonStatus();
                    UpdateShowHideNewPSWButtonStatus();
                    UpdateShowHideConfirmPSWButtonStatus();
                    checkSSOPasswordStatus();
                }
                catch (Exception ex)
                {
                    CustomMsgBox.Show(ex.Message, _windowBase, "");
                }
            });
        }
        private void checkSSOPasswordStatus()
        {
            // Reads the stored password on the UI thread before the background work starts, so the
            // request compares the value held at load time.
            string password = WellaNoSystem.Instance.password;
            ShowLoading(GetResString("loopWaitingMsg") + "...");
            AsyncUI.AsyncRun(() =>
            {
                FuncResult<bool> result = new FuncResult<bool>();
                // The API answers through ActionCallback, so the event turns that callback into a
                // blocking wait on the background thread. WaitOne gives up after 10000 ms, and the
                // method then returns whatever Result holds at that point.
                ManualResetEvent mre = new ManualResetEvent(false);
                TALRORO.APILibrary.API.APIBase<bool> apiBase = new TALRORO.APILibrary.API.API_ComparePassword(password, EnumPasswordType.SSO);
                apiBase.ActionCallback += (exeResult =>
                {
                    // A status of 3 is reported as false and also clears bSetSSOPassword, so a
                    // later save takes the path that needs no current password. Any other status
                    // passes Result through unchanged.
                    if (exeResult.status == 3)
                    {
                        result.Result = false;
                        bSetSSOPassword = false;
                    }
                    else
                    {
                        result.Result = exeResult.Result;
                    }
                    mre.Set();
                });
                apiBase.SendRequestToServer();
                mre.WaitOne(10000);
                return result.Result;
            }, r =>
            {
                HideLoading();
                // A false result, from status 3 or a plain mismatch, hides the current-password
                // label and replaces the description with the NeedToSetPassword prompt.
                if (!r)
                {
                    if (CurrentPasswordTextBlock != null)
                        CurrentPasswordTextBlock.IsVisible = false;
                    if (DescriptionChangePasswordTextBlock != null)
                        DescriptionChangePasswordTextBlock.Text = GetResString("NeedToSetPassword");
                }
            });
        }
        private void btnSaveChange_Click(object sender, RoutedEventArgs e)
        {
            // The two paths validate differently, because only changePasswordFun requires the
            // current-password box.
            if(bSetSSOPassword)
            {
                changePasswordFun();
            }
            else
            {
                changeSSOPasswordFun();
            }
        }

        private void changeSSOPasswordFun()
        {
            // This path does not call CheckPasswordState, so only the new and confirm boxes are read.
            string newPassword = updatePSWTextBox?.Text ?? string.Empty;
            if (string.IsNullOrEmpty(newPassword))
            {
                CustomMsgBox.Show(GetResString("ChangePWDEnterNewPWD"), this._windowBase, "");
                return;
            }
            // A null confirm box counts as empty. For example, new 'abc' with confirm 'abd' or an
            // empty confirm shows ChangePWDNotMatch and sends nothing.
            if (newPassword != (confirmPSWTextBox?.Text ?? string.Empty))
            {
                CustomMsgBox.Show(GetResString("ChangePWDNotMatch"), this._windowBase, "");
                return;
            }

            // Disabling the button stops a second click from starting another request while this
            // one runs. The completion handler enables it again whatever the result.
            if (btnSaveChange != null) btnSaveChange.IsEnabled = false;
            ShowLoading(GetResString("btnSaveChange")+"...");

            // In the reseller build the host is switched to a fixed host for the request. The end
            // of the completion handler sets it back to the reseller's site host, on success and
            // on failure.
            if (Config.IsResellerVersion)
                WellaNoSystem.Instance.Host = "www.wellano.com";

            AsyncUI.AsyncRun(() =>
            {
                FuncResult<bool> result = new FuncResult<bool>();
                ManualResetEvent mre = new ManualResetEvent(false);
                // Sends only the new password with the SSO type; the second argument is an empty
                // string.
                TALRORO.APILibrary.API.APIBase<bool> apiBase = new TALRORO.APILibrary.API.API_UpdateAccountSecurityPassword(newPassword, "", EnumPasswordType.SSO);
                apiBase.ActionCallback += (exeResult =>
                {
                    result.Result = exeResult.Result;
                    mre.Set();
                });
                apiBase.SendRequestToServer();
                mre.WaitOne(10000);

                return result.Result;
            }, r =>
            {
                HideLoading();
                if (r)
                {
                    // On success the normal change-password description replaces the set-password
                    // prompt.
                    if (DescriptionChangePasswordTextBlock != null)
                        DescriptionChangePasswordTextBlock.Text = GetResString("DescriptionChangePassword");
                    // The new password is stored in three places: the config value Password, the
                    // global password that checkSSOPasswordStatus reads on the next load, and the
                    // current customer.
                    WebDAVConfigHelper.Singleleton.SetValue("Password", newPassword);
                    WellaNoSystem.Instance.password = newPassword;
                    // A renewal of the session logs on again with the customer's password.
                    Singleton<WebDAVSystem>.Instance.CurrentCustomer.Password = newPassword;
                    CustomMsgBox.Show(GetResString("ChangePWDSuccess"), this._windowBase, "");
                }
                else
                {
                    CustomMsgBox.Show(GetResString("ChangePWDFailed"), this._windowBase, "");
                }
                if (Config.IsResellerVersion)
                    WellaNoSystem.Instance.Host = Singleton<WebDAVSystem>.Instance.resellerInfo.WebSiteHost;
                // Unlike changePasswordFun, this path leaves the text boxes filled after the
                // attempt.
                if (btnSaveChange != null) btnSaveChange.IsEnabled = true;
                
            });
        }

        private void changePasswordFun()
        {
            // Nothing is sent unless CheckPasswordState passes, and on failure it has already
            // shown the message for the first field that failed.
            if(CheckPasswordState())
            {
                string oldPassword = sourcePSWTextBox?.Text ?? string.Empty;
                string newPassword = updatePSWTextBox?.Text ?? string.Empty;
                // The customer passed to the change request carries the current user's name and
                // the old password, and the nested request below captures it.
                ICustomers customer = new TALRORO.WindowsPhoneDataEntities.MOD.Customers();
                customer.Username = Singleton<WebDAVSystem>.Instance.CurrentCustomer.Username;
                WellaNoSystem.Instance.Customer = new TALRORO.WindowsPhoneDataEntities.MOD.Customers();
                customer.Password = oldPassword;
                if (btnSaveChange != null) btnSaveChange.IsEnabled = false;
                ShowLoading(GetResString("btnSaveChange") + "...");

                if (Config.IsResellerVersion)
                    WellaNoSystem.Instance.Host = "www.wellano.com";

                AsyncUI.AsyncRun(() =>
                {
                    FuncResult<bool> result = new FuncResult<bool>();
                    ManualResetEvent mre = new ManualResetEvent(false);
                    // First step: the typed current password is compared with the server's SSO
                    // password, and only a true result starts the change request.
                    TALRORO.APILibrary.API.APIBase<bool> apiBase = new TALRORO.APILibrary.API.API_ComparePassword(oldPassword, EnumPasswordType.SSO);
                    apiBase.ActionCallback += (exeResult =>
                    {
                        result.Result = exeResult.Result;
                        mre.Set();
                    });
                    apiBase.SendRequestToServer();
                    mre.WaitOne(10000);

                    return result.Result;
                }, r =>
                {
                    HideLoading();
                    if (r)
                    {
                        // The second step starts inside the first step's completion handler, so
                        // the change is never sent after the server has rejected the current
                        // password.
                        ShowLoading(GetResString("ChangePassword"));
                        AsyncUI.AsyncRun<FuncResult<bool>>(() =>
                        {
                            FuncResult<bool> resultReturn = new FuncResult<bool>();
                            ManualResetEvent mre = new ManualResetEvent(false);
                            TALRORO.APILibrary.API.APIBase<bool> apiBase = new TALRORO.APILibrary.API.APIChangePassword(newPassword, customer);
                            apiBase.ActionCallback += (exeResult =>
                            {
                                resultReturn.Result = exeResult.Result;
                                // Status and Description are copied along with Result so the
                                // completion handler can show the server's own failure text.
                                resultReturn.status = exeResult.status;
                                resultReturn.Description = exeResult.Description;
                                mre.Set();
                            });
                            apiBase.SendRequestToServer();
                            mre.WaitOne(10000);

                            return resultReturn;
                        }, returnResult =>
                        {
                            HideLoading();
                            // On failure, a non-empty Description is shown as it is; an empty one
                            // falls back to the generic ChangePWDFailed message.
                            if (returnResult.Result)
                            {
                                WebDAVConfigHelper.Singleleton.SetValue("Password", newPassword);
                                WellaNoSystem.Instance.password = newPassword;
                                Singleton<WebDAVSystem>.Instance.CurrentCustomer.Password = newPassword;
                                CustomMsgBox.Show(GetResString("ChangePWDSuccess"), this._windowBase, "");
                            }
                            else if(!string.IsNullOrEmpty(returnResult.Description))
                            {
                                CustomMsgBox.Show(returnResult.Description, this._windowBase, "");
                            }
                            else
                            {
                                CustomMsgBox.Show(GetResString("ChangePWDFailed"), this._windowBase, "");
                            }
                            // All three boxes are cleared after the change attempt, whether it
                            // succeeded or failed.
                            if (sourcePSWTextBox != null) sourcePSWTextBox.Text = string.Empty;
                            if (updatePSWTextBox != null) updatePSWTextBox.Text = string.Empty;
                            if (confirmPSWTextBox != null) confirmPSWTextBox.Text = string.Empty;
                            // The host is restored here after the second step, and in the else
                            // branch below after a rejected current password, so both outcomes put
                            // it back.
                            if (Config.IsResellerVersion)
                                WellaNoSystem.Instance.Host = Singleton<WebDAVSystem>.Instance.resellerInfo.WebSiteHost;
                        });
                    }
                    else
                    {
                        CustomMsgBox.Show(GetResString("ChangePWDCurPWDWrong"), this._windowBase, "");
                        if (Config.IsResellerVersion)
                            WellaNoSystem.Instance.Host = Singleton<WebDAVSystem>.Instance.resellerInfo.WebSiteHost;
                    }
                    // Runs after either branch of the first step's result.
                    if (btnSaveChange != null) btnSaveChange.IsEnabled = true;
                });
                
            }
        }

        /// <summary>
        /// Checks the boxes in order (current, new, confirm, then equality) and stops at the first
        /// failure after showing its message; a null Text counts as empty. Example: current 'x',
        /// new 'abc', confirm 'abd' passes the three empty checks and fails with ChangePWDNotMatch.
        /// </summary>
        private bool CheckPasswordState()
        {
            if (string.IsNullOrEmpty(sourcePSWTextBox?.Text))
            {
                CustomMsgBox.Show(GetResString("ChangePWDEnterCurPWD"), this._windowBase, "");
                return false;
            }

            if (string.IsNullOrEmpty(updatePSWTextBox?.Text))
            {
                CustomMsgBox.Show(GetResString("ChangePWDEnterNewPWD"), this._windowBase, "");
                return false;
            }

            if (string.IsNullOrEmpty(confirmPSWTextBox?.Text))
            {
                CustomMsgBox.Show(GetResString("ChangePWDEnterCFMPWD"), this._windowBase, "");
                return false;
            }

            if ((updatePSWTextBox?.Text ?? string.Empty) != (confirmPSWTextBox?.Text ?? string.Empty))
            {
                CustomMsgBox.Show(GetResString("ChangePWDNotMatch"), this._windowBase, "");
                return false;
            }

            return true;
        }

        // 源密码 TextChanged 事件
        private void SourcePSWTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        // 显示/隐藏源密码
        private void ShowHideSourcePassword_Click(object sender, RoutedEventArgs e)
        {
            if (sourcePSWTextBox == null || sourceShowHideImage == null)
                return;

            // A '*' mask is lifted by setting '\0', which shows plain text, and the icon becomes
            // show-password. Any other mask character takes the else branch, which sets '*' and
            // the hide icon.
            if (sourcePSWTextBox.PasswordChar == '*')
            {
                sourcePSWTextBox.PasswordChar = '\0';
                sourceShowHideImage.Source = LoadBitmap(resizeImagePath + "show-password.png");
            }
            else
            {
                sourcePSWTextBox.PasswordChar = '*';
                sourceShowHideImage.Source = LoadBitmap(resizeImagePath + "Hide-password.png");
            }
        }

        private void UpdateSourceShowHideButtonStatus()
        {
        }

        // 新密码 TextChanged 事件
        private void ShowUpdatePasswordTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        // 显示/隐藏新密码
        private void ShowHideUpdatePassword_Click(object sender, RoutedEventArgs e)
        {
            if (updatePSWTextBox == null || updateShowHideImage == null)
                return;

            // Same toggle as for the current-password box, applied to the new-password box and its
            // icon.
            if (updatePSWTextBox.PasswordChar == '*')
            {
                updatePSWTextBox.PasswordChar = '\0';
                updateShowHideImage.Source = LoadBitmap(resizeImagePath + "show-password.png");
            }
            else
            {
                updatePSWTextBox.PasswordChar = '*';
                updateShowHideImage.Source = LoadBitmap(resizeImagePath + "Hide-password.png");
            }
        }

        private void UpdateShowHideNewPSWButtonStatus()
        {
        }

        // 确认密码 TextChanged 事件
        private void ShowConfirmPasswordTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        // 显示/隐藏确认密码
        private void ShowHideConfirmPassword_Click(object sender, RoutedEventArgs e)
        {
            if (confirmPSWTextBox == null || confirmShowHideImage == null)
                return;

            // Same toggle, applied to the confirm box and its icon.
            if (confirmPSWTextBox.PasswordChar == '*')
            {
                confirmPSWTextBox.PasswordChar = '\0';
                confirmShowHideImage.Source = LoadBitmap(resizeImagePath + "show-password.png");
            }
            else
            {
                confirmPSWTextBox.PasswordChar = '*';
                confirmShowHideImage.Source = LoadBitmap(resizeImagePath + "Hide-password.png");
            }
        }

        private void UpdateShowHideConfirmPSWButtonStatus()
        {
        }

        // 加载位图的辅助方法
        private static Avalonia.Media.Imaging.Bitmap LoadBitmap(string uri)
        {
            // Returns null when the string is not an absolute URI or its scheme is not avares
            // (compared case-insensitively), so only embedded assets are opened.
            if (!Uri.TryCreate(uri, UriKind.Absolute, out var uriResult) || !uriResult.Scheme.Equals("avares", System.StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            // The using declaration disposes the asset stream when the method returns, after the
            // Bitmap has been built from it.
            using var assetStream = AssetLoader.Open(uriResult);
            return new Bitmap(assetStream);
        }
    }
}
