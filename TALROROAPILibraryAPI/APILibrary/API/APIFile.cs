using System;
using System.Collections.Generic;
using TALRORO.APILibrary.MOD;
using TALRORO.Common.Util;
using TALRORO.WindowsPhoneDataEntities.MOD;

namespace TALRORO.APILibrary.API
{
    /// <summary>
    /// Creates the folder folderName under item.ObjPath (with item's caption and description).
    /// Status 2: a folder of that name is already there; 3: the parent does not exist.
    /// </summary>
    public class APINewEditFolder : APIBase<bool>
    {
        private readonly ObjItemBase _item;
        private readonly string _folderName;

        public APINewEditFolder(ObjItemBase item, string folderName)
        {
            _item = item;
            _folderName = folderName;
        }

        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithSessionID(APIURLsPool.API_NewEditFolder);
            BeginSendRequest(url + "&parentPath=" + UriUtil.EscapeDataString(_item.ObjPath) + "&folderName=" + UriUtil.EscapeDataString(_folderName)
                + "&caption=" + UriUtil.EscapeDataString(_item.ObjCaption) + "&descr=" + UriUtil.EscapeDataString(_item.ObjDescr), "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            endRequestToServer(fRet, new Dictionary<string, string> { { "3", DictUtil.GetResource("API.FolderList_NullParent") } });
        }

        protected override void GetValueFromServer(FuncResult<bool> fres)
        {
            base.GetValueFromServer(fres);
            fres.ObjValue = true;
        }
    }

    /// <summary>Renames the folder item.ObjPath to newName. Status 2: the name is taken; 3: the folder does not exist.</summary>
    public class APIRenameFolder : APIBase<bool>
    {
        private readonly ObjItemBase _item;
        private readonly string _newName;

        public APIRenameFolder(ObjItemBase item, string newName)
        {
            _item = item;
            _newName = newName;
        }

        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithSessionID(APIURLsPool.API_RenameFolder);
            BeginSendRequest(url + "&folderPath=" + UriUtil.EscapeDataString(_item.ObjPath) + "&newName=" + UriUtil.EscapeDataString(_newName), "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            endRequestToServer(fRet, new Dictionary<string, string> { { "3", DictUtil.GetResource("API.Folder_NotFind") } });
        }

        protected override void GetValueFromServer(FuncResult<bool> fres)
        {
            base.GetValueFromServer(fres);
            fres.ObjValue = true;
        }
    }

    /// <summary>Renames the file item.ObjPath to newName, stamping item.ModifyTime; overwrite "true" replaces a file of that name.</summary>
    public class APINewEditFile : APIBase<bool>
    {
        private readonly ObjItemBase _item;
        private readonly string _newName;
        private readonly string _overwrite;

        public APINewEditFile(ObjItemBase item, string newName, string overwrite)
        {
            _item = item;
            _newName = newName;
            _overwrite = overwrite;
        }

        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithSessionID(APIURLsPool.API_NewEditFile);
            BeginSendRequest(url + "&filePath=" + UriUtil.EscapeDataString(_item.ObjPath) + "&newName=" + UriUtil.EscapeDataString(_newName)
                + "&modifyTime=" + UriUtil.EscapeDataString(StringUtil.DateToUTCStringFull(_item.ModifyTime)) + "&overwrite=" + UriUtil.EscapeDataString(_overwrite), "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            endRequestToServer(fRet, new Dictionary<string, string> { { "3", DictUtil.GetResource("API.File_NotFind") } });
        }

        protected override void GetValueFromServer(FuncResult<bool> fres)
        {
            base.GetValueFromServer(fres);
            fres.ObjValue = true;
        }
    }

    /// <summary>
    /// Copies (or, with isMove, moves) the file filePath or the folder folderPath into
    /// destFolderPath; overwrite is "all" or "No".
    /// </summary>
    public class APICopy : APIBase<bool>
    {
        private readonly string _filePath;
        private readonly string _folderPath;
        private readonly string _destFolderPath;
        private readonly bool _isMove;
        private readonly string _overwrite;

        public APICopy(string filePath, string folderPath, string destFolderPath, bool isMove, string overwrite = "all")
        {
            _filePath = filePath;
            _folderPath = folderPath;
            _destFolderPath = destFolderPath;
            _isMove = isMove;
            _overwrite = overwrite;
        }

        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithSessionID(APIURLsPool.API_Copy);
            BeginSendRequest(url + "&filePath=" + UriUtil.EscapeDataString(_filePath) + "&folderPath=" + UriUtil.EscapeDataString(_folderPath)
                + "&destFolderPath=" + UriUtil.EscapeDataString(_destFolderPath) + "&isMove=" + _isMove.ToString().ToLower()
                + "&overwrite=" + UriUtil.EscapeDataString(_overwrite), "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            endRequestToServer(fRet, new Dictionary<string, string> { { "3", DictUtil.GetResource("API.FileNotExist") } });
        }

        protected override void GetValueFromServer(FuncResult<bool> fres)
        {
            base.GetValueFromServer(fres);
            fres.ObjValue = true;
        }
    }

    /// <summary>
    /// Locks or unlocks (action "lock"/"unlock") the file objPath; returns the lock. Status 1 is
    /// not "not logged on" here but a duplicated edit, 3 the expired session, 4 a lock by
    /// someone else, 5 a path that is not there.
    /// </summary>
    public class APIEditLockPathList : APIBase<LockItemInfo>
    {
        private readonly string _action;
        private readonly string _objPath;
        private readonly string _lockType;
        private readonly string _lockScope;
        private readonly int _timeoutInSec;
        private readonly string _share;
        private readonly string _permission;
        private readonly string _returnLockInfo;

        public APIEditLockPathList(string action, string objPath, string lockType, string lockScope, int timeoutInSec, string share, string permission, string returnLockInfo)
        {
            _action = action;
            _objPath = objPath;
            _lockType = lockType;
            _lockScope = lockScope;
            _timeoutInSec = timeoutInSec;
            _share = share;
            _permission = permission;
            _returnLockInfo = returnLockInfo;
        }

        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithSessionID(APIURLsPool.API_EditLockPathList);
            BeginSendRequest(url + "&action=" + UriUtil.EscapeDataString(_action) + "&objPath=" + UriUtil.EscapeDataString(_objPath)
                + "&lockType=" + UriUtil.EscapeDataString(_lockType) + "&lockScope=" + UriUtil.EscapeDataString(_lockScope)
                + "&timeout=" + _timeoutInSec + "&share=" + UriUtil.EscapeDataString(_share) + "&permission=" + UriUtil.EscapeDataString(_permission)
                + "&returnLockInfo=" + UriUtil.EscapeDataString(_returnLockInfo), "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            endRequestToServer(fRet, new Dictionary<string, string>
            {
                { "1", "Failed. The file is not locked because of duplicated editing." },
                { "3", DictUtil.GetResource("API.NotLogOn") },
                { "5", DictUtil.GetResource("API.File_NotFind") },
            });
        }

        protected override void GetValueFromServer(FuncResult<LockItemInfo> fres)
        {
            base.GetValueFromServer(fres);
            string value;
            LockItemInfo info = new LockItemInfo();
            info.ObjName = mapResults.TryGetValue("RETURN_OBJNAME", out value) ? value : "";
            info.ObjPath = mapResults.TryGetValue("RETURN_OBJPATH", out value) ? value : _objPath;
            info.ObjOwner = mapResults.TryGetValue("RETURN_OBJOWNER", out value) ? value : "";
            info.ObjOwnerName = mapResults.TryGetValue("RETURN_OBJOWNERNAME", out value) ? value : "";
            info.ObjLockedBy = mapResults.TryGetValue("RETURN_OBJLOCKEDBY", out value) ? value : "";
            info.ObjLockTime = StringUtil.UTCStringFullToDate(mapResults.TryGetValue("RETURN_OBJLOCKTIME", out value) ? value : "");
            info.ObjExpirationTime = StringUtil.UTCStringFullToDate(mapResults.TryGetValue("RETURN_OBJEXPIREATIONTIME", out value) ? value : "");
            info.ObjType = mapResults.TryGetValue("RETURN_OBJTYPE", out value) ? value : "";
            info.ObjLockType = mapResults.TryGetValue("RETURN_OBJLOCKTYPE", out value) ? value : _lockType;
            info.ObjLockScope = mapResults.TryGetValue("RETURN_OBJLOCKSCROPE", out value) ? value : _lockScope;
            fres.ObjValue = info;
        }
    }

    /// <summary>The newest drive-client release of a channel ("stable" or "latest").</summary>
    public class API_UpdateWebDAV : APIBase<WebDAVUpdateModel>
    {
        private readonly string _version;

        public API_UpdateWebDAV(string version)
        {
            _version = version;
        }

        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithSessionID(APIURLsPool.API_UpdateWebDAV);
            BeginSendRequest(url + "&version=" + UriUtil.EscapeDataString(_version), "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            endRequestToServer(fRet);
        }

        protected override void GetValueFromServer(FuncResult<WebDAVUpdateModel> fres)
        {
            base.GetValueFromServer(fres);
            string version, url;
            mapResults.TryGetValue("RETURN_VERSION", out version);
            mapResults.TryGetValue("RETURN_DOWNLOADURL", out url);
            fres.ObjValue = new WebDAVUpdateModel { Version = version, DownloadUrl = url };
        }
    }

    /// <summary>
    /// The newest release of a product (the remote-control client). After the callback the
    /// public fields hold the server's version, its download URL and whether it updates itself.
    /// </summary>
    public class APICheckVersion : APIBase<bool>
    {
        private readonly string _productName;
        private readonly string _currentVersion;

        public bool autoUpdate;
        public string newVersion;
        public string newVersionDFUrl;

        public APICheckVersion(string productName, string currentVersion)
        {
            _productName = productName;
            _currentVersion = currentVersion;
        }

        public override void SendRequestToServer()
        {
            string url = GetBaseUrlWithoutSessionID(APIURLsPool.API_CheckVersion);
            BeginSendRequest(url + "&product=" + UriUtil.EscapeDataString(_productName) + "&version=" + UriUtil.EscapeDataString(_currentVersion), "");
        }

        protected override void EndRequestToServer(FuncResult<bool> fRet)
        {
            endRequestToServer(fRet);
        }

        protected override void GetValueFromServer(FuncResult<bool> fres)
        {
            base.GetValueFromServer(fres);
            string value;
            newVersion = mapResults.TryGetValue("RETURN_VERSION", out value) ? value : "";
            newVersionDFUrl = mapResults.TryGetValue("RETURN_DOWNLOADURL", out value) ? value : "";
            autoUpdate = StringUtil.StrToBool(mapResults.TryGetValue("RETURN_AUTOUPDATE", out value) ? value : "");
            fres.ObjValue = true;
        }
    }
}
