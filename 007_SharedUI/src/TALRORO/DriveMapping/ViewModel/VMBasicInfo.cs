using TALRORO.DriveMapping.Ctrl;
using System;
using System.Net.NetworkInformation;
using TALRORO.DriveMapping.DataContract;
using TALRORO.DriveMapping.DataModel;
using TALRORO.Common;
using TALRORO.DriveMapping.Code;
using TALRORO.WindowsPhoneDataEntities.ENU;
using TALRORO.WindowsPhoneDataEntities.MOD;

namespace TALRORO.DriveMapping.ViewModel
{
    public class VMBasicInfo : Binding.VMBase
    {
        AccountBalance balance;

        public VMBasicInfo() : base() { }

        public VMBasicInfo(EventHandler eventLoad = null) : base(eventLoad) { }

        protected override void DoLoadData()
        {
            // Balance stays null until this runs, and each later load replaces the previous value.
            balance = Singleton<APIUtil>.Instance.APIGetAccountBalanceSync(true);
        }

        /// <summary>
        /// Read-only; the backing field is set only by DoLoadData.
        /// </summary>
        public AccountBalance Balance
        {
            get
            {
                return balance;
            }
        }
    }
}
