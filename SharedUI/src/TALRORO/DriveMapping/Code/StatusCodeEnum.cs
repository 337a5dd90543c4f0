namespace TALRORO.DriveMapping.Code
{
    /// <summary>
    /// StatusCode values of a drive-mapping result (DriveMgr). 10 shows its description even on
    /// success; 101 makes the client log off so the drives are mapped again at the next log-on.
    /// </summary>
    public enum StatusCodeEnum
    {
        WEBDAV_NET_USE_CHECKBOX_MOUNT = 10,
        PATH_IS_NOT_AVAILABEL_ON_WEBDAV = 100,
        OLD_MAPPED_FOLDER_NEED_REMAPPING = 101
    }
}
