/*
 * Marks a search result as cloud or local and carries both paths.
 */
namespace TALRORO.DriveMapping.MainUI.Search
{
    public class SearchResultType
    {
        public bool IsCloud { get; set; }
        public string LocalPath { get; set; }
        public string CloudPath { get; set; }
    }
}
