/*
 * Drives login, sign-up and log-off by running each API call on a worker task and reporting the
 * outcome through the OnLogin, OnSignUp and OnLogoff delegates, not through return values. A
 * successful login or sign-up stores the username and the encrypted password in the app config and
 * saves it. Sign-up also stores the email, which a later failed login may quote. Login keeps the
 * credentials it was given so the 30-second timer can replay them. Only a failed login with status
 * -3 while retry is still wanted starts that timer; a success or StopTimer stops it.
 */
using TALRORO.APILibrary;
using TALRORO.APILibrary.API;
using ReactiveUI;
using System;
using System.Threading.Tasks;
using TALRORO.Common.Share;
using TALRORO.Common.Util;
using TALRORO.Common;
using SharedUI.Resource;
using System.Text.RegularExpressions;
using Avalonia.Input;
using TALRORO.WindowsPhoneDataEntities.MOD;
using System.Threading;
using Avalonia.Threading;

namespace SharedUI.ViewModels;

public class LoginViewModel : ReactiveObject
{
    /// <summary>
    /// Arguments are success, message and API status; the message is empty on success and otherwise
    /// is the API description or an activation text.
    /// </summary>
    public Action<bool, string, int> OnLogin;
    public Action<bool, string> OnLogoff;
    public Action<bool, string> OnSignUp;
    private System.Timers.Timer _timer;
    /// <summary>
    /// Starts from the constructor's autoLogin flag and is cleared by the first successful login,
    /// after which a -3 failure no longer starts the timer.
    /// </summary>
    bool NeedRetryLogin = false;
    private string loginName;
    private string loginPassword;

    public LoginViewModel(bool autoLogin = false)
    {
        NeedRetryLogin = autoLogin;
        _timer = new System.Timers.Timer(30 * 1000); //retry to loging every 30 seconds.
        _timer.Elapsed += onTimedEvent;
        // AutoReset keeps the timer firing every 30 seconds until Stop is called; it is not
        // started here.
        _timer.AutoReset = true;
    }

    private void onTimedEvent(object sender, System.Timers.ElapsedEventArgs e)
    {
        Login(loginName, loginPassword);
    }

    public void StopTimer()
    {
        if (_timer != null)
        {
            _timer.Stop();
        }
    }

    /// <summary>
    /// Returns at once, and the result arrives later through OnLogin. The credentials are kept in
    /// fields first so that timer retries reuse them.
    /// </summary>
    public void Login(string username, string password)
    {
        loginName = username;
        loginPassword = password;

        Task.Run(() =>
        {
            APIUtil.Instance._deviceID = UACCheckUtil.GetMachineDeviceID("WIN_EVROVIA_");
            WellaNoSystem.Instance.NeedAuthentication = false;
            APIUtil.Instance.APILogon(username, password, false, r =>
            {
                if (r.Result)
                {
                    // Config is written before OnLogin fires, so a handler reading the config
                    // already sees the new username and password.
                    AppDataPath.Instance.Conf.PasswordCameraFTP = AppDataPath.Instance.EncryptPassword(password);
                    AppDataPath.Instance.Conf.UsernameCameraFTP = username;
                    AppDataPath.Instance.SaveConfig();
                    OnLogin?.Invoke(true, "", r.status);
                    if (_timer != null)
                    {
                        NeedRetryLogin = false;
                        _timer.Stop();
                    }
                }
                else
                {
                    String reserror = r.Description;
                    // For status 21 the API description is replaced by a resource text, which
                    // includes the stored email address when the config has one.
                    if (r.status == 21)
                    {
                        if (string.IsNullOrEmpty(AppDataPath.Instance.Conf.EmailAddress))
                        {
                            reserror = string.Format(AppResource.AccountActivatedWithNoEmail);
                        }
                        else
                        {
                            reserror = string.Format(AppResource.AccountActivated, AppDataPath.Instance.Conf.EmailAddress);
                        }
                    }
                    // Other failures only report; a retry is scheduled just for status -3 while
                    // retry is still wanted.
                    if (r.status == -3 && NeedRetryLogin)
                    {
                        _timer.Start();
                    }
                    OnLogin?.Invoke(false, reserror, r.status);
                }
            });
        });
    }

    /// <summary>
    /// Returns the message for the first empty field, username before password, or an empty string
    /// when both are filled.
    /// </summary>
    public string CheckLoginInfo(string username, string password)
    {
        if (string.IsNullOrEmpty(username)) {
            return AppResource.LoginUsername;
        } else {
            if (string.IsNullOrEmpty(password)) {
                return AppResource.LoginPassword;
            } else {
                return "";
            }
        }
    }

    /// <summary>
    /// Runs its checks in a fixed order and returns the first failure's message: empty username,
    /// email and password, a mismatch with the confirmation, then username and email format. An
    /// empty string means every check passed.
    /// </summary>
    public string CheckSignUpInfo(string username, string email, string password, string confirmPassword)
    {
        if (string.IsNullOrEmpty(username)) {
            return AppResource.UsernameNeeded;
        } else {
            if (string.IsNullOrEmpty(email)) {
                return AppResource.EmailNeeded;
            } else {
                if (string.IsNullOrEmpty(password)) {
                    return AppResource.PasswordNeeded;
                } else {
                    if(password != confirmPassword) {
                        return AppResource.PasswordNotEqualToConfirm;
                    } else {
                        // Allows only ASCII letters, digits and underscore; the * would accept an
                        // empty name, but that case was rejected above.
                        Regex regex = new Regex(@"^[a-zA-Z0-9_]*$"); //单词构成的字符串.只有字
                        if (!regex.IsMatch(username)) {
                            return AppResource.UsernameInvalid;
                        }

                        regex = new Regex(@"^\w+([\.-]?\w+)*@\w+([\.-]?\w+)*(\.\w{2,})+$"); //匹配电子邮箱.
                        if (!regex.IsMatch(email)) {
                            return AppResource.EmailInvalid;
                        }
                        // An address containing "@wellano.com" is rejected even when its format is
                        // valid.
                        if (!string.IsNullOrEmpty(Regex.Match(email, "@wellano.com").ToString())) {
                            return AppResource.EmailInvalid;
                        }
                        return "";
                    }
                }
            }
        }
    }
    public void SignUp(string username, string password, string email)
    {
        // Generated on the caller's thread before the task starts; element [1] is passed ahead of
        // element [0].
        String[] secureArray = APISignup.GenerateSignupUniqueIDandSecureKey();
        Task.Run(() =>
        {
            APIUtil.Instance.APISignUpNewUser(username, password, email, secureArray[1], secureArray[0], r =>
            {
                if (r.Result) {
                    AppDataPath.Instance.Conf.PasswordCameraFTP = AppDataPath.Instance.EncryptPassword(password);
                    AppDataPath.Instance.Conf.UsernameCameraFTP = username;
                    // This stored email is what Login later quotes in its status 21 message.
                    AppDataPath.Instance.Conf.EmailAddress = email;
                    AppDataPath.Instance.SaveConfig();
                    OnSignUp?.Invoke(true, "");
                } else {
                    OnSignUp?.Invoke(false, r.Description);
                }
            });
        });
    }

    /// <summary>
    /// Session fields and the saved password are cleared once APILogOff returns, whatever its
    /// result; OnLogoff is invoked only on failure.
    /// </summary>
    public void LogOff()
    {
        Task.Run(() =>
        {
            APIUtil.Instance.APILogOff(r =>
            {
                if (r.Result == false)
                {
                    OnLogoff(false, r.Description);
                }
            });

            WellaNoSystem.Instance.SessionID = null;
            WellaNoSystem.Instance.username = null;
            WellaNoSystem.Instance.password = null;
            WellaNoSystem.Instance.Customer = null;
            AppDataPath.Instance.Conf.PasswordCameraFTP = "";
            AppDataPath.Instance.SaveConfig();
        });
    }
}
