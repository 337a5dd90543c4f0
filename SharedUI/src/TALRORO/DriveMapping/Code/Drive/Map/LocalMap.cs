using TALRORO.DriveMapping.Code.WebDAV;
using Newtonsoft.Json;
using TALRORO.WindowsPhoneDataEntities.MOD;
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
