namespace BusinessLogic.WebRTC.Transfer
{
    /// <summary>What a Receiver asks of its owner: the speed all receiving tasks have together, in bytes per second.</summary>
    public interface PointCallBack
    {
        double getReceivedSpeed();
    }
}
