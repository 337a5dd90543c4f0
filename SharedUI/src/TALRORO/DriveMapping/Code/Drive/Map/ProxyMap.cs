using TALRORO.DriveMapping.Code.WebDAV;
using Newtonsoft.Json;
using System.Linq;
using TALRORO.WindowsPhoneDataEntities.MOD;
using System.Windows;
using TALRORO.APILibrary;
using TALRORO.Common.Util;
using TALRORO.Common.WebDAV;
using DirInfo = TALRORO.Common.WebDAV.DirInfo;

namespace TALRORO.DriveMapping.Code.Drive.Map
{
    class ProxyMap : IMap
    {
        private FuncResult<bool> ExecuteOnProxy(string command, DirInfo di)
        {
            if (string.IsNullOrEmpty(di.customerID))
                di.customerID = Singleton<WebDAVSystem>.Instance.CurrentCustomer.CustomerID.ToString();

            FuncResult<bool> rst = new FuncResult<bool>();
            string param = JsonConvert.SerializeObject(di);
            string res = ProxyServer.ExecRemoteMethod(command, param);
            LogUtil.LogInfo("[ProxyMap], command=" + command + ", result=" + res);
            if (!string.IsNullOrEmpty(res))
            {
                FuncResult<bool> result = JsonConvert.DeserializeObject<FuncResult<bool>>(res);
                if (result != null)
                {
                    return result;
                }
                else
                {
                    rst.Description = "Failed to get result from the proxy service. result=" + res;
                }
                
            }
            else
            {
                rst.Description = "The proxy service returned empty.";
            }

            return rst;
        }
        
        public FuncResult<bool> Map(DirInfo di)
        {
            string command = "DRIVEMGR_MAPD";
            FuncResult<bool> rst = ExecuteOnProxy(command, di);
            return rst;
        }
        
        public FuncResult<bool> Update(DirInfo di)
        {
            string command = "DRIVEMGR_UPDA";
            FuncResult<bool> rst = ExecuteOnProxy(command, di);
            return rst;
        }

        public FuncResult<bool> Unmap(DirInfo di)
        {
            string command = "DRIVEMGR_UMAP";
            FuncResult<bool> rst = ExecuteOnProxy(command, di);
            return rst;
        }

        public FuncResult<bool> RepairDokanFileSystem(DirInfo di)
        {
            string command = "DRIVEMGR_REPAIR_DRIVE_COMPOMENT";
            FuncResult<bool> rst = ExecuteOnProxy(command, di);
            return rst;
        }
        
    }
}
