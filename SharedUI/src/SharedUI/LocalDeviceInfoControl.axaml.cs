/*
 * Shows this machine's cloud-issued access code and a local password, and lets the user copy,
 * regenerate, edit, mask and schedule that password. The constructor loads or creates the
 * password, restores the masking state and starts a one-second timer. From then on, the timer
 * retries failed code requests, keeps the refresh-type combo box in step with the saved setting,
 * and rotates the password daily when that mode is chosen. GetDeviceAuthCode fetches the code on a
 * worker thread and reports it through OnDeviceAuthCode. Password changes are encrypted into the
 * shared AppDataPath setting and saved there, and UI updates from worker or timer threads are
 * marshalled through Dispatcher.UIThread.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Input;
using TextCopy;
using System.Threading;
using TALRORO.APILibrary;
using TALRORO.Common;
using TALRORO.Common.Util;
using SharedUI.Resource;
using TALRORO.Common.Share;
using Avalonia.Threading;
using TALRORO.WindowsPhoneDataEntities.MOD;
using System.Text.Encodings.Web;
using System.Timers;
using System.Security.Cryptography;

namespace SharedUI
{
    public partial class LocalDeviceInfoControl : UserControl
    {
        /// <summary>
        /// Time of the last failed or retried code request. The timer's next retry is measured from
        /// here.
        /// </summary>
        private DateTime lastGetAuthCodeTime = DateTime.MinValue;
        /// <summary>
        /// Set when a code request fails and cleared on success. While it is set, onTimedEvent
        /// keeps retrying.
        /// </summary>
        private bool needRegetAuthCode = false;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so its handler must reach
        /// controls only through the dispatcher.
        /// </summary>
        private System.Timers.Timer _timer;

        /// <summary>
        /// Access code as displayed, in the form returned by RDPMethod.GetIDWithSpace. The copy-URL
        /// handlers write it back without spaces.
        /// </summary>
        public string AuthCode;
        /// <summary>
        /// Current plain-text password. It holds only values of 12 or more characters, because
        /// OnTextChanged ignores shorter text, so it can restore the box when an edit is too short.
        /// </summary>
        public string AuthCodePassword;
        /// <summary>
        /// Once the box holds more than this many characters, OnKeyDown marks further key presses
        /// as handled.
        /// </summary>
        public int PasswordLimitCount = 40;

        /// <summary>
        /// Seconds to wait before retrying a failed code request: 15 after status -3, otherwise 30.
        /// </summary>
        private int retryTime = 30;

        public Action<bool, string> OnDeviceAuthCode;
        public Action<string> OnShowMessage;
        public Action<int> OnShowPasswordPolicy;

        /// <summary>
        /// Combo index last chosen through OnComBoxSelectionChanged. updateTypeSelected compares
        /// the saved refresh type against it to decide whether to resync the combo box.
        /// </summary>
        private int selectedIndex = -1;
        private bool isShow = false;

        public LocalDeviceInfoControl()
        {
            InitializeComponent();
            // Runs before the box is filled so that the box shows the final, possibly regenerated,
            // password.
            checkPasswordRefreshType();

            txtLocalPassword.Text = AuthCodePassword;
            // A PasswordChar of '\0' shows the text unmasked, while '*' masks it.
            txtLocalPassword.PasswordChar = AppDataPath.Instance.Setting.IsHidePassword ? Convert.ToChar("*") : Convert.ToChar("\0");

            if (AppDataPath.Instance.Setting.IsHidePassword)
            {
                btShowPassword.Content = "\ue6a5";
                ToolTip.SetTip(btShowPassword, AppResource.ShowCode);
            }
            else
            {
                btShowPassword.Content = "\ue619";
                ToolTip.SetTip(btShowPassword, AppResource.HideCode);
            }

            // Ticks every second for the life of the control and drives code retries, combo
            // syncing and daily rotation.
            _timer = new System.Timers.Timer(1000);
            _timer.Elapsed += onTimedEvent;
            _timer.AutoReset = true;
            _timer.Start();

            Loaded += LocalDeviceInfoControl_Loaded;
        }

        private void LocalDeviceInfoControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Maps each refresh mode to its list position. Any other value leaves the combo box's
            // current selection in place.
            switch (AppDataPath.Instance.Setting.RefreshType)
            {
                case Setting.RefreshPassword.NeverChange:
                    comPasswordType.SelectedIndex = 0;
                    break;
                case Setting.RefreshPassword.RefreshDaily:
                    comPasswordType.SelectedIndex = 1;
                    break;
                case Setting.RefreshPassword.RefreshOneByOne:
                    comPasswordType.SelectedIndex = 2;
                    break;
                case Setting.RefreshPassword.RefreshPasswordWithLongTermConnection:
                    comPasswordType.SelectedIndex = 3;
                    break;
            }
            ShowPasswordType(comPasswordType.SelectedIndex);
        }

        /// <summary>
        /// Sets the description for list positions 0 to 3. Any other index, including -1, leaves
        /// the previous text.
        /// </summary>
        private void ShowPasswordType(int index)
        {
            switch(index)
            {
                case 0:
                    txtPasswordType.Text = "will not auto change";
                    break;
                case 1:
                    txtPasswordType.Text = "auto change daily";
                    break;
                case 2:
                    txtPasswordType.Text= "auto change if relaunched";
                    break;
                case 3:
                    txtPasswordType.Text = "change after connected";
                    break;
            }
        }

        /// <summary>
        /// Returns at once: the request and its callback run off the UI thread, and
        /// OnDeviceAuthCode is also invoked from there, so handlers must marshal their own UI work.
        /// </summary>
        public void GetDeviceAuthCode()
        {
            if (OnShowMessage != null)
            {
                OnShowMessage(AppResource.WaitAuthCode);
            }

            Task.Run(() =>
            {
                string deviceName = WellaNoSystem.Instance.DeviceName;
                string id = MachineId.GetMachineId();
                string userCode = "";
                string userPass = "";

                APIUtil.Instance.ThreadAPIGetDeviceAuthCode(id, deviceName, userCode, userPass, (r) =>
                {
                    if (r.Result)
                    {
                        LogUtil.LogInfo($"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}, Machine={deviceName}, ClientID={id}, AuthCode={r.ObjValue.AuthCodeID}");
                        // Clearing the flag stops onTimedEvent from issuing further retries.
                        needRegetAuthCode = false;

                        AuthCode = RDPMethod.GetIDWithSpace(r.ObjValue.AuthCodeID);

                        Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            txtLocalID.Text = AuthCode;
                        });

                        if (OnDeviceAuthCode != null)
                        {
                            OnDeviceAuthCode(r.Result, AuthCode);
                        }
                    }
                    else
                    {
                        LogUtil.LogError($"Failed to get Authcode from the cloud, error={r.Description}, status={r.status}");

                        // For example, a failure with status -3 at 10:00:00 is retried on the
                        // first tick at or after 10:00:15. Any other status waits until 10:00:30.
                        if(r.status == -3)
                        {
                            retryTime = 15;
                        }else
                        {
                            retryTime = 30;
                        }
                        lastGetAuthCodeTime = DateTime.Now;
                        needRegetAuthCode = true;
                        if (OnDeviceAuthCode != null)
                        {
                            OnDeviceAuthCode(r.Result, AppResource.FailToAuthCode);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Draws each character independently with the cryptographic RandomNumberGenerator from an
        /// alphabet that leaves out l, o, I, L, O, 0 and 1. The result is always alphanumeric, so
        /// it passes IsAlphaNumeric. It also stores the result in AuthCodePassword, so callers that
        /// only assign the return value still update the field.
        /// </summary>
        private string generateRandomString(int length)
        {
            var charArray = Enumerable.Repeat("abcdefghijkmnpqrstuvwxyzABCDEFGHJKMNPQRSTUVWXYZ23456789", length)
            .Select(s => s[RandomNumberGenerator.GetInt32(s.Length)])
            .ToArray();
            var password = new string(charArray);
            AuthCodePassword = password;
            return AuthCodePassword;
        }

        #region  Event Handler

        /// <summary>
        /// Opens the button's context menu anchored to the button on a normal click. Without a
        /// context menu, nothing happens.
        /// </summary>
        protected void btnCopy_Click(object? sender, RoutedEventArgs re)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                var flyout = btn.ContextMenu;
                if (flyout != null)
                {
                    flyout.Open(btn);
                }
            }
        }

        private void OnCopyDeviceIDClick(object? sender, RoutedEventArgs e)
        {
            // Does nothing until GetDeviceAuthCode has succeeded at least once.
            if (string.IsNullOrEmpty(AuthCode))
                return;

            ClipboardService.SetText(AuthCode);

            tbCopy.IsVisible = true;
            // Hides the "copied" notice after two seconds, sleeping on a pool thread and hiding it
            // through the dispatcher so the UI thread is not blocked.
            Task.Run(() =>
            {
                Thread.Sleep(2 * 1000);
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    tbCopy.IsVisible = false;
                });
            });
        }

        private void OnCopyConnectionURLClick(object? sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(AuthCode))
                return;

            // Removes the spaces from the code and stores the result back into AuthCode, so the
            // copy and the display field can differ afterwards.
            AuthCode = AuthCode.Replace(" ", "");
            // The payload is the code and an expiry timestamp joined by '^', encrypted, then
            // URL-encoded into the query string. An expiry 100 years ahead makes this link
            // effectively permanent.
            string code = StringUtil.EncryptCustomStringV2($"{AuthCode}^{StringUtil.DateToUTCStringFull(DateTime.Now.AddYears(100))}", 8);
            ClipboardService.SetText($"{WellaNoSystem.Instance.GetPrexHost(WellaNoSystem.Instance.Host)}/evrovia/connect.aspx?code={UrlEncoder.Default.Encode(code)}");

            tbCopy.IsVisible = true;
            Task.Run(() =>
            {
                Thread.Sleep(2 * 1000);
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    tbCopy.IsVisible = false;
                });
            });
        }

        private void OnCopyConnectionURLValidTimeClick(object? sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(AuthCode))
                return;

            AuthCode = AuthCode.Replace(" ", "");
            // Same payload as the permanent link, but the expiry is 30 minutes from now.
            string code = StringUtil.EncryptCustomStringV2($"{AuthCode}^{StringUtil.DateToUTCStringFull(DateTime.Now.AddMinutes(30))}", 8);
            ClipboardService.SetText($"{WellaNoSystem.Instance.GetPrexHost(WellaNoSystem.Instance.Host)}/evrovia/connect.aspx?code={UrlEncoder.Default.Encode(code)}");

            tbCopy.IsVisible = true;
            Task.Run(() =>
            {
                Thread.Sleep(2 * 1000);
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    tbCopy.IsVisible = false;
                });
            });
        }

        protected void btnCustomize_Click(object? sender, RoutedEventArgs re)
        {
            var btn = sender as Button;
            if (btn != null)
            {
                var flyout = btn.ContextMenu;
                if (flyout != null)
                {
                    flyout.Open(btn);
                }
            }
        }

        /// <summary>
        /// Only acts when the box is masked, unmasking it and saving that choice. When the box is
        /// already visible, nothing is changed or saved.
        /// </summary>
        void ShowPassword()
        {
            if(txtLocalPassword.PasswordChar == Convert.ToChar("*"))
            {
                txtLocalPassword.PasswordChar = Convert.ToChar("\0");
                ToolTip.SetTip(btShowPassword, AppResource.HideCode);
                btShowPassword.Content = "\ue619";
                AppDataPath.Instance.Setting.IsHidePassword = false;
                AppDataPath.Instance.SaveSetting();
            }

        }

        /// <summary>
        /// Unmasks the box so the user sees the new value, then generates and saves a fresh
        /// 12-character password. The refresh mode is left as it is.
        /// </summary>
        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem menuItem)
            {
                ShowPassword();
                txtLocalPassword.Text = generateRandomString(12);
                AppDataPath.Instance.Setting.AuthCodePassword = AppDataPath.Instance.EncryptPassword(AuthCodePassword);
                AppDataPath.Instance.SaveSetting();
            }
        }

        /// <summary>
        /// Starts an edit. The edit ends on Enter (OnKeyDown) or on focus loss
        /// (OnTextBoxLostFocus), which validate and save it.
        /// </summary>
        private void OnCustomizeClick(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem menuItem)
            {
                ShowPassword();
                txtLocalPassword.IsReadOnly = false;
                txtLocalPassword.CaretIndex = txtLocalPassword.Text.Length;
                txtLocalPassword.Focus();
            }
        }

        private void btnPasswordPolicy_Click(object sender, RoutedEventArgs e)
        {
            if (OnShowPasswordPolicy != null)
            {
                OnShowPasswordPolicy(2);
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is TextBox)
            {
                // The check uses the length before the key takes effect. For example, with the
                // limit at 40, the box stops accepting keys once it holds 41 characters.
                if (txtLocalPassword.Text.Length > PasswordLimitCount)
                {
                    e.Handled = true;
                }
            }

            // Enter ends an edit. Text shorter than 12 characters is replaced with the last
            // accepted password, and anything longer is saved.
            if (e.Key == Key.Enter)
            {
                if (!txtLocalPassword.IsReadOnly)
                {
                    txtLocalPassword.IsReadOnly = true;
                    if (txtLocalPassword.Text.Length < 12)
                    {
                        txtLocalPassword.Text = AuthCodePassword;
                    }
                    else
                    {
                        saveNewPassword();
                    }
                }
            }
        }

        private void OnTextChanged(object? sender, RoutedEventArgs e)
        {
            if (sender is TextBox txtBox)
            {
                // Shorter text is ignored, so AuthCodePassword always keeps the last value of at
                // least 12 characters. For example, typing "abc" leaves the previous password in
                // place for the revert on Enter or focus loss.
                if (txtBox.Text.Length >= 12)
                {
                    AuthCodePassword = txtBox.Text;
                }
            }
        }

        /// <summary>
        /// Applies the same end-of-edit rule as Enter, so clicking away cannot leave a password
        /// shorter than 12 characters.
        /// </summary>
        private void OnTextBoxLostFocus(object? sender, RoutedEventArgs e)
        {
            if (sender is TextBox txtBox)
            {
                if (!txtLocalPassword.IsReadOnly)
                {
                    txtLocalPassword.IsReadOnly = true;
                    if (txtLocalPassword.Text.Length < 12)
                    {
                        txtLocalPassword.Text = AuthCodePassword;
                    }
                    else
                    {
                        saveNewPassword();
                    }
                }
            }
        }


        /// <summary>
        /// Switches the mode to NeverChange so daily or relaunch rotation does not overwrite a
        /// user-chosen password. Within a second, the timer then moves the combo box to match.
        /// </summary>
        private void saveNewPassword()
        {
            AppDataPath.Instance.Setting.RefreshType = Setting.RefreshPassword.NeverChange;
            AppDataPath.Instance.Setting.AuthCodePassword = AppDataPath.Instance.EncryptPassword(AuthCodePassword);
            AppDataPath.Instance.SaveSetting();
        }


        /// <summary>
        /// Toggles masking together with the icon, the tooltip and the saved IsHidePassword flag.
        /// </summary>
        private void btnHide_Click(object sender, RoutedEventArgs e)
        {
            if (txtLocalPassword.PasswordChar != Convert.ToChar("*"))
            {
                txtLocalPassword.PasswordChar = Convert.ToChar("*");
                ToolTip.SetTip(btShowPassword, AppResource.ShowCode);
                btShowPassword.Content = "\ue6a5";
                AppDataPath.Instance.Setting.IsHidePassword = true;
            }
            else
            {
                txtLocalPassword.PasswordChar = Convert.ToChar("\0");
                ToolTip.SetTip(btShowPassword, AppResource.HideCode);
                btShowPassword.Content = "\ue619";
                AppDataPath.Instance.Setting.IsHidePassword = false;
            }
            AppDataPath.Instance.SaveSetting();
        }

        /// <summary>
        /// Marshals with a blocking Invoke, so it can be called from any thread. It only ever masks
        /// the box and sets the flag without calling SaveSetting.
        /// </summary>
        public void HidePassword()
        {
            Dispatcher.UIThread.Invoke(()=>
            {
                if (txtLocalPassword.PasswordChar != Convert.ToChar("*"))
                {
                    txtLocalPassword.PasswordChar = Convert.ToChar("*");
                    ToolTip.SetTip(btShowPassword, AppResource.ShowCode);
                    btShowPassword.Content = "\ue6a5";
                    AppDataPath.Instance.Setting.IsHidePassword = true;
                }
            });
        }

        /// <summary>
        /// Decrypts the stored password and replaces it with a new saved one when it is empty or
        /// not strictly ASCII alphanumeric. An empty value returns early. Otherwise,
        /// RefreshOneByOne mode gets a new password on every construction, and that password is not
        /// written to the settings.
        /// </summary>
        private void checkPasswordRefreshType()
        {
            AuthCodePassword = AppDataPath.Instance.DecryptPassword(AppDataPath.Instance.Setting.AuthCodePassword);
            if (string.IsNullOrEmpty(AuthCodePassword))
            {
                AuthCodePassword = generateRandomString(12);
                AppDataPath.Instance.Setting.AuthCodePassword = AppDataPath.Instance.EncryptPassword(AuthCodePassword);
                AppDataPath.Instance.SaveSetting();
                return;
            }
            else
            {
                if (!IsAlphaNumeric(AuthCodePassword))
                {
                    AuthCodePassword = generateRandomString(12);
                    AppDataPath.Instance.Setting.AuthCodePassword = AppDataPath.Instance.EncryptPassword(AuthCodePassword);
                    AppDataPath.Instance.SaveSetting();
                }
            }

            if(AppDataPath.Instance.Setting.RefreshType == Setting.RefreshPassword.RefreshOneByOne)
            {
                AuthCodePassword = generateRandomString(12);
            }
        }

        /// <summary>
        /// Accepts only ASCII digits and letters. For example, "ab3" passes but "ab-3" and an empty
        /// span fail.
        /// </summary>
        private bool IsAlphaNumeric(ReadOnlySpan<char> s)
        {
            foreach (char c in s)
            {
                if ((c < '0' || c > '9') &&
                    (c < 'A' || c > 'Z') &&
                    (c < 'a' || c > 'z'))
                {
                    return false;
                }
            }
            return s.Length > 0;
        }

        private void onTimedEvent(object? sender, ElapsedEventArgs e)
        {
            // Retries only after a failure and only once retryTime seconds have passed since the
            // last attempt. Stamping the time first makes the next retry wait a full interval
            // again.
            if (needRegetAuthCode && (DateTime.Now >= lastGetAuthCodeTime.AddSeconds(retryTime)))
            {
                lastGetAuthCodeTime = DateTime.Now;
                GetDeviceAuthCode();
            }

            updateTypeSelected();

            if (AppDataPath.Instance.Setting.RefreshType == Setting.RefreshPassword.RefreshDaily)
            {
                // In daily mode, a new password is made once the helper reports more than 24 hours
                // since LastCheckRefreshTime. The stamp is then moved to now, so the next change
                // is a day later.
                if(DateTimeUtil.TotalHoursMoreThan(24, AppDataPath.Instance.Setting.LastCheckRefreshTime))
                {
                    AuthCodePassword = generateRandomString(12);
                    AppDataPath.Instance.Setting.LastCheckRefreshTime = DateTime.Now;
                    AppDataPath.Instance.Setting.AuthCodePassword = AppDataPath.Instance.EncryptPassword(AuthCodePassword);
                    AppDataPath.Instance.SaveSetting();
                    setPasswordText();
                }
            }
        }

        private void updateTypeSelected()
        {
            // Casts the mode directly to a list position. This matches the Loaded mapping only as
            // far as the enum's numeric values follow the list order.
            if((int)AppDataPath.Instance.Setting.RefreshType != selectedIndex)
            {
                Dispatcher.UIThread.InvokeAsync(()=>
                {
                    comPasswordType.SelectedIndex = (int)AppDataPath.Instance.Setting.RefreshType;
                    ShowPasswordType(comPasswordType.SelectedIndex);
                });
            }
        }

        /// <summary>
        /// Always replaces and saves the password. Whether the connection mode calls for this is
        /// left to the caller.
        /// </summary>
        public void RefreshPasswordByConnected()
        {
            AuthCodePassword = generateRandomString(12);
            AppDataPath.Instance.Setting.AuthCodePassword = AppDataPath.Instance.EncryptPassword(AuthCodePassword);
            AppDataPath.Instance.SaveSetting();
            setPasswordText();
        }

        /// <summary>
        /// Can be called from the timer or worker threads, so the text box is updated through the
        /// dispatcher.
        /// </summary>
        private void setPasswordText()
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                txtLocalPassword.Text = AuthCodePassword;
            });
        }


        private void OnComBoxSelectionChanged(object? sender, Avalonia.Controls.SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                // An index of -1 arises when the selection is cleared, and it must not change the
                // saved mode.
                if (comboBox.SelectedIndex == -1)
                    return;

                switch (comboBox.SelectedIndex)
                {
                    case 0:
                        AppDataPath.Instance.Setting.RefreshType = Setting.RefreshPassword.NeverChange;
                        break;
                    case 1:
                        // Seeds the 24-hour window on the first switch to daily mode. Otherwise
                        // the MinValue stamp would trigger a rotation on the next tick.
                        if(AppDataPath.Instance.Setting.LastCheckRefreshTime == DateTime.MinValue)
                        {
                            AppDataPath.Instance.Setting.LastCheckRefreshTime = DateTime.Now;
                        }
                        AppDataPath.Instance.Setting.RefreshType = Setting.RefreshPassword.RefreshDaily;
                        break;
                    case 2:
                        AppDataPath.Instance.Setting.RefreshType = Setting.RefreshPassword.RefreshOneByOne;
                        break;
                    case 3:
                        AppDataPath.Instance.Setting.RefreshType = Setting.RefreshPassword.RefreshPasswordWithLongTermConnection;
                        break;
                }
                // Recording the index here stops updateTypeSelected from resyncing the combo box
                // on every tick.
                selectedIndex = comboBox.SelectedIndex;
                AppDataPath.Instance.SaveSetting();
            }
        }
    }


    #endregion
}
