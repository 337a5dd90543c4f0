/*
 * One throughput sample: a byte count paired with a timestamp.
 */
namespace BusinessLogic.WebRTC.Transfer.data
{
#nullable enable
    public class TransSample
    {
        public long BytesLength { get; set; }
        public long Timestamp { get; set; }
    }
}
