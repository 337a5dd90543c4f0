using System;

namespace TALRORO.APILibrary.API
{
    /// <summary>
    /// The paths of the cloud API's pages, relative to the host (WellaNoSystem.Instance.UrlBase).
    /// </summary>
    public static class APIURLsPool
    {
        // Account
        public const string API_Logon = "/api/secure/apilogon.aspx";
        public const string API_GetCustomerInfo = "/api/secure/customerinfo.aspx";
        public const string API_Signup = "/api/secure/signup.aspx";
        public const string API_VerifyDevice = "/api/secure/verifydevice.aspx";
        public const string API_GetAccountBalance = "/api/secure/accountbalance.aspx";
        public const string API_ChangePassword = "/api/secure/changepassword.aspx";
        public const string API_ComparePassword = "/api/secure/comparepassword.aspx";
        public const string API_UpdateAccountSecurityPassword = "/api/secure/updatesecuritypassword.aspx";
        public const string API_SendEmail = "/api/secure/sendemail.aspx";
        public const string API_GetPrivateKey = "/api/secure/getencryptkey.aspx";
        public const string API_CheckVersion = "/api/checkversion.aspx";
        public const string API_UpdateWebDAV = "/api/mapdrive/update.aspx";
        public const string API_GetDeviceAuthCode = "/api/evrovia/getdeviceauthcode.aspx";

        // Files and folders
        public const string API_GetFileFolderList = "/api/file/getfilefolderlist.aspx";
        public const string API_GetFolderDetail = "/api/file/getfolderdetail.aspx";
        public const string API_GetFileDetail = "/api/file/getfiledetail.aspx";
        public const string API_NewEditFolder = "/api/file/neweditfolder.aspx";
        public const string API_RenameFolder = "/api/file/renamefolder.aspx";
        public const string API_NewEditFile = "/api/file/neweditfile.aspx";
        public const string API_Copy = "/api/file/copy.aspx";
        public const string API_Upload = "/api/file/upload.aspx";
        public const string API_SearchFileURL = "/api/file/search.aspx";
        public const string API_GetLockPathList = "/api/file/getlockpathlist.aspx";
        public const string API_EditLockPathList = "/api/file/editlockpathlist.aspx";

        // Sharing, publishing and drop boxes
        public const string API_Publish = "/api/sharing/publish.aspx";
        public const string API_GetShareListDetail = "/api/sharing/getsharelistdetail.aspx";
        public const string API_Getsharedetails = "/api/sharing/getsharedetails.aspx";
        public const string API_CreateALink = "/api/sharing/createalink.aspx";
        public const string API_EditShare = "/api/sharing/editshare.aspx";
        public const string API_GetShareMoreInfo = "/api/sharing/getsharemoreinfo.aspx";
        public const string API_CreateDropBox = "/api/dropbox/createdropbox.aspx";
        public const string API_GetDropBoxPathList = "/api/dropbox/getdropboxpathlist.aspx";
        public const string API_Uploadtodropbox = "/api/dropbox/uploadtodropbox.aspx";

        // Contacts and groups
        public const string API_GetContactsGroupURL = "/api/contacts/getcontactgroups.aspx";
        public const string API_GetContactsURL = "/api/contacts/getcontacts.aspx";
        public const string API_GetGroupMemberListURL = "/api/group/getgroupmemberlist.aspx";

        // Cameras
        public const string API_GetCameraProperty = "/api/camera/getcameraproperty.aspx";
        public const string API_GetCameraLicenses = "/api/camera/getcameralicenses.aspx";
        public const string API_GetCategoryID = "/api/camera/getcategoryid.aspx";
        public const string API_GetPublishUrl = "/api/camera/getpublishurl.aspx";
    }
}
