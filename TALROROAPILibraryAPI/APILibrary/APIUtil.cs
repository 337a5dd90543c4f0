using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TALRORO.APILibrary.API;
using TALRORO.APILibrary.MOD;
using TALRORO.Common;
using TALRORO.Common.APIUtil;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;

namespace TALRORO.APILibrary
{
    /// <summary>
    /// The account and device calls of the remote-control client, and the share calls of the
    /// drive client, over the API classes. A call with a callback returns at once and calls back
    /// on a pool thread; the others wait for the reply. A log-on's status is the server's:
    /// 0 signed in, 69 signed in but the device check (Customer.URL) is due, -3 the server could
    /// not be reached; other failures carry the server's description.
    /// </summary>
    public class APIUtil : Singleton<APIUtil>
    {
        private const int WaitTimeout = 15000;

        /// <summary>The device the log-on is made from.</summary>
        public string _deviceID = UACCheckUtil.GetMachineDeviceID("WIN_EVROVIA_");

        /// <summary>Logs on; a success sets the session and the customer of WellaNoSystem.</summary>
        public void APILogon(string username, string password, bool relogon, Action<FuncResult<bool>> callback)
        {
            APILogon api = new APILogon(username, password, _deviceID, relogon);
            api.ActionCallback = r =>
            {
                if (r.Result)
                {
                    ICustomers cust = r.ObjValue;
                    WellaNoSystem.Instance.SessionID = cust.SesID;
                    WellaNoSystem.Instance.username = username;
                    WellaNoSystem.Instance.password = password;
                    WellaNoSystem.Instance.NeedAuthentication = r.status == 69;
                    if (r.status == 69)
                    {
                        cust.URL = WellaNoSystem.Instance.UrlBase + "/secure/mobiletfactorauthentication.aspx?sesID=" + UriUtil.EscapeDataString(cust.SesID)
                            + "&DeviceID=" + UriUtil.EscapeDataString(_deviceID) + "&DeviceName=" + UriUtil.EscapeDataString(WellaNoSystem.Instance.DeviceName)
                            + "&ClientType=" + UriUtil.EscapeDataString(APIConfigBase.UserAgent) + "&UserAgent=" + UriUtil.EscapeDataString(APIConfigBase.UserAgent + APIConfigBase.UserAgentVersion);
                    }
                    WellaNoSystem.Instance.Customer = cust;
                }
                callback?.Invoke(new FuncResult<bool> { Result = r.Result, status = r.status, Description = r.Description, ObjValue = r.Result });
            };
            api.SendRequestToServer();
        }

        /// <summary>APILogon from a pool thread.</summary>
        public void ThreadAPILogon(string username, string password, bool relogon, Action<FuncResult<bool>> callback)
        {
            Task.Run(() => APILogon(username, password, relogon, callback));
        }

        /// <summary>Creates an account; on success Description says whether it must be activated first (see APISignup).</summary>
        public void APISignUpNewUser(string username, string password, string email, string secureKey, string uniqueID, Action<FuncResult<bool>> callback)
        {
            Send(new APISignup(username, password, email, secureKey, uniqueID), callback);
        }

        public void APILogOff(Action<FuncResult<bool>> callback)
        {
            Send(new APILogOff(), callback);
        }

        /// <summary>Refreshes WellaNoSystem.Instance.Customer from the server.</summary>
        public void APIGetCustomerInfo(Action<FuncResult<bool>> callback)
        {
            Send(new APIGetCustomerInfo(), callback);
        }

        public void APIGetAccountBalance(Action<FuncResult<AccountBalance>> callback)
        {
            Send(new APIGetAccountBalance(true), callback);
        }

        /// <summary>The access code of this device, from a pool thread.</summary>
        public void ThreadAPIGetDeviceAuthCode(string deviceID, string deviceName, string userCode, string userPass, Action<FuncResult<DeviceAuthCodeInfo>> callback)
        {
            Task.Run(() => Send(new APIGetDeviceAuthCode(deviceID, deviceName, userCode, userPass), callback));
        }

        /// <summary>The members of the group account of the session sessionID.</summary>
        public FuncResult<List<GroupMemberInfo>> APIGetGroupMemberList(string sessionID)
        {
            return Wait(new APIGetGroupMembers(sessionID));
        }

        /// <summary>A share the user made or received, with the path it shares; empty filters are left out.</summary>
        public FuncResult<ShareListDetail> APIGetShareMoreInfo(long shareID, string objPath, string shareName, string users)
        {
            return Wait(new APIGetShareMoreInfo(shareID, objPath, shareName, users));
        }

        private static void Send<T>(APIBase<T> api, Action<FuncResult<T>> callback)
        {
            api.ActionCallback = callback;
            api.SendRequestToServer();
        }

        /// <summary>Runs api and waits for its result; no answer in time gives a failed result.</summary>
        private static FuncResult<T> Wait<T>(APIBase<T> api)
        {
            FuncResult<T> result = null;
            ManualResetEvent mre = new ManualResetEvent(false);
            api.ActionCallback = r =>
            {
                result = r;
                mre.Set();
            };
            api.SendRequestToServer();
            mre.WaitOne(WaitTimeout);
            return result ?? new FuncResult<T> { Result = false, status = -3, Description = DictUtil.GetResource("API.Network.Error") };
        }
    }
}
