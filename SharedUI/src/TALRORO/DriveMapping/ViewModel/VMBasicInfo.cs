/*
 * Fetches the account balance synchronously through the shared APIUtil instance when DoLoadData
 * runs, and exposes that result read-only through Balance.
 */
using System;
using System.Net.NetworkInformation;
using TALRORO.Common;
using TALRORO.DriveMapping.Code;
using TALRORO.WindowsPhoneDataEntities.MOD;
using TALRORO.Common.Util;

namespace TALRORO.DriveMapping.ViewModel
{
    public class VMBasicInfo : Binding.VMBase
    {
        AccountBalance balance;

        public VMBasicInfo() : base() { }

        public VMBasicInfo(EventHandler eventLoad = null) : base(eventLoad) { }

        protected override void DoLoadData()
        {
            balance = Singleton<APIUtil>.Instance.APIGetAccountBalanceSync(true);
        }

        public AccountBalance Balance
        {
            get
            {
                // Returns whatever the last DoLoadData call stored; before any load it is the
                // field's default value.
                return balance;
            }
        }
    }
}
