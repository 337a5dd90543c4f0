/*
 * Logs a user in through the shared API utility and reports the outcome through OnLoginStatus.
 */
using TALRORO.WindowsPhoneDataEntities.MOD;

namespace CommonRemoteControl
{
    using System;

    public class LoginModel
    {
        public Action<bool, string> OnLoginStatus;

        public LoginModel()
        {

        }

        public void Login(string username, string password)
        {
            // The outcome arrives in this callback. Success passes true with an empty message,
            // failure passes false with the server's description, and nothing is reported when
            // OnLoginStatus is null.
            TALRORO.APILibrary.APIUtil.Instance.ThreadAPILogon(username, password, false, (r) =>
            {
                if (r.Result)
                {
                    if (OnLoginStatus != null)
                    {
                        OnLoginStatus(true, "");
                    }
                }
                else
                {
                    if (OnLoginStatus != null)
                    {
                        OnLoginStatus(false, r.Description);
                    }
                }
            });
            
        }
    }
}
