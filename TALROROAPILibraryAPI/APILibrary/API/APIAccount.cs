using System;
using System.Collections.Generic;
using TALRORO.APILibrary.MOD;
using TALRORO.Common.Enums;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;

namespace TALRORO.APILibrary.API
{
    /// <summary>
    /// Creates an account. The reply's RETURN_NEEDCONFIRM tells whether the account must be
    /// activated from an e-mail first: on success Description is "NeedConfirm" or "NoNeedConfirm".
    /// </summary>
    public class APISignup : APIBase<bool>
    {
        private readonly string _username;
        private readonly string _password;
        private readonly string _email;
        private readonly string _secureKey;
        private readonly string _uniqueID;

        public APISignup(string username, string password, string email, string secureKey, string uniqueID)
        {
            _username = username;
            _password = password;
            _email = email;
            _secureKey = secureKey;
            _uniqueID = uniqueID;
        }

        /// <summary>A new sign-up id (index 0) and the key that proves it was made by this client (index 1).</summary>
        public static string[] GenerateSignupUniqueIDandSecureKey()
        {
            string uniqueID = Guid.NewGuid().ToString("N");
            return new[] { uniqueID, StringUtil.GetMd5HashString(uniqueID) };
        }

        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithoutSessionID(APIURLsPool.API_Signup);
            string param = $"username={UriUtil.EscapeDataString(_username)}&password={UriUtil.EscapeDataString(_password)}&email={UriUtil.EscapeDataString(_email)}"
                + $"&uniqueID={UriUtil.EscapeDataString(_uniqueID)}&secureKey={UriUtil.EscapeDataString(_secureKey)}";
            BeginSendRequest(url + "&" + param, "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            endRequestToServer(fRet);
        }

        protected override void GetValueFromServer(FuncResult<bool> fres)
        {
            base.GetValueFromServer(fres);
            string needConfirm;
            mapResults.TryGetValue("RETURN_NEEDCONFIRM", out needConfirm);
            fres.ObjValue = true;
            fres.Description = StringUtil.StrToBool(needConfirm) ? "NeedConfirm" : "NoNeedConfirm";
        }
    }

    /// <summary>
    /// Asks whether this device has passed the two-factor check of the session. Status 0: it has;
    /// 2: not yet; 1 and 3: the session or the device is not known.
    /// </summary>
    public class APIVerifyDevice : APIBase<bool>
    {
        private readonly string _sesID;
        private readonly string _deviceID;

        public APIVerifyDevice(string sesID, string deviceID)
        {
            _sesID = sesID;
            _deviceID = deviceID;
        }

        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithoutSessionID(APIURLsPool.API_VerifyDevice);
            BeginSendRequest(url + "&sesID=" + UriUtil.EscapeDataString(_sesID) + "&DeviceID=" + UriUtil.EscapeDataString(_deviceID), "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            endRequestToServer(fRet, new Dictionary<string, string> { { "2", DictUtil.GetResource("API.VerifyDeviceStatusCode2") } });
        }

        protected override void GetValueFromServer(FuncResult<bool> fres)
        {
            base.GetValueFromServer(fres);
            fres.ObjValue = true;
        }
    }

    /// <summary>The customer's cash balance, storage and download use.</summary>
    public class APIGetAccountBalance : APIBase<AccountBalance>
    {
        private readonly bool _quickset;

        public APIGetAccountBalance(bool quickset)
        {
            _quickset = quickset;
        }

        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithSessionID(APIURLsPool.API_GetAccountBalance);
            BeginSendRequest(url + "&quickset=" + _quickset.ToString().ToLower(), "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            endRequestToServer(fRet);
        }

        protected override void GetValueFromServer(FuncResult<AccountBalance> fres)
        {
            base.GetValueFromServer(fres);
            string value;
            AccountBalance balance = new AccountBalance();
            balance.CashBalance = StringUtil.StrToDouble(mapResults.TryGetValue("RETURN_CASHBALANCE", out value) ? value : "");
            balance.Maxspace = StringUtil.StrToLong(mapResults.TryGetValue("RETURN_MAXSPACE", out value) ? value : "");
            balance.FileSpaceUsed = StringUtil.StrToLong(mapResults.TryGetValue("RETURN_FILESPACEUSED", out value) ? value : "");
            balance.MaxdownloadBytes = StringUtil.StrToLong(mapResults.TryGetValue("RETURN_MAXDOWNLOADBYTES", out value) ? value : "");
            balance.UsedDownloadBtye = StringUtil.StrToLong(mapResults.TryGetValue("RETURN_USEDDOWNLOADBYTES", out value) ? value : "");
            fres.ObjValue = balance;
        }
    }

    /// <summary>Checks a password of the signed-in account. Status 0: it matches; 3: no password of that type is set.</summary>
    public class API_ComparePassword : APIBase<bool>
    {
        private readonly string _password;
        private readonly EnumPasswordType _type;

        public API_ComparePassword(string password, EnumPasswordType type)
        {
            _password = password;
            _type = type;
        }

        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithSessionID(APIURLsPool.API_ComparePassword);
            BeginSendRequest(url + "&password=" + UriUtil.EscapeDataString(_password) + "&passwordType=" + (int)_type, "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            endRequestToServer(fRet);
        }

        protected override void GetValueFromServer(FuncResult<bool> fres)
        {
            base.GetValueFromServer(fres);
            fres.ObjValue = true;
        }
    }

    /// <summary>Sets a password of the signed-in account (oldPassword may be empty when none is set yet).</summary>
    public class API_UpdateAccountSecurityPassword : APIBase<bool>
    {
        private readonly string _newPassword;
        private readonly string _oldPassword;
        private readonly EnumPasswordType _type;

        public API_UpdateAccountSecurityPassword(string newPassword, string oldPassword, EnumPasswordType type)
        {
            _newPassword = newPassword;
            _oldPassword = oldPassword;
            _type = type;
        }

        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithSessionID(APIURLsPool.API_UpdateAccountSecurityPassword);
            BeginSendRequest(url + "&newPassword=" + UriUtil.EscapeDataString(_newPassword) + "&oldPassword=" + UriUtil.EscapeDataString(_oldPassword)
                + "&passwordType=" + (int)_type, "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            endRequestToServer(fRet);
        }

        protected override void GetValueFromServer(FuncResult<bool> fres)
        {
            base.GetValueFromServer(fres);
            fres.ObjValue = true;
        }
    }

    /// <summary>Changes the log-on password of customer (Username, and the old Password) to newPassword.</summary>
    public class APIChangePassword : APIBase<bool>
    {
        private readonly string _newPassword;
        private readonly ICustomers _customer;

        public APIChangePassword(string newPassword, ICustomers customer)
        {
            _newPassword = newPassword;
            _customer = customer;
        }

        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithSessionID(APIURLsPool.API_ChangePassword);
            BeginSendRequest(url + "&username=" + UriUtil.EscapeDataString(_customer?.Username) + "&oldPassword=" + UriUtil.EscapeDataString(_customer?.Password)
                + "&newPassword=" + UriUtil.EscapeDataString(_newPassword), "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            endRequestToServer(fRet);
        }

        protected override void GetValueFromServer(FuncResult<bool> fres)
        {
            base.GetValueFromServer(fres);
            fres.ObjValue = true;
            fres.Description = DictUtil.GetResource("API.Successful");
        }
    }

    /// <summary>Sends an e-mail from the signed-in account (the log-sending page); the text goes as a form body.</summary>
    public class APISendEmail : APIBase<bool>
    {
        private readonly string _to;
        private readonly string _subject;
        private readonly string _body;
        private readonly string _source;

        public APISendEmail(string to, string subject, string body, string source)
        {
            _to = to;
            _subject = subject;
            _body = body;
            _source = source;
        }

        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithSessionID(APIURLsPool.API_SendEmail);
            string form = "to=" + UriUtil.EscapeDataString(_to) + "&subject=" + UriUtil.EscapeDataString(_subject)
                + "&body=" + UriUtil.EscapeDataString(_body) + "&source=" + UriUtil.EscapeDataString(_source);
            BeginSendRequest(url, form);
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            endRequestToServer(fRet);
        }

        protected override void GetValueFromServer(FuncResult<bool> fres)
        {
            base.GetValueFromServer(fres);
            fres.ObjValue = true;
        }
    }

    /// <summary>
    /// Logs on with a user name and password from this device (relogon: a renewal of an expired
    /// session). ObjValue is the customer of the reply, its SesID the new session. Status 69 (the
    /// device check is due; the session waits for it) is a success like 0. Status -3: the server
    /// could not be reached.
    /// </summary>
    public class APILogon : APIBase<ICustomers>
    {
        private readonly string _username;
        private readonly string _password;
        private readonly string _deviceID;
        private readonly bool _relogon;

        public APILogon(string username, string password, string deviceID, bool relogon)
        {
            _username = username;
            _password = password;
            _deviceID = deviceID;
            _relogon = relogon;
        }

        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithoutSessionID(APIURLsPool.API_Logon, false);
            BeginSendRequest(url + "username=" + UriUtil.EscapeDataString(_username) + "&password=" + UriUtil.EscapeDataString(_password)
                + "&DeviceID=" + UriUtil.EscapeDataString(_deviceID) + (_relogon ? "&relogon=true" : ""), "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            string status;
            if (!fRet.Result)
            {
                fRet.status = -3;
            }
            else if (mapResults.TryGetValue("RETURN_STATUS", out status) && status == "69")
            {
                FuncResult<ICustomers> fres = new FuncResult<ICustomers>();
                GetValueFromServer(fres);
                fres.status = 69;
                ActionCallback?.Invoke(fres);
                return;
            }
            endRequestToServer(fRet);
        }

        protected override void GetValueFromServer(FuncResult<ICustomers> fres)
        {
            base.GetValueFromServer(fres);
            Func<string, string> get = key => mapResults.TryGetValue("RETURN_" + key, out string v) ? v : "";
            Customers cust = new Customers();
            cust.SesID = get("SESSIONID");
            cust.CustomerID = StringUtil.StrToLong(get("CUSTOMERID"));
            cust.Username = string.IsNullOrEmpty(get("USERNAME")) ? _username : get("USERNAME");
            cust.Password = _password;
            cust.FirstName = get("FIRSTNAME");
            cust.LastName = get("LASTNAME");
            cust.HomePhoneNumber = get("HOMEPHONENUMBER");
            cust.UserType = get("USERTYPE");
            cust.ParentID = StringUtil.StrToLong(get("PARENTID"));
            fres.ObjValue = cust;
        }
    }

    /// <summary>
    /// The access code of this device (the ID others connect to it with), made by the server on
    /// its first call and the same after. Status -3: the server could not be reached.
    /// </summary>
    public class APIGetDeviceAuthCode : APIBase<DeviceAuthCodeInfo>
    {
        private readonly string _deviceID;
        private readonly string _deviceName;
        private readonly string _userCode;
        private readonly string _userPass;

        public APIGetDeviceAuthCode(string deviceID, string deviceName, string userCode, string userPass)
        {
            _deviceID = deviceID;
            _deviceName = deviceName;
            _userCode = userCode;
            _userPass = userPass;
        }

        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithSessionID(APIURLsPool.API_GetDeviceAuthCode);
            BeginSendRequest(url + "&DeviceID=" + UriUtil.EscapeDataString(_deviceID) + "&DeviceName=" + UriUtil.EscapeDataString(_deviceName)
                + "&UserCode=" + UriUtil.EscapeDataString(_userCode) + "&UserPass=" + UriUtil.EscapeDataString(_userPass), "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            if (!fRet.Result)
            {
                fRet.status = -3;
            }
            endRequestToServer(fRet);
        }

        protected override void GetValueFromServer(FuncResult<DeviceAuthCodeInfo> fres)
        {
            base.GetValueFromServer(fres);
            string code;
            mapResults.TryGetValue("RETURN_AUTHCODEID", out code);
            fres.ObjValue = new DeviceAuthCodeInfo { AuthCodeID = code };
        }
    }
}
