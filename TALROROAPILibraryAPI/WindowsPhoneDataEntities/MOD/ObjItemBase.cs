using System;

namespace TALRORO.WindowsPhoneDataEntities.MOD
{
    /// <summary>A file or folder of the cloud drive (ObjType 0 = folder, 1 = file).</summary>
    public class ObjItemBase
    {
        public long ObjID { get; set; }
        public string ObjName { get; set; }
        public string ObjPath { get; set; }
        public string ObjCaption { get; set; }
        public string ObjDescr { get; set; }
        public int ObjType { get; set; }
        public long ObjSize { get; set; }
        public int SubFilesCount { get; set; }
        public int SubFolderCount { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifyTime { get; set; }
        public DateTime RefTime { get; set; }
        public long ShareID { get; set; }
        public double Permission { get; set; }
        public string Md5Code { get; set; }
        public long CreatorID { get; set; }
        public long CustomerID { get; set; }
        public long Uid { get; set; }
        public long ParentID { get; set; }
        public long PhotoWidth { get; set; }
        public long PhotoHeight { get; set; }
    }

    /// <summary>A cloud item as the lists show it, with the camera fields of camera folders.</summary>
    public class ObjItem : ObjItemBase
    {
        public string ObjUserName { get; set; }
        public string CamStatus { get; set; }
        public string CamLiveViewing { get; set; }
        public string CameraStatus { get; set; }
        public string CameraStatusDesc { get; set; }
        public string CameraStatusShortDesc { get; set; }
        public string IsLocalFilePlayBackSupported { get; set; }
        public string FileFormat { get; set; }
        public string LiveViewURL { get; set; }
        public bool PublishCameraVisibility { get; set; }
        public bool LastUploadTimeVisibility { get; set; }
        public bool CreateTimeVisibility { get; set; }
    }
}
