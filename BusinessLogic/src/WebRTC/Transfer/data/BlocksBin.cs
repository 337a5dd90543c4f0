/*
 * A bytes-only chunk: position, byte count, checksum, owning task ID and raw data, with no index
 * or string content.
 */
namespace BusinessLogic.WebRTC.Transfer.data
{
    public class BlocksBin
    {
        public long Pos { get; set; }
        public int BytesGot { get; set; }

        public int Checksum { get; set; }

        public short TansTaskID { get; set; }
        public byte[] bytes { get; set; }
    }
}
