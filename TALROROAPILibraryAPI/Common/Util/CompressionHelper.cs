using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace TALRORO.Common.Util
{
    /// <summary>Text the drive proxy sends packed: UTF-8, gzip, then base64.</summary>
    public static class CompressionHelper
    {
        /// <summary>The text packed in base64; throws FormatException or InvalidDataException on other input.</summary>
        public static string UnzipStringFromBase64(string base64)
        {
            byte[] packed = Convert.FromBase64String(base64.Trim());
            using (var input = new MemoryStream(packed))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
