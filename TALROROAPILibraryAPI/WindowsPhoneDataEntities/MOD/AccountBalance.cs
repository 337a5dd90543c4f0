using System;
using TALRORO.Common.Util;

namespace TALRORO.WindowsPhoneDataEntities.MOD
{
    /// <summary>The customer's cash, storage and download quota (sizes in bytes).</summary>
    public class AccountBalance
    {
        public double CashBalance { get; set; }
        public long Maxspace { get; set; }
        public long FileSpaceUsed { get; set; }
        public long MaxdownloadBytes { get; set; }
        public long UsedDownloadBtye { get; set; }

        public string FormatedCashBalance
        {
            get { return CashBalance.ToString("$#,##0.00;-$#,##0.00", System.Globalization.CultureInfo.InvariantCulture); }
        }

        public string FotmatedMaxspace
        {
            get { return StringUtil.FormatSize(Maxspace, "B"); }
        }

        public string FormatedFileSpaceUsed
        {
            get { return StringUtil.FormatSize(FileSpaceUsed, "B"); }
        }

        public string FormatedMaxdownloadBytes
        {
            get { return StringUtil.FormatSize(MaxdownloadBytes, "B"); }
        }

        public string FormatedUsedDownloadBtye
        {
            get { return StringUtil.FormatSize(UsedDownloadBtye, "B"); }
        }
    }
}
