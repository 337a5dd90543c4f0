using DataContract.Command;

namespace DataContract.ClientProxy
{
    public enum StopAction
    {
        Stop,
    }

    /// <summary>The client asks the proxy to stop the transfer TransferItemID.</summary>
    public class StopTransfer : CommandBase
    {
        public string TransferItemID { get; set; }
        public StopAction TransStopAct { get; set; }
    }
}
