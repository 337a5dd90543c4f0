using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.Debug;
using Newtonsoft.Json;
using TALRORO.WindowsPhoneDataEntities.MOD;
using DriveMapping;
using TALRORO.DriveMapping.Code.WebDAV.Windows.DokanNetMethod;
using TALRORO.APILibrary;
using TALRORO.Common.WebDAV;
using DirInfo = TALRORO.Common.WebDAV.DirInfo;

namespace TALRORO.DriveMapping.Code.Drive.Map
{
    class LocalMap : IMap
    {
        public FuncResult<bool> Map(DirInfo di)
        {
            return new FuncResult<bool>() { Result = true};
        }

        public FuncResult<bool> Update(DirInfo di)
        {
            return new FuncResult<bool>() { Result = true };
        }

        public FuncResult<bool> Unmap(DirInfo di)
        {
            return new FuncResult<bool>() { Result = true };
        }

        public FuncResult<bool> RepairDokanFileSystem(DirInfo di)
        {
            return new FuncResult<bool>() { Result = true };
        }
    }
}
