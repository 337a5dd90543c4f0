using BusinessLogic.WebRTC.Transfer.data;

namespace BusinessLogic.WebRTC.Transfer
{
    /// <summary>
    /// The transfer's link to the data channel. So far it holds what the engine's points use: the
    /// callback a point sends its messages through, and the channel's send credit.
    /// </summary>
    public class TransferControl
    {
        /// <summary>Sends one message of a point: JSON content and its cmd, or a binary block in bytes.</summary>
        public delegate void SendMsgCallBack(string content, string cmd, byte[] bytes = null, PointType pointType = PointType.SENDER, PointBelongType pointBelongType = PointBelongType.Local);

        /// <summary>Bytes the data channel still takes before its buffer is full; senders wait while it is 0 or less.</summary>
        public static long _sendAbleAmount;
    }
}
