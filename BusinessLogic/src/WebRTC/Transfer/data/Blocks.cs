/*
 * Holds one transfer chunk: its index, byte position, byte count, checksum and owning task ID,
 * with the content as either a string or raw bytes.
 */
using System;

namespace BusinessLogic.WebRTC.Transfer.data
{
    public class Blocks
    {
        public string BatchNumStr { get; set; }
        public long Index { get; set; }
        public long Pos { get; set; }
        public int BytesGot { get; set; }

        public int Checksum { get; set; }

        public short TansTaskID { get; set; }

        public string ContentBytes { get; set; }
        public byte[] bytes { get; set; }
    }
}
