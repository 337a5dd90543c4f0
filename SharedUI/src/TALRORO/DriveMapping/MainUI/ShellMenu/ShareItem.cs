using WebDAV.SQLiteClient;

namespace TALRORO.DriveMapping.MainUI.ShellMenu
{
    /// <summary>
    /// One share row of SelectShareWindow, with the stored share it shows.
    /// </summary>
    public class ShareItem
    {
        public string ShareName { get; set; }
        public string SharePath { get; set; }
        public string Permission { get; set; }
        public string ShareTo { get; set; }
        public ShareFileInfo ShareDetail { get; set; }
    }
}
