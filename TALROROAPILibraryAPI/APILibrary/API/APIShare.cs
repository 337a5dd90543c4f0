using System;
using System.Collections.Generic;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;

namespace TALRORO.APILibrary.API
{
    /// <summary>
    /// Makes a quick link (a share with a password) to the file or folder path; the path comes
    /// URL-encoded from the caller. ObjValue holds the share's ID, password and ShareURL.
    /// Status 2: the path does not exist.
    /// </summary>
    public class APICreateALink : APIBase<ShareListDetail>
    {
        private readonly string _path;

        public APICreateALink(string path)
        {
            _path = path;
        }

        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithSessionID(APIURLsPool.API_CreateALink);
            BeginSendRequest(url + "&path=" + _path, "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            endRequestToServer(fRet, new Dictionary<string, string> { { "2", DictUtil.GetResource("API.FileNotExist") } });
        }

        protected override void GetValueFromServer(FuncResult<ShareListDetail> fres)
        {
            base.GetValueFromServer(fres);
            fres.ObjValue = APIGetShareMoreInfo.ReadShare(mapResults);
        }
    }

    /// <summary>
    /// Makes the folder path a file drop box (others upload into it through its link); ObjValue is
    /// the link. Status 2: the folder does not exist.
    /// </summary>
    public class APICreateFileDropBox : APIBase<string>
    {
        private readonly string _path;

        public APICreateFileDropBox(string path)
        {
            _path = path;
        }

        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithSessionID(APIURLsPool.API_CreateDropBox);
            BeginSendRequest(url + "&path=" + UriUtil.EscapeDataString(_path), "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            endRequestToServer(fRet, new Dictionary<string, string> { { "2", DictUtil.GetResource("API.Folder_NotFind") } });
        }

        protected override void GetValueFromServer(FuncResult<string> fres)
        {
            base.GetValueFromServer(fres);
            string url;
            mapResults.TryGetValue("RETURN_DROPBOXURL", out url);
            fres.ObjValue = url;
        }
    }

    /// <summary>
    /// Saves a share (ShareID 0 makes a new one) of detail.ObjPath with its users, permission and
    /// options. ObjPath, ShareName, ShareDescr, Filters and ExpirationDate come URL-encoded from
    /// the caller. ObjValue is the share's ID. Status 2: the path does not exist.
    /// </summary>
    public class APIEditShare : APIBase<int>
    {
        private readonly ShareListDetail _detail;

        public APIEditShare(ShareListDetail detail)
        {
            _detail = detail;
        }

        public override void SendRequestToServer()
        {
            ShareListDetail d = _detail;
            string url = GetBaseUrlWithSessionID(APIURLsPool.API_EditShare)
                + "&shareID=" + d.ShareID + "&objPath=" + d.ObjPath + "&objID=" + d.ObjID + "&shareName=" + d.ShareName + "&shareDescr=" + d.ShareDescr
                + "&sharePassword=" + UriUtil.EscapeDataString(d.SharePassword) + "&users=" + UriUtil.EscapeDataString(d.toUsers)
                + "&permissionID=" + d.permissionID.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&filters=" + d.Filters
                + "&expirationDate=" + d.ExpirationDate + "&shareChgNotification=" + d.ShareChgNotification + "&reShare=" + d.ReShare
                + "&disableComment=" + UriUtil.EscapeDataString(d.DisableComment) + "&saveAccessLog=" + UriUtil.EscapeDataString(d.SaveAccessLog)
                + "&searchable=" + UriUtil.EscapeDataString(d.searchAble) + "&catID=" + d.catID + "&subCatID=" + d.subCatID
                + "&pricePerFile=" + d.priceperfile.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + "&parentShareID=" + d.ParentShareID + "&customerID=" + d.CustomerID;
            BeginSendRequest(url, "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            endRequestToServer(fRet, new Dictionary<string, string> { { "2", DictUtil.GetResource("API.FileNotExist") } });
        }

        protected override void GetValueFromServer(FuncResult<int> fres)
        {
            base.GetValueFromServer(fres);
            string id;
            mapResults.TryGetValue("RETURN_SHAREID", out id);
            fres.ObjValue = StringUtil.StrToInt(id);
        }
    }

    /// <summary>
    /// One share the signed-in user made or received, with the path it shares. objPath, shareName
    /// and users, when not empty, must match it too. Status 2: no such share.
    /// </summary>
    public class APIGetShareMoreInfo : APIBase<ShareListDetail>
    {
        private readonly long _shareID;
        private readonly string _objPath;
        private readonly string _shareName;
        private readonly string _users;

        public APIGetShareMoreInfo(long shareID, string objPath, string shareName, string users)
        {
            _shareID = shareID;
            _objPath = objPath;
            _shareName = shareName;
            _users = users;
        }

        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithSessionID(APIURLsPool.API_GetShareMoreInfo);
            BeginSendRequest(url + "&shareID=" + _shareID + "&objPath=" + UriUtil.EscapeDataString(_objPath)
                + "&shareName=" + UriUtil.EscapeDataString(_shareName) + "&users=" + UriUtil.EscapeDataString(_users), "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            endRequestToServer(fRet);
        }

        protected override void GetValueFromServer(FuncResult<ShareListDetail> fres)
        {
            base.GetValueFromServer(fres);
            fres.ObjValue = ReadShare(mapResults);
        }

        /// <summary>The share of a reply (its unnumbered RETURN_SHARE* keys); a missing key leaves its default.</summary>
        internal static ShareListDetail ReadShare(Dictionary<string, string> values)
        {
            Func<string, string> get = key => values.TryGetValue("RETURN_" + key, out string v) ? v : "";
            ShareListDetail sld = new ShareListDetail();
            sld.ShareID = StringUtil.StrToLong(get("SHAREID"));
            sld.ShareName = get("SHARENAME");
            sld.ShareDescr = get("SHAREDESCR");
            sld.SharePassword = get("SHAREPASSWORD");
            sld.toUsers = get("USERS");
            sld.ObjID = StringUtil.StrToLong(get("OBJID"));
            sld.ObjType = StringUtil.StrToInt(get("OBJTYPEID"));
            sld.ObjPath = get("OBJPATH");
            sld.permissionID = StringUtil.StrToDouble(get("PERMISSIONID"));
            sld.CreatorID = StringUtil.StrToLong(get("CREATORID"));
            sld.CustomerID = StringUtil.StrToLong(get("CUSTOMERID"));
            sld.ExpirationDate = get("EXPIRATIONDATE");
            sld.ShareURL = get("SHAREURL");
            return sld;
        }
    }
}
