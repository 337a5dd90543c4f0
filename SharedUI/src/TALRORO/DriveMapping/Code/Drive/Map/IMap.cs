using DirInfo = TALRORO.Common.WebDAV.DirInfo;
using TALRORO.WindowsPhoneDataEntities.MOD;

namespace TALRORO.DriveMapping.Code.Drive.Map
{
    /// <summary>Maps, updates and unmaps a drive (ProxyMap through the proxy service, LocalMap here).</summary>
    interface IMap
    {
        FuncResult<bool> Map(DirInfo di);
        FuncResult<bool> Update(DirInfo di);
        FuncResult<bool> Unmap(DirInfo di);
    }
}
