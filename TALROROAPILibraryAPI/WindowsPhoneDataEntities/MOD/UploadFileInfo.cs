using System;
using System.IO;

namespace TALRORO.WindowsPhoneDataEntities.MOD
{
    /// <summary>A file to upload: where it comes from, its stream and times (UTC).</summary>
    public class UploadFileInfo
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public Stream FileStreamReader { get; set; }
        public long Filesize { get; set; }
        /// <summary>The byte of the file the upload starts at (to resume).</summary>
        public long Offset { get; set; }
        public bool FileContentCompressed { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifyTime { get; set; }
    }

    /// <summary>How far an upload is: bytes sent since the last report, in all, and the part done (0..1).</summary>
    public class ProgressInfo
    {
        public string FileName { get; set; }
        public long DoneThisTime { get; set; }
        public long DoneSize { get; set; }
        public long TotalSize { get; set; }
        public double Precent { get; set; }
    }
}
