using System;
using System.IO;
using System.Threading.Tasks;
using TALRORO.APILibrary.API;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;

namespace BusinessLogic.Email
{
    /// <summary>
    /// Sends the event logs to support through the cloud API's send-mail page: the user's message,
    /// this device's ID and the UI and service logs. A "supportEmail" setting sends them to that
    /// address instead, as the drive client's event log does.
    /// </summary>
    public class SendEmail : Singleton<SendEmail>
    {
        private volatile bool _stopped;

        /// <summary>The result arrives on a pool thread; after StopSendLog it is not reported.</summary>
        public void SendEmails(string msg, string authCode, Action<bool, string> callback)
        {
            _stopped = false;
            Task.Run(async () =>
            {
                string to = DictUtil.GetValueWithDefault("supportEmail", "support@vendor.example");
                string body = msg + "\r\nDevice ID: " + authCode
                    + "\r\n------------------UI Info log-----------------------------\r\n" + await ReadLog(LogUtil.GetLogFile(0))
                    + "\r\n------------------UI Error log-----------------------------\r\n" + await ReadLog(LogUtil.GetLogFile(2))
                    + "\r\n------------------Service Info log-----------------------------\r\n" + await ReadLog(LogUtil.GetServiceLogFile(0))
                    + "\r\n------------------Service Error log-----------------------------\r\n" + await ReadLog(LogUtil.GetServiceLogFile(2));
                APISendEmail api = new APISendEmail(to, "Team Anywhere Event Log  -- " + authCode, body, "evrovia");
                api.ActionCallback += (FuncResult<bool> r) =>
                {
                    if (!_stopped)
                    {
                        callback?.Invoke(r.Result, r.Description);
                    }
                };
                api.SendRequestToServer();
            });
        }

        public void StopSendLog()
        {
            _stopped = true;
        }

        private static async Task<string> ReadLog(string file)
        {
            return string.IsNullOrEmpty(file) || !File.Exists(file) ? "" : await EventLog.GetLogTextAsync(file, 0);
        }
    }
}
