using System;

namespace TALRORO.APILibrary.MOD
{
    /// <summary>The newest client release on the server.</summary>
    public class WebDAVUpdateModel
    {
        public string Version { get; set; }
        public string DownloadUrl { get; set; }
    }
}
