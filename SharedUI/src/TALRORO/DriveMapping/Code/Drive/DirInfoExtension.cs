using System.Windows;
using TALRORO.DriveMapping.Code.Drive.Map;
using TALRORO.DriveMapping.Code.WebDAV;
using TALRORO.DriveMapping.Code.WebDAV.Windows;
using TALRORO.WindowsPhoneDataEntities.MOD;
using TALRORO.DriveMapping.Resources;
using TALRORO.Common.Util;
using TALRORO.APILibrary;
using TALRORO.DriveMapping.Code;
using Newtonsoft.Json;
using TALRORO.Common.WebDAV;
using TALRORO.DriveMapping.Control;
using Avalonia.Controls;
using static TALRORO.DriveMapping.Code.WebDAV.Windows.FileExplorerMgr;
using Avalonia.Threading;
using DirInfo = TALRORO.DriveMapping.Code.WebDAV.DirInfo;

namespace TALRORO.DriveMapping.Code.Drive
{
    internal static class DirInfoExtension
    {
        public static FuncResult<bool> Map(this DirInfo di)
        {
            FuncResult<bool> res = TALRORO.DriveMapping.Code.Drive.Map.MapFactory.GetMapper().Map(di);
            return res;
        }

        public static FuncResult<bool> Unmap(this DirInfo di)
        {
            FuncResult<bool> res = TALRORO.DriveMapping.Code.Drive.Map.MapFactory.GetMapper().Unmap(di);
            return res;
        }

        public static FuncResult<bool> Update(this DirInfo di)
        {
            FuncResult<bool> res = TALRORO.DriveMapping.Code.Drive.Map.MapFactory.GetMapper().Update(di);
            return res;
        }

        public static FuncResult<bool> Repair(this DirInfo di)
        {
            FuncResult<bool> result = di.Unmap();
            result = di.Map();
            return result;
        }
    }
}
