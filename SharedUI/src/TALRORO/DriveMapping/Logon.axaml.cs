/*
 * Drives the sign-in window: it loads the XAML controls, migrates legacy settings into the WebDAV
 * config, fills in the saved credentials, and may log on automatically the first time the window
 * opens. A logon runs APIUtil.Logon on a background task through AsyncUI.AsyncRun and retries
 * while the server answers with status 400. A status 69 answer sends the user through a browser
 * verification window. After a successful logon the share list is refreshed, the credentials are
 * saved, and this window is replaced by MainWindow. The window also swaps to a sign-up grid whose
 * validated input goes through APISignup; depending on the server's answer, it then returns to
 * logon for activation or logs on directly.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Input;
using TALRORO.APILibrary.API;
using TALRORO.Common;
using TALRORO.Common.Classes;
using TALRORO.Common.Util;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.Delegate;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.Control;
using TALRORO.DriveMapping.Resources;
using TALRORO.WindowsPhoneDataEntities.MOD;
using Microsoft.Win32;
using Newtonsoft.Json;
using WebDAV.SQLiteClient;
using WindowBase = TALRORO.DriveMapping.Code.WindowBase;

namespace TALRORO.DriveMapping;

public partial class Logon : WindowBase
{
    /// <summary>
    /// True until the Opened handler has run once; automatic logon is attempted only while it is
    /// still true, and the two-argument constructor can clear it up front.
    /// </summary>
    private bool _isFirstLoad;
    private bool _isAutoRun;
    /// <summary>
    /// When set, the Opened handler shows the "enter new password" message once and then clears the
    /// flag.
    /// </summary>
    private bool _bUsernameOrPasswordIncorrect;
    /// <summary>
    /// The three show flags record whether each password box currently shows plain text; the
    /// Update…Visibility helpers turn them into a mask character and an eye icon.
    /// </summary>
    private bool _showLoginPassword;
    private bool _showSignupPassword;
    private bool _showSignupConfirmPassword;
    /// <summary>
    /// Set before a background logon or sign-up starts and cleared in its completion callback, so
    /// Enter or a second click during the request is ignored.
    /// </summary>
    private bool _isLoggingIn;
    private bool _isSigningUp;
    private readonly TextBox _txtUsername;
    private readonly TextBox _txtPassword;
    private readonly Image _showHideImage;
    private readonly Button _btnLogon;
    private readonly Grid _logonGrid;
    private readonly Grid _signUpGrid;
    private readonly TextBox _tbUserName;
    private readonly TextBox _tbEmail;
    private readonly TextBox _pbPassword;
    private readonly TextBox _pbConfirm;
    private readonly Image _signPswImage;
    private readonly Image _signConfirmPswImage;
    private readonly CheckBox _agreement;
    private readonly TextBlock _errorText;
    private readonly TextBlock _signUpErrorText;
    private readonly TextBlock _copyright;
    private readonly DataGrid _dtgDriveList;
    private readonly Image _bannerImage;
    private readonly Image _googleIcon;
    private readonly Image _appleIcon;
    private readonly Image _googleLoginIcon;
    private readonly Image _appleLoginIcon;
    private FuncResult<bool> _verifyResult = new FuncResult<bool>();
    private FuncResult<bool> _result = new FuncResult<bool>();

    /// <summary>
    /// Each control lookup throws with the element's name, so a renamed or missing XAML element
    /// fails here at construction instead of later as a null reference. The default banner is set
    /// before UpdateStoreBanner, which replaces it only when a store variant is found.
    /// </summary>
    public Logon()
    {
        _enableAbout = true;
        _isFirstLoad = true;
        _isAutoRun = false;
        InitializeComponent();
        _bannerImage = this.FindControl<Image>("BannerImage") ?? throw new InvalidOperationException("BannerImage not found.");
        _googleIcon = this.FindControl<Image>("GoogleIcon") ?? throw new InvalidOperationException("GoogleIcon not found.");
        _appleIcon = this.FindControl<Image>("AppleIcon") ?? throw new InvalidOperationException("AppleIcon not found.");
        _txtUsername = this.FindControl<TextBox>("txtUsername") ?? throw new InvalidOperationException("txtUsername not found.");
        _txtPassword = this.FindControl<TextBox>("txtPassword") ?? throw new InvalidOperationException("txtPassword not found.");
        _showHideImage = this.FindControl<Image>("showHideImage") ?? throw new InvalidOperationException("showHideImage not found.");
        _btnLogon = this.FindControl<Button>("btnLogon") ?? throw new InvalidOperationException("btnLogon not found.");
        _logonGrid = this.FindControl<Grid>("logonGrid") ?? throw new InvalidOperationException("logonGrid not found.");
        _signUpGrid = this.FindControl<Grid>("signUpGrid") ?? throw new InvalidOperationException("signUpGrid not found.");
        _tbUserName = this.FindControl<TextBox>("tbUserName") ?? throw new InvalidOperationException("tbUserName not found.");
        _tbEmail = this.FindControl<TextBox>("tbEmail") ?? throw new InvalidOperationException("tbEmail not found.");
        _pbPassword = this.FindControl<TextBox>("pbPassword") ?? throw new InvalidOperationException("pbPassword not found.");
        _pbConfirm = this.FindControl<TextBox>("pbConfirm") ?? throw new InvalidOperationException("pbConfirm not found.");
        _signPswImage = this.FindControl<Image>("signPSWImage") ?? throw new InvalidOperationException("signPSWImage not found.");
        _signConfirmPswImage = this.FindControl<Image>("signConfirmPSWImage") ?? throw new InvalidOperationException("signConfirmPSWImage not found.");
        _agreement = this.FindControl<CheckBox>("agreement") ?? throw new InvalidOperationException("agreement not found.");
        _errorText = this.FindControl<TextBlock>("ErrorText") ?? throw new InvalidOperationException("ErrorText not found.");
        _signUpErrorText = this.FindControl<TextBlock>("SignUpErrorText") ?? throw new InvalidOperationException("SignUpErrorText not found.");
        _copyright = this.FindControl<TextBlock>("Copyright") ?? throw new InvalidOperationException("Copyright not found.");
        _googleLoginIcon = this.FindControl<Image>("GoogleLoginIcon") ?? throw new InvalidOperationException("GoogleIcon not found.");
        _appleLoginIcon = this.FindControl<Image>("AppleLoginIcon") ?? throw new InvalidOperationException("AppleIcon not found.");
        _bannerImage.Source = LoadBitmap("avares://SharedUI/Resources/en-us/LoginBanner.png");
        _googleIcon.Source = LoadBitmap("avares://SharedUI/Resources/en-us/Google.png");
        _appleIcon.Source = LoadBitmap("avares://SharedUI/Resources/en-us/Apple.png");
        _googleLoginIcon.Source = LoadBitmap("avares://SharedUI/Resources/en-us/Google.png");
        _appleLoginIcon.Source = LoadBitmap("avares://SharedUI/Resources/en-us/Apple.png");
        // All three password boxes start masked, so each eye icon starts in its hidden state to
        // match the false flags.
        _showHideImage.Source = LoadBitmap(GetPasswordIconUri(false));
        _signPswImage.Source = LoadBitmap(GetPasswordIconUri(false));
        _signConfirmPswImage.Source = LoadBitmap(GetPasswordIconUri(false));

        // Reseller builds hide the text block whose click handler opens the forgot-password page.
        if (Config.IsResellerVersion)
        {
            var navigateText = this.FindControl<TextBlock>("navigateTextBlock");
            if (navigateText is not null)
                navigateText.IsVisible = false;
        }

        UpdateStoreBanner();
        // Migration runs in the constructor so the config values the Opened handler reads are
        // already filled in.
        tobeCompatibleOldVersion();
        Closing += w_Closing;
        WellaNoSystem.Instance.IsShuttingDown = false;
    }

    /// <summary>
    /// Runs the default constructor first, so all controls and the migration are ready, then
    /// overrides the first-load and wrong-password flags. Passing isFirstLoad false suppresses
    /// automatic logon.
    /// </summary>
    public Logon(bool isFirstLoad, bool bUsernameOrPasswordIncorrect) : this()
    {
        _isFirstLoad = isFirstLoad;
        _bUsernameOrPasswordIncorrect = bUsernameOrPasswordIncorrect;
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private void WinLogon_Opened(object? sender, EventArgs e)
    {
        var currentYear = DateTime.Now.Year;
        try
        {
            // The year comes from the assembly file's last write time. If Location is empty or the
            // file is missing, File.Exists is false and the current year stays; any exception is
            // logged and also leaves the current year.
            var assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            if (File.Exists(assemblyPath))
                currentYear = File.GetLastWriteTime(assemblyPath).Year;
        }
        catch (Exception ex)
        {
            LogUtil.LogError(ex);
        }

        _copyright.Text = $"© 2003-{currentYear} ";

        if (_isAutoRun) WindowState = WindowState.Minimized;
        WellaNoSystem.Instance.IsShuttingDown = false;
        // Defaults must be written before the IsAutoLogon and IsAnotherLogin reads below, so a
        // fresh install reads "true" and "false" instead of empty strings.
        EnsureLogonSettings();

        var autoLogon = true;
        var isAutoLogon = StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("IsAutoLogon"));
        var isAnotherLogin = StringUtil.StrToBool(WebDAVConfigHelper.Singleleton.GetValue("IsAnotherLogin"));
        var username = WebDAVConfigHelper.Singleleton.GetValue("Username");
        var password = WebDAVConfigHelper.Singleleton.GetValue("Password");

        if (!string.IsNullOrWhiteSpace(username)) _txtUsername.Text = username;
        if (autoLogon && !string.IsNullOrWhiteSpace(password)) _txtPassword.Text = password;
        else if (!autoLogon) TALRORO.Common.Util.Singleton<WebDAVSystem>.Instance.SessionID = string.Empty;

        // After a sign-in through the external SSO path, IsAnotherLogin is "true" and the password
        // box is cleared instead of showing the stored password.
        if (isAnotherLogin) _txtPassword.Text = string.Empty;

        // Automatic logon needs a configured IsAutoLogon, a non-blank username and a stored
        // password, and happens only on the first Opened call. A minimized start also hides the
        // window from the taskbar during the attempt.
        if (isAutoLogon && _isFirstLoad)
        {
            var currentUsername = (_txtUsername.Text ?? string.Empty).Trim();
            var currentPassword = password;
            if (!string.IsNullOrEmpty(currentUsername) && !string.IsNullOrEmpty(currentPassword))
            {
                if (WindowState == WindowState.Minimized)
                    ShowInTaskbar = false;
                LogonByUserNameAndPassword(username, password);
            }
        }

        // The 300 ms background wait lets the window finish opening before the message box is
        // shown over it.
        if (_bUsernameOrPasswordIncorrect)
        {
            _bUsernameOrPasswordIncorrect = false;
            AsyncUI.AsyncRun(() =>
            {
                Thread.Sleep(300);
                return true;
            }, _ => CustomMsgBox.Show(GetResString("EnterNewPassword"), this));
        }

        // Cleared last, so any later call of this handler won't repeat the automatic logon.
        _isFirstLoad = false;
    }

    /// <summary>
    /// Enter in a logon box acts like the logon button; the click handler ignores its sender and
    /// arguments, so null is passed for both.
    /// </summary>
    private void InputBox_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
            btnLogon_Click(null, null);
    }

    /// <summary>
    /// Enter in a sign-up box acts like the submit button.
    /// </summary>
    private void input_keydown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
            btnSubmit_Click(null, null);
    }

    /// <summary>
    /// Both required-field messages are collected into one box. Example: an empty username and
    /// password give the username message, a newline, then the password message. Validation runs
    /// before the busy check, so empty input is reported even while a logon is running.
    /// </summary>
    private void btnLogon_Click(object? sender, RoutedEventArgs e)
    {
        HideErrors();
        var username = (_txtUsername.Text ?? string.Empty).Trim();
        var password = GetLoginPassword().Trim();

        var validErrorMsg = string.Empty;
        if (string.IsNullOrEmpty(username))
            validErrorMsg = GetResString("LogonErrorUsernameRequired") + Environment.NewLine;
        if (string.IsNullOrEmpty(password))
            validErrorMsg += GetResString("LogonErrorPasswordRequired");

        if (!string.IsNullOrEmpty(validErrorMsg))
        {
            CustomMsgBox.Show(validErrorMsg, this);
            return;
        }

        if (_isLoggingIn)
            return;

        // The flag and the disabled button are reset in the logon completion callback, which runs
        // whatever the outcome.
        _isLoggingIn = true;
        _btnLogon.IsEnabled = false;
        LogonByUserNameAndPassword(username, password);
    }

    /// <summary>
    /// Switches to the sign-up grid. Both sign-up password boxes are masked again, whatever state
    /// they were left in.
    /// </summary>
    private void btnSignUp_Click(object? sender, RoutedEventArgs e)
    {
        HideErrors();
        _logonGrid.IsVisible = false;
        _signUpGrid.IsVisible = true;
        _showSignupPassword = false;
        _showSignupConfirmPassword = false;
        UpdateSignupPasswordVisibility();
        UpdateSignupConfirmPasswordVisibility();
    }

    /// <summary>
    /// Returns to the logon grid and clears every sign-up field and the agreement box. The logon
    /// username and password boxes are left untouched, which ReturnFromSignup relies on.
    /// </summary>
    private void btnCancel_Click(object? sender, RoutedEventArgs e)
    {
        HideErrors();
        _signUpGrid.IsVisible = false;
        _logonGrid.IsVisible = true;
        _tbUserName.Text = string.Empty;
        _tbEmail.Text = string.Empty;
        _pbPassword.Text = string.Empty;
        _pbConfirm.Text = string.Empty;
        _agreement.IsChecked = false;
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        WellaNoSystem.Instance.IsShuttingDown = false;
    }

    /// <summary>
    /// Checks run in a fixed order and stop at the first failure, each with its own message:
    /// agreement ticked, username present and only letters, digits or underscore (for example
    /// "john_doe1" passes and "john.doe" fails), email present and well formed, email not in the
    /// blocked domain, password present, and confirmation equal by ordinal comparison.
    /// </summary>
    private void btnSubmit_Click(object? sender, RoutedEventArgs e)
    {
        HideErrors();
        WellaNoSystem.Instance.IsShuttingDown = false;

        if (_isSigningUp)
            return;

        if (_agreement.IsChecked != true)
        {
            CustomMsgBox.Show(GetResString("Agreement"), this);
            return;
        }

        var userName = (_tbUserName.Text ?? string.Empty).Trim();
        var email = (_tbEmail.Text ?? string.Empty).Trim();
        var password = GetSignupPassword().Trim();
        var passConfirm = GetSignupConfirmPassword().Trim();

        if (string.IsNullOrEmpty(userName))
        {
            CustomMsgBox.Show(GetResString("MsgUsernameNeeded"), this);
            return;
        }

        if (!System.Text.RegularExpressions.Regex.IsMatch(userName, @"^[a-zA-Z0-9_]*$"))
        {
            CustomMsgBox.Show(GetResString("MsgUsernameInvalid"), this);
            return;
        }

        if (string.IsNullOrEmpty(email))
        {
            CustomMsgBox.Show(GetResString("MsgEmailNeeded"), this);
            return;
        }

        if (!System.Text.RegularExpressions.Regex.IsMatch(email, @"^\w+([\.-]?\w+)*@\w+([\.-]?\w+)*(\.\w{2,})+$"))
        {
            CustomMsgBox.Show(GetResString("MsgEmailInvalid"), this);
            return;
        }

        if (email.EndsWith("@wellano.com", StringComparison.OrdinalIgnoreCase))
        {
            CustomMsgBox.Show(GetResString("MsgEmailInvalid"), this);
            return;
        }

        if (string.IsNullOrEmpty(password))
        {
            CustomMsgBox.Show(GetResString("MsgPasswordNeeded"), this);
            return;
        }

        // Both values were trimmed, so passwords differing only in leading or trailing spaces
        // count as equal.
        if (!string.Equals(password, passConfirm, StringComparison.Ordinal))
        {
            CustomMsgBox.Show(GetResString("MsgPasswordNotEqualToConform"), this);
            return;
        }

        _isSigningUp = true;
        ShowLoading(GetResString("SignUpProcessing"), true, null, false);

        // The server text is compared with both a literal code and a localized resource string.
        // "NeedConfirm" or the API.NeedConfirm text means the account must be activated before
        // logon; "NoNeedConfirm" or the API.NotLogOn text means logon can follow at once. Any
        // other non-blank text is shown as the error, and a blank result gets a generic message.
        AsyncUI.AsyncRun(() => APISignUpNewUser(userName, password, email), result =>
        {
            HideLoading();
            _isSigningUp = false;

            if (string.Equals(result, "NeedConfirm", StringComparison.OrdinalIgnoreCase)
                || string.Equals(result, DictUtil.GetResource("API.NeedConfirm"), StringComparison.OrdinalIgnoreCase))
            {
                // When the localized text matched, that text is itself shown; for the literal
                // code, the local activation message is shown instead.
                if (!string.Equals(result, "NeedConfirm", StringComparison.OrdinalIgnoreCase))
                    CustomMsgBox.Show(DictUtil.GetResource("API.NeedConfirm"), this, "");
                else
                    CustomMsgBox.Show(GetResString("MsgAccountNeedActivation"), this, "");
                ReturnFromSignup(true, userName, password);
            }
            else if (string.Equals(result, "NoNeedConfirm", StringComparison.OrdinalIgnoreCase)
                     || string.Equals(result, DictUtil.GetResource("API.NotLogOn"), StringComparison.OrdinalIgnoreCase))
            {
                CustomMsgBox.Show(GetResString("MsgSignUpSuccess"), this, "");
                ReturnFromSignup(false, userName, password);
            }
            else if (!string.IsNullOrWhiteSpace(result))
            {
                CustomMsgBox.Show(result, this, "");
            }
            else
            {
                CustomMsgBox.Show("Unkown error!", this, "");
            }
        });
    }

    /// <summary>
    /// Runs on the background thread and blocks it on a ManualResetEvent until the APISignup
    /// callback supplies a description or 30000 ms pass. On timeout the fixed network message is
    /// returned in place of a server answer. The callback writes the captured description before
    /// Set, so the value read after WaitOne returns true is the server's.
    /// </summary>
    private static string APISignUpNewUser(string name, string password, string email)
    {
        var description = string.Empty;
        var mre = new ManualResetEvent(false);
        // The two generated values are passed to the APISignup constructor in the order shown.
        var activationKeys = APISignup.GenerateSignupUniqueIDandSecureKey();
        var api = new APISignup(name, password, email, activationKeys[1], activationKeys[0]);
        api.ActionCallback += execResult =>
        {
            description = execResult.Description;
            mre.Set();
        };
        api.SendRequestToServer();

        var requestSucceed = mre.WaitOne(30000);
        if (!requestSucceed)
            description = "The request to the WellaNo timed out; please check your network and try again.";

        return description;
    }

    /// <summary>
    /// With activation pending, only the username is kept and the stored password is blanked, so no
    /// automatic logon can be tried before activation. Otherwise both values are saved,
    /// IsAnotherLogin is reset, and btnLogon_Click runs the normal validated logon with the filled
    /// boxes. btnCancel_Click runs first in both cases to hide the sign-up grid and clear its
    /// fields.
    /// </summary>
    private void ReturnFromSignup(bool needConfirm, string userName, string password)
    {
        if (needConfirm)
        {
            WebDAVConfigHelper.Singleleton.SetValue("UserName", userName);
            WebDAVConfigHelper.Singleleton.SetValue("Password", "");
            _txtUsername.Text = userName;
            _txtPassword.Text = string.Empty;
            btnCancel_Click(null, null);
        }
        else
        {
            WebDAVConfigHelper.Singleleton.SetValue("Username", userName);
            WebDAVConfigHelper.Singleleton.SetValue("Password", password);
            _txtUsername.Text = userName;
            _txtPassword.Text = password;
            btnCancel_Click(null, null);
            WebDAVConfigHelper.Singleleton.SetValue("IsAnotherLogin", "false");
            btnLogon_Click(null, null);
        }
    }

    /// <summary>
    /// Starts a cancellable logon. The background part retries, and the completion callback on the
    /// UI thread picks the outcome: browser verification for status 69, otherwise a message or the
    /// post-authentication step.
    /// </summary>
    private void LogonByUserNameAndPassword(string username, string password)
    {
        Topmost = false;
        if (IsCancle) return;
        // This token is handed to ShowLoading and polled by the retry loop below; a cancellation
        // ends the retries with the last failed result.
        var cts = new CancellationTokenSource();
        ShowLoading(GetResString("LogonLogging"), true, cts);
        AsyncUI.AsyncRun(() =>
        {
            var logonResult = TALRORO.Common.Util.Singleton<APIUtil>.Instance.Logon(username, password);
            if (logonResult.Result) return logonResult;
            // Only a failure with status 400 is retried, with no limit on the count. With number
            // 3, counter values 0 to 3 wait about 1 s each and values 4 to 30 wait about 3 s each.
            // When the counter reaches 30 it is reset to 0 and then incremented to 1, so the short
            // waits resume. The loop ends on success, on another status code, or on cancellation.
            var currentTime = 0;
            var number = 3;
            while (!logonResult.Result && logonResult.StatusCode == 400)
            {
                if (currentTime <= number)
                {
                    Thread.Sleep(1000);
                }
                else if (currentTime > number && currentTime <= 30)
                {
                    // Cancellation is checked after each second, so a cancel during a 3 s wait
                    // takes effect within about a second.
                    for (var i = 0; i < 3; i++)
                    {
                        Thread.Sleep(1000);
                        if (cts.IsCancellationRequested) break;
                    }

                    if (currentTime == 30) currentTime = 0;
                }

                if (cts.IsCancellationRequested) break;
                currentTime++;
                logonResult = TALRORO.Common.Util.Singleton<APIUtil>.Instance.Logon(username, password);
            }

            return logonResult;
        }, result =>
        {
            // The busy flag and button are restored before the IsCancle check, so a cancelled
            // logon can be started again.
            HideLoading();
            _isLoggingIn = false;
            _btnLogon.IsEnabled = true;
            if (IsCancle)
                return;
            // For status 69 the Description holds the verification URL, which is loaded into a
            // modal WebBrowserPage. The window's transferResult callback then rewrites
            // Description: empty on success, otherwise its own text or the
            // API.VerifyDeviceStatusCode2 resource.
            if (result.StatusCode == 69)
            {
                var win = new WebBrowserPage();
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.transferResult += tfaResult =>
                {
                    if (tfaResult.Result)
                    {
                        result.Description = "";
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(tfaResult.Description))
                            result.Description = DictUtil.GetResource("API.VerifyDeviceStatusCode2");
                        else
                            result.Description = tfaResult.Description;
                    }

                    // The same precedence as the direct path below applies here: a non-blank
                    // description is shown first, then a false Result shows the generic failure,
                    // and only a true Result with no description continues to
                    // DoActionAfterAuthentication.
                    if (!string.IsNullOrWhiteSpace(result.Description))
                    {
                        CustomMsgBox.Show(result.Description, this);
                    }
                    else if (!result.Result)
                    {
                        CustomMsgBox.Show("Logon failed.", this);
                    }
                    else
                    {
                        DoActionAfterAuthentication(username, password);
                    }
                };
                win.SetLoadingURL(result.Description);
                win.ShowDialog(this);
                return;
            }

            if (!string.IsNullOrWhiteSpace(result.Description))
            {
                CustomMsgBox.Show(result.Description, this);
            }
            else if (!result.Result)
            {
                CustomMsgBox.Show("Logon failed.", this);
            }
            else
            {
                DoActionAfterAuthentication(username, password);
            }
        });
    }

    private void Recieve(FuncResult<bool> result)
    {
        _result = result;
    }

    /// <summary>
    /// Refreshes the share list for the logged-on customer on a background task before the
    /// credentials are saved and the main window opens. It reads CurrentCustomer.CustomerID
    /// directly, so that customer must already be set by the logon.
    /// </summary>
    private void DoActionAfterAuthentication(string username, string password)
    {
        ShowLoading(GetResString("LogonLogging"), true, null, false);
        AsyncUI.AsyncRun(() =>
        {
            DBShareFileWriterHelper.InstanceShareFileWriter
                .RefreshShareList(TALRORO.Common.Util.Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID);
            return true;
        }, res =>
        {
            HideLoading();
            SaveCredentialsAndOpenMainWindow(username, password);
        });
    }

    /// <summary>
    /// Persists the username, password and session ID from the WebDAV session. LoginUserName comes
    /// from the server's customer record when one exists, otherwise from the typed name; CustomerID
    /// is written only in the first case.
    /// </summary>
    private void SaveCredentialsAndOpenMainWindow(string username, string password)
    {
        WellaNoSystem.Instance.IsShuttingDown = false;
        WebDAVConfigHelper.Singleleton.SetValue("Username", username);
        WebDAVConfigHelper.Singleleton.SetValue("Password", password);
        WebDAVConfigHelper.Singleleton.SetValue("SessionID", TALRORO.Common.Util.Singleton<WebDAVSystem>.Instance.SessionID);

        if (TALRORO.Common.Util.Singleton<WebDAVSystem>.Instance.CurrentCustomer != null)
        {
            WebDAVConfigHelper.Singleleton.SetValue("LoginUserName",
                TALRORO.Common.Util.Singleton<WebDAVSystem>.Instance.CurrentCustomer.Username);
            WebDAVConfigHelper.Singleleton.SetValue("CustomerID", TALRORO.Common.Util.Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID.ToString());
        }
        else
        {
            WebDAVConfigHelper.Singleleton.SetValue("LoginUserName", username);
        }

        // The main window takes this window's position and minimized state, and is shown before
        // this window closes, so one window stays open throughout the switch.
        var win = new MainWindow { Position = Position };
        if (WindowState == WindowState.Minimized)
            win.WindowState = WindowState.Minimized;
        win.Show();
        Close();
    }

    private void LoginShowHidePassword_Click(object? sender, RoutedEventArgs e)
    {
        _showLoginPassword = !_showLoginPassword;
        UpdateLoginPasswordVisibility();
    }

    /// <summary>
    /// Caps the box at 40 characters; for example, pasting 45 characters keeps the first 40. The
    /// assignment raises TextChanged again, but the length is then 40 and nothing more happens. The
    /// two sign-up boxes below use the same rule.
    /// </summary>
    private void LoginPasswordTextBox_TextChanged(object? sender, TextChangedEventArgs e)
    {
        var text = _txtPassword.Text ?? string.Empty;
        if (text.Length > 40)
            _txtPassword.Text = text.Substring(0, 40);
    }

    private void SignShowHidePassword_Click(object? sender, RoutedEventArgs e)
    {
        _showSignupPassword = !_showSignupPassword;
        UpdateSignupPasswordVisibility();
    }

    private void SignPasswordTextBox_TextChanged(object? sender, TextChangedEventArgs e)
    {
        var text = _pbPassword.Text ?? string.Empty;
        if (text.Length > 40)
            _pbPassword.Text = text.Substring(0, 40);
    }

    private void SignConfirmShowHidePassword_Click(object? sender, RoutedEventArgs e)
    {
        _showSignupConfirmPassword = !_showSignupConfirmPassword;
        UpdateSignupConfirmPasswordVisibility();
    }

    private void SignConfirmPasswordTextBox_TextChanged(object? sender, TextChangedEventArgs e)
    {
        var text = _pbConfirm.Text ?? string.Empty;
        if (text.Length > 40)
            _pbConfirm.Text = text.Substring(0, 40);
    }

    private void navigateTextBlock_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        OpenUrl(WellaNoSystem.Instance.UrlBase + "/secure/forgotpassword.aspx");
    }

    private void agreement_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        OpenUrl(WellaNoSystem.Instance.UrlBase + "/legal/agreement.aspx");
    }

    private void wellano_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        OpenUrl(WellaNoSystem.Instance.UrlBase);
    }

    private void cloud_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        OpenUrl("https://www.selnetor.com/");
    }

    /// <summary>
    /// The footer link's Tag selects the action, and senders that aren't a TextBlock with a string
    /// Tag are ignored, as are unknown tags. The tutorial video opens only when the platform
    /// reports Win32NT.
    /// </summary>
    private async void FooterLink_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (!(sender is TextBlock t) || t.Tag is not string tag)
            return;
        switch (tag)
        {
            case "TutorialVideo":
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    OpenUrl("https://" + WellaNoSystem.Instance.Host + "/help/supportvideos/video-for-win-dmt.aspx");
                }

                break;
            case "Introduction":
                await Introduction.ShowAsync(this);
                break;
            case "SoftwareManual":
                OpenUrl("https://" + WellaNoSystem.Instance.Host +
                        "/file/df.aspx/publish/WellaNo/WellaNoSoftware/WellaNo_WebDAV_Drive_Mapping_Manual.pdf");
                break;
            case "AboutCloudDrive":
                About.Show(this);
                break;
        }
    }

    /// <summary>
    /// Starts the external sign-in flow against the desktop logon endpoint under UrlBase.
    /// GetPassword is the callback that receives the resulting credentials; meanwhile a waiting
    /// overlay tells the user the flow may take up to 5 mins.
    /// </summary>
    private void btnApple_Click(object? sender, RoutedEventArgs e)
    {
        var backUrl = WellaNoSystem.Instance.UrlBase + "/api/secure/auth/desktop/logon.aspx";
        var ssoFlow = new SSOlogonProvide
        {
            authorizationEndpoint = backUrl,
            GetPassword = GetPassword
        };
        ssoFlow.AnotherAuthorization(GetResString("SysTitle"));
        var cts = new CancellationTokenSource();
        ShowLoading(string.Format(GetResString("WaitingAuthentication"), "5 mins"), false, cts, true);
    }

    private void UpdateLoginPasswordVisibility()
    {
        _txtPassword.PasswordChar = _showLoginPassword ? '\0' : '\u25CF';
        _showHideImage.Source = LoadBitmap(GetPasswordIconUri(_showLoginPassword));
    }

    private void UpdateSignupPasswordVisibility()
    {
        _pbPassword.PasswordChar = _showSignupPassword ? '\0' : '\u25CF';
        _signPswImage.Source = LoadBitmap(GetPasswordIconUri(_showSignupPassword));
    }

    private void UpdateSignupConfirmPasswordVisibility()
    {
        _pbConfirm.PasswordChar = _showSignupConfirmPassword ? '\0' : '\u25CF';
        _signConfirmPswImage.Source = LoadBitmap(GetPasswordIconUri(_showSignupConfirmPassword));
    }

    private void HideErrors()
    {
        _errorText.Text = string.Empty;
        _errorText.IsVisible = false;
        _signUpErrorText.Text = string.Empty;
        _signUpErrorText.IsVisible = false;
    }

    /// <summary>
    /// Sets the inline logon error; HideErrors clears both this and the sign-up error at the start
    /// of each action.
    /// </summary>
    private void ShowError(string message)
    {
        _errorText.Text = message;
        _errorText.IsVisible = true;
    }

    private void ShowSignUpError(string message)
    {
        _signUpErrorText.Text = message;
        _signUpErrorText.IsVisible = true;
    }

    /// <summary>
    /// The getters turn a null Text into an empty string, so callers can trim and test length
    /// without null checks.
    /// </summary>
    private string GetLoginPassword()
    {
        return _txtPassword.Text ?? string.Empty;
    }

    private string GetSignupPassword()
    {
        return _pbPassword.Text ?? string.Empty;
    }

    private string GetSignupConfirmPassword()
    {
        return _pbConfirm.Text ?? string.Empty;
    }

    private static string GetPasswordIconUri(bool isShown)
    {
        return isShown
            ? "avares://SharedUI/Resources/en-us/show-password.png"
            : "avares://SharedUI/Resources/en-us/Hide-password.png";
    }

    /// <summary>
    /// Returns null for anything that isn't an absolute avares URI. A well-formed avares URI that
    /// names a missing asset still makes AssetLoader.Open throw, which is why TryLoadBitmap exists.
    /// </summary>
    private static Bitmap? LoadBitmap(string uri)
    {
        if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsedUri) || !parsedUri.Scheme.Equals("avares", StringComparison.OrdinalIgnoreCase))
            return null;

        using var stream = AssetLoader.Open(parsedUri);
        return new Bitmap(stream);
    }

    /// <summary>
    /// UseShellExecute must be true for .NET to open a URL in the default browser; any start
    /// failure is swallowed, so a link click never throws.
    /// </summary>
    private static void OpenUrl(string url)
    {
        try
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch
        {
        }
    }

    /// <summary>
    /// Callback from the external sign-in flow. After a one-second background wait it removes the
    /// waiting overlay, disables the logon button, sets IsAnotherLogin to "true" so the next Opened
    /// clears the shown password, and logs on with the credentials it received.
    /// </summary>
    private void GetPassword(string username, string password)
    {
        AsyncUI.AsyncRun(() =>
        {
            Thread.Sleep(1000);
            return true;
        }, _ =>
        {
            HideLoading();
            _btnLogon.IsEnabled = false;
            WebDAVConfigHelper.Singleleton.SetValue("IsAnotherLogin", "true");
            Topmost = true;
            LogonByUserNameAndPassword(username, password);
        });
    }

    /// <summary>
    /// Reads the DelayedAutostart DWORD of the named service from HKLM. Unless it equals 1 and
    /// whenever the proxy service check fails, the window is restored and the user is asked whether
    /// to start the service. Any exception, such as a registry access error, is swallowed and
    /// nothing is asked.
    /// </summary>
    private void CheckAndStartProxyServiceIfNeeded()
    {
        try
        {
            var registryHelper = new RegistryHelper();
            var delayedAutostart = registryHelper.GetDWORDValue(Registry.LocalMachine,
                @"System\CurrentControlSet\services\WellaNoCloudDriveSvc", "DelayedAutostart");

            if (delayedAutostart != 1u && !ProxyServer.CheckProxyServiceByOtherClass())
            {
                ActivateWindow();
                // ShowYesOrNo returns a nullable answer, so only an explicit true starts the
                // service.
                var result = CustomMsgBox.ShowYesOrNo(GetResString("WellaNoServiceStopped"), this);
                if (result == true)
                    ProxyServer.StartProxyServiceByOtherClass(_isAutoRun);
            }
        }
        catch
        {
        }
    }

    private void ActivateWindow()
    {
        if (WindowState == WindowState.Minimized)
            WindowState = WindowState.Normal;
        Activate();
    }

    /// <summary>
    /// Writes a default only where the key is empty, so values the user or the migration already
    /// stored are kept.
    /// </summary>
    private void EnsureLogonSettings()
    {
        if (string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("IsAutoLogon")))
            WebDAVConfigHelper.Singleleton.SetValue("IsAutoLogon", "true");

        if (string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("IsRememberLogonInfo")))
            WebDAVConfigHelper.Singleleton.SetValue("IsRememberLogonInfo", "true");

        if (string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("IsAnotherLogin")))
            WebDAVConfigHelper.Singleleton.SetValue("IsAnotherLogin", "false");
    }

    /// <summary>
    /// Store builds try the store banner as png, then jpg, then jpeg, and use the first that loads.
    /// If none exists, TryLoadBitmap yields null for each and the default banner from the
    /// constructor stays.
    /// </summary>
    private void UpdateStoreBanner()
    {
        if (!TALRORO.Common.Util.Singleton<WebDAVSystem>.Instance.IsStoreApp)
            return;

        var candidates = new[]
        {
            "avares://SharedUI/Resources/en-us/LoginBanner-ms-store.png",
            "avares://SharedUI/Resources/en-us/LoginBanner-ms-store.jpg",
            "avares://SharedUI/Resources/en-us/LoginBanner-ms-store.jpeg"
        };

        foreach (var candidate in candidates)
        {
            var bitmap = TryLoadBitmap(candidate);
            if (bitmap is not null)
            {
                _bannerImage.Source = bitmap;
                return;
            }
        }
    }

    private static Bitmap? TryLoadBitmap(string uri)
    {
        try
        {
            return LoadBitmap(uri);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Copies settings from the legacy ConfigHelper store into the WebDAV config, then renames two
    /// legacy data files out of the way. Any exception aborts the rest silently.
    /// </summary>
    private void tobeCompatibleOldVersion()
    {
        try
        {
            var oldUserName = TALRORO.Common.Util.Singleton<ConfigHelper>.Instance.GetValue("Username");
            var oldPassword = TALRORO.Common.Util.Singleton<ConfigHelper>.Instance.GetValue("Password");
            var oldMapped = TALRORO.Common.Util.Singleton<ConfigHelper>.Instance.GetValue("WebDAVMapped");

            var newUserName = TALRORO.Common.Util.Singleton<WebDAVConfigHelper>.Instance.GetValue("Username");
            var newPassword = TALRORO.Common.Util.Singleton<WebDAVConfigHelper>.Instance.GetValue("Password");
            var newAutoLogon = TALRORO.Common.Util.Singleton<WebDAVConfigHelper>.Instance.GetValue("IsAutoLogon");
            var newRememberInfo = TALRORO.Common.Util.Singleton<WebDAVConfigHelper>.Instance.GetValue("IsRememberLogonInfo");
            var newMapped = TALRORO.Common.Util.Singleton<WebDAVConfigHelper>.Instance.GetValue("WebDAVMapped");
            var newMaxCacheSize = TALRORO.Common.Util.Singleton<WebDAVConfigHelper>.Instance.GetValue("MaximumCacheSize");
            var newIsEnableSynchronize = TALRORO.Common.Util.Singleton<WebDAVConfigHelper>.Instance.GetValue("IsEnableSynchronize");
            var newSynchronizeTime = TALRORO.Common.Util.Singleton<WebDAVConfigHelper>.Instance.GetValue("SynchronizeTime");
            var newIsAutoRun = TALRORO.Common.Util.Singleton<WebDAVConfigHelper>.Instance.GetValue("IsAutoRun");
            var newIsEnableEventLog = TALRORO.Common.Util.Singleton<WebDAVConfigHelper>.Instance.GetValue("IsEnableEventLog");
            var newIsHideBalloon = TALRORO.Common.Util.Singleton<WebDAVConfigHelper>.Instance.GetValue("IsHideBalloon");
            var newAllowOfflineMode = TALRORO.Common.Util.Singleton<WebDAVConfigHelper>.Instance.GetValue("AllowOfflineMode");

            if (string.IsNullOrEmpty(newAllowOfflineMode)) WebDAVConfigHelper.Singleleton.SetValue("AllowOfflineMode", "true");

            var newEnableCheckForUpdates = TALRORO.Common.Util.Singleton<WebDAVConfigHelper>.Instance.GetValue("EnableAutomaticallyCheckForpdates");
            if (string.IsNullOrEmpty(newEnableCheckForUpdates))
                WebDAVConfigHelper.Singleleton.SetValue("EnableAutomaticallyCheckForpdates", "true");

            // Username and WebDAVMapped are filled only when the target key is empty, preferring
            // the legacy value. A password is copied only together with a non-empty username from
            // the same store.
            if (string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("Username")))
            {
                if (!string.IsNullOrEmpty(oldUserName))
                    WebDAVConfigHelper.Singleleton.SetValue("Username", oldUserName);
                else if (!string.IsNullOrEmpty(newUserName))
                    WebDAVConfigHelper.Singleleton.SetValue("Username", newUserName);
            }

            if (string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("Password")))
            {
                if (!string.IsNullOrEmpty(oldPassword) && !string.IsNullOrEmpty(oldUserName))
                    WebDAVConfigHelper.Singleleton.SetValue("Password", oldPassword);
                else if (!string.IsNullOrEmpty(newPassword) && !string.IsNullOrEmpty(newUserName))
                    WebDAVConfigHelper.Singleleton.SetValue("Password", newPassword);
            }

            if (string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("WebDAVMapped")))
            {
                if (!string.IsNullOrEmpty(oldMapped))
                    WebDAVConfigHelper.Singleleton.SetValue("WebDAVMapped", oldMapped);
                else if (!string.IsNullOrEmpty(newMapped))
                    WebDAVConfigHelper.Singleleton.SetValue("WebDAVMapped", newMapped);
            }

            // The remaining settings are copied only when a WebDAV-store password exists. Most are
            // copied only into empty keys, but IsEnableEventLog is always overwritten by a
            // non-empty value, and IsHideBalloon is replaced whenever the stored value differs
            // from a non-empty source value.
            if (!string.IsNullOrEmpty(newPassword) && !string.IsNullOrEmpty(newPassword))
            {
                if (string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("IsAutoLogon")) && !string.IsNullOrEmpty(newAutoLogon))
                    WebDAVConfigHelper.Singleleton.SetValue("IsAutoLogon", newAutoLogon);

                if (string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("IsRememberLogonInfo")) && !string.IsNullOrEmpty(newRememberInfo))
                    WebDAVConfigHelper.Singleleton.SetValue("IsRememberLogonInfo", newRememberInfo);

                if (string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("MaximumCacheSize")) && !string.IsNullOrEmpty(newMaxCacheSize))
                    WebDAVConfigHelper.Singleleton.SetValue("MaximumCacheSize", newMaxCacheSize);

                if (string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("IsEnableSynchronize")) && !string.IsNullOrEmpty(newIsEnableSynchronize))
                    WebDAVConfigHelper.Singleleton.SetValue("IsEnableSynchronize", newIsEnableSynchronize);

                if (string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("SynchronizeTime")) && !string.IsNullOrEmpty(newSynchronizeTime))
                    WebDAVConfigHelper.Singleleton.SetValue("SynchronizeTime", newSynchronizeTime);

                if (string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("IsAutoRun")) && !string.IsNullOrEmpty(newIsAutoRun))
                    WebDAVConfigHelper.Singleleton.SetValue("IsAutoRun", newIsAutoRun);

                if (!string.IsNullOrEmpty(newIsEnableEventLog))
                    WebDAVConfigHelper.Singleleton.SetValue("IsEnableEventLog", newIsEnableEventLog);

                if (string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("IsHideBalloon")))
                {
                    if (!string.IsNullOrEmpty(newIsHideBalloon))
                        WebDAVConfigHelper.Singleleton.SetValue("IsHideBalloon", newIsHideBalloon);
                }
                else if (!string.IsNullOrEmpty(WebDAVConfigHelper.Singleleton.GetValue("IsHideBalloon")) && !string.IsNullOrEmpty(newIsHideBalloon) &&
                         WebDAVConfigHelper.Singleleton.GetValue("IsHideBalloon") != newIsHideBalloon)
                {
                    WebDAVConfigHelper.Singleleton.SetValue("IsHideBalloon", newIsHideBalloon);
                }
            }

            // The legacy file is moved to the first unused name made by appending 0 to 9999 to the
            // new name. For example, if OldSettings.bin0 already exists, the file becomes
            // OldSettings.bin1. If all 10000 names are taken, it stays where it is. Directory.Move
            // also moves a single file.
            var oldDataBasePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                  @"\WellaNo\WebDAVcache\Settings.bin";
            var newDataBasePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                  @"\WellaNo\WebDAVcache\OldSettings.bin";
            if (File.Exists(oldDataBasePath))
                for (var i = 0; i < 10000; i++)
                    if (!File.Exists(newDataBasePath + i))
                    {
                        Directory.Move(oldDataBasePath, newDataBasePath + i);
                        break;
                    }

            var oldWindowsServiceDataBase = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                            @"\WellaNo\DriveMappingHelper\DriveMappingHelp.bin";
            var newWindowsServiceDataBase = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                            @"\WellaNo\DriveMappingHelper\OldDriveMappingHelp.bin";
            if (File.Exists(oldWindowsServiceDataBase))
                for (var i = 0; i < 10000; i++)
                    if (!File.Exists(newWindowsServiceDataBase + i))
                    {
                        Directory.Move(oldWindowsServiceDataBase, newWindowsServiceDataBase + i);
                        break;
                    }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Attached to Closing in the constructor; it reads the desktop application lifetime but
    /// neither cancels the close nor changes the lifetime.
    /// </summary>
    private void w_Closing(object? sender, WindowClosingEventArgs e)
    {
        var lifetime = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
    }
}
