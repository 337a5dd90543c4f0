using System;

namespace TALRORO.WindowsPhoneDataEntities.MOD
{
    /// <summary>One share of the share list.</summary>
    public class ShareListDetail
    {
        public long ShareID { get; set; }
        public string ShareName { get; set; }
        public string ShareDescr { get; set; }
        public string SharePassword { get; set; }
        public int Visitnum { get; set; }
        public DateTime createTime { get; set; }
        public DateTime modifyTime { get; set; }
        public string toUsers { get; set; }
        public int catID { get; set; }
        public int subCatID { get; set; }
        public double priceperfile { get; set; }
        public string searchAble { get; set; }
        public long ObjID { get; set; }
        public int ObjType { get; set; }
        /// <summary>The permission level (e.g. 6.5).</summary>
        public double permissionID { get; set; }
        public long accessTimes { get; set; }
        public string ObjPath { get; set; }
        public string ShareStatus { get; set; }
        public long ShareChgNotification { get; set; }
        public string Filters { get; set; }
        public long ReShare { get; set; }
        public long CreatorID { get; set; }
        public long CustomerID { get; set; }
        public string DisableComment { get; set; }
        public string ExpirationDate { get; set; }
        public bool IsExpirationDate { get; set; }
        public string SaveAccessLog { get; set; }
        public long ParentShareID { get; set; }
        /// <summary>The link of the share, when the server made one.</summary>
        public string ShareURL { get; set; }
    }

    /// <summary>The settings of one share.</summary>
    public class Sharedetails
    {
        public string ShareName { get; set; }
        public string ShareDescr { get; set; }
        public string SharePassword { get; set; }
        public string Searchable { get; set; }
        public string Users { get; set; }
        public string CatID { get; set; }
        public string SubCatID { get; set; }
        public long PricePerFile { get; set; }
        public string FolderID { get; set; }
        public long PermissionID { get; set; }
        public string isShareToAllMembers { get; set; }
        public string FolderPath { get; set; }
        public bool SendChgNotification { get; set; }
        public string Enablecomment { get; set; }
    }

    /// <summary>A drop box (a folder others can upload into).</summary>
    public class DropBoxPathInfo
    {
        public string DropBoxID { get; set; }
        public string DropBoxName { get; set; }
        public string DropBoxPath { get; set; }
        public string DropBoxCaption { get; set; }
        public string DropBoxDescription { get; set; }
        public DateTime DropBoxCreateTime { get; set; }
        public DateTime DropBoxModifyTime { get; set; }
        public int DropBoxSubFoldersCount { get; set; }
        public int DrobBoxSubFilesCount { get; set; }
        public string DrobBoxPassword { get; set; }
        public bool DrobBoxIsNotify { get; set; }
        public bool DropBoxIsEmail { get; set; }
        public long DropBoxFolderSize { get; set; }
        public string DropBoxURL { get; set; }
        public long CusID { get; set; }
    }

    /// <summary>A locked file.</summary>
    public class LockItemInfo
    {
        public string ObjName { get; set; }
        public string ObjPath { get; set; }
        public string ObjOwner { get; set; }
        public DateTime ObjLockTime { get; set; }
        public DateTime ObjExpirationTime { get; set; }
        public string ObjType { get; set; }
        public string ObjLockedBy { get; set; }
        public string ObjOwnerName { get; set; }
        public string ObjLockType { get; set; }
        public string ObjLockScope { get; set; }
    }

    public class EncryptKeysInfo
    {
        public string PrivateKey { get; set; }
        public string PublicKey { get; set; }
    }
}
