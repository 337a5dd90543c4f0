namespace TALRORO.Common.Util
{
    public static class MachineId
    {
        /// <summary>This machine's ID, the same one the log-on sends (UACCheckUtil).</summary>
        public static string GetMachineId()
        {
            return UACCheckUtil.GetMachineDeviceID("WIN_EVROVIA_");
        }
    }
}
