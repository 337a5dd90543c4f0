using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using TALRORO.Common;
using TALRORO.Common.APIUtil;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;

namespace TALRORO.APILibrary.API
{
    /// <summary>
    /// One call of the cloud API. A subclass builds the URL in SendRequestToServer (from
    /// GetBaseUrlWithSessionID and its own parameters) and calls BeginSendRequest; the reply is read
    /// on a pool thread into mapResults (its "&gt;RETURN_KEY=value&lt;" lines), then
    /// EndRequestToServer gets fRet (Result false when the server could not be reached) and hands
    /// a FuncResult&lt;T&gt; to ActionCallback.
    /// </summary>
    public abstract class APIBase<T>
    {
        private static readonly HttpClient _client = new HttpClient(new HttpClientHandler { UseCookies = false });
        private static readonly Regex _valueReg = new Regex(">[\\s]*(RETURN_\\w+)[\\s]*=[\\s]*(.*)<", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        /// <summary>Called once with the parsed result of the request.</summary>
        public Action<FuncResult<T>> ActionCallback;

        /// <summary>Cancels a request in flight.</summary>
        public CancellationToken ReqCancellation { get; set; } = CancellationToken.None;

        /// <summary>The reply's values by key (RETURN_STATUS, RETURN_OBJNAME_1, ...), keys in any case.</summary>
        protected Dictionary<string, string> mapResults = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private ICustomers _currentUser;

        /// <summary>The customer the call is made for; by default the signed-in one. The SesID of one set for this call, when set, is the session sent.</summary>
        public ICustomers CurrentUser
        {
            get { return _currentUser ?? WellaNoSystem.Instance.Customer; }
            set { _currentUser = value; }
        }

        public abstract void SendRequestToServer();

        protected abstract void EndRequestToServer(FuncResult<bool> fRet);

        /// <summary>Fills fres from mapResults after a status 0; the base marks it successful.</summary>
        protected virtual void GetValueFromServer(FuncResult<T> fres)
        {
            fres.Result = true;
            fres.status = 0;
        }

        /// <summary>The stream the reply is read from; a subclass may unpack it.</summary>
        protected virtual Stream GetCustStream(Stream resStream)
        {
            return resStream;
        }

        /// <summary>
        /// host + apiPath + "?sesID=..." (the session of WellaNoSystem); withSrcID adds the
        /// application's source id. Further parameters are joined with "&amp;".
        /// </summary>
        protected string GetBaseUrlWithSessionID(string apiPath, bool withSrcID = true)
        {
            return GetBaseUrlWithoutSessionID(apiPath, false) + "sesID=" + Uri.EscapeDataString(SessionID ?? "") + SrcIDParam(withSrcID);
        }

        /// <summary>The same URL as GetBaseUrlWithSessionID.</summary>
        protected string GetUrlWithSessionID(string apiPath, bool withSrcID = true)
        {
            return GetBaseUrlWithSessionID(apiPath, withSrcID);
        }

        /// <summary>host + apiPath + "?", then the source id when withSrcID is set.</summary>
        protected string GetBaseUrlWithoutSessionID(string apiPath, bool withSrcID = true)
        {
            string url = WellaNoSystem.Instance.UrlBase + apiPath + (apiPath.Contains("?") ? "&" : "?");
            return withSrcID ? url + SrcIDParam(true).TrimStart('&') : url;
        }

        private string SessionID
        {
            get
            {
                string sesID = _currentUser?.SesID;
                return string.IsNullOrEmpty(sesID) ? WellaNoSystem.Instance.SessionID : sesID;
            }
        }

        private static string SrcIDParam(bool withSrcID)
        {
            string srcID = WellaNoSystem.Instance.SrcID;
            return withSrcID && !string.IsNullOrEmpty(srcID) ? "&srcID=" + Uri.EscapeDataString(srcID) : "";
        }

        /// <summary>Sends a GET (or, with postData, a form POST) on a pool thread; EndRequestToServer runs there when the reply is in.</summary>
        protected void BeginSendRequest(string url, string postData = "")
        {
            HttpContent content = string.IsNullOrEmpty(postData) ? null : new StringContent(postData, Encoding.UTF8, "application/x-www-form-urlencoded");
            BeginSendRequest(url, content);
        }

        /// <summary>Sends content as a POST body (a GET when content is null).</summary>
        protected void BeginSendRequest(string url, HttpContent content)
        {
            Task.Run(() => SendRequest(url, content));
        }

        private void SendRequest(string url, HttpContent content)
        {
            FuncResult<bool> fRet = new FuncResult<bool>();
            try
            {
                using (HttpRequestMessage req = new HttpRequestMessage(content == null ? HttpMethod.Get : HttpMethod.Post, url))
                {
                    req.Content = content;
                    req.Headers.TryAddWithoutValidation("User-Agent", APIConfigBase.UserAgent);
                    req.Headers.TryAddWithoutValidation("x-os", Uri.EscapeDataString(RuntimeInformation.OSDescription));
                    req.Headers.TryAddWithoutValidation("x-dotnetversion", APIConfig.XDotNetVersion);
                    using (HttpResponseMessage resp = _client.Send(req, HttpCompletionOption.ResponseHeadersRead, ReqCancellation))
                    {
                        if (!resp.IsSuccessStatusCode)
                        {
                            fRet.Result = false;
                            fRet.status = (int)resp.StatusCode;
                            fRet.Description = DictUtil.GetResource("API.Network.Error");
                            LogUtil.LogError("API " + UrlForLog(url) + " HTTP " + (int)resp.StatusCode);
                        }
                        else
                        {
                            using (Stream stream = GetCustStream(resp.Content.ReadAsStream(ReqCancellation)))
                            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                            {
                                mapResults = ParseResults(reader.ReadToEnd());
                            }
                            fRet.Result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                fRet.Result = false;
                fRet.Description = DictUtil.GetResource("API.Network.Error");
                LogUtil.LogError("API " + UrlForLog(url) + ": " + ex.Message);
            }
            try
            {
                EndRequestToServer(fRet);
            }
            catch (Exception ex)
            {
                // A reply that lacks a value a subclass reads gets no callback.
                LogUtil.LogError("API " + UrlForLog(url) + " reply: " + ex);
            }
        }

        /// <summary>The RETURN_* values of a reply; a later line with the same key wins.</summary>
        protected static Dictionary<string, string> ParseResults(string content)
        {
            Dictionary<string, string> results = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!string.IsNullOrEmpty(content))
            {
                foreach (Match m in _valueReg.Matches(content))
                {
                    results[m.Groups[1].Value.ToUpperInvariant()] = m.Groups[2].Value.TrimEnd('\r');
                }
            }
            return results;
        }

        private static string UrlForLog(string url)
        {
            return url == null ? null : url.Split('?')[0];
        }

        /// <summary>
        /// The usual ending: status 0 fills the result through GetValueFromServer; status 1 is "not
        /// logged on"; another status takes its text from statusDescriptions, else the reply's
        /// RETURN_STATUSDESCR, else the generic error.
        /// </summary>
        protected void endRequestToServer(FuncResult<bool> fRet, Dictionary<string, string> statusDescriptions = null)
        {
            FuncResult<T> fres = new FuncResult<T>();
            if (fRet.Result)
            {
                string status;
                if (mapResults.TryGetValue("RETURN_STATUS", out status))
                {
                    fres.status = StringUtil.StrToInt(status, -1);
                    fRet.status = fres.status;
                    if (status == "0")
                    {
                        GetValueFromServer(fres);
                    }
                    else
                    {
                        fres.Result = false;
                        string descr;
                        if (statusDescriptions != null && statusDescriptions.TryGetValue(status, out descr))
                        {
                            fres.Description = descr;
                        }
                        else if (status == "1")
                        {
                            fres.Description = DictUtil.GetResource("API.NotLogOn");
                        }
                        else if (mapResults.TryGetValue("RETURN_STATUSDESCR", out descr) && !string.IsNullOrEmpty(descr))
                        {
                            fres.Description = descr;
                        }
                        else
                        {
                            fres.Description = DictUtil.GetResource("API.Error");
                        }
                    }
                }
                else
                {
                    fres.Result = false;
                    fres.Description = DictUtil.GetResource("API.ServerUnknowError");
                }
            }
            else
            {
                fres.Result = false;
                fres.status = fRet.status;
                fres.Description = fRet.Description;
            }
            ActionCallback?.Invoke(fres);
        }
    }
}
