using System;

namespace TALRORO.Common.Enums
{
    /// <summary>Which password of the account a password call is about: the log-on password, or the one set for an account made through single sign-on (Apple, Google).</summary>
    public enum EnumPasswordType
    {
        Account = 0,
        SSO = 1,
    }
}
