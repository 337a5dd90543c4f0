namespace Metis.WebUI.Shared.SearchGlobal
{
    /// <summary>
    /// The user's last searches (api/searchglobal), newest first.
    /// </summary>
    public class NodesSearchHistoryVM
    {
        public List<NodeSearchHistoryDto> SearchHistory { get; set; } = new List<NodeSearchHistoryDto>();
    }

    public class NodeSearchHistoryDto
    {
        public string Title { get; set; }
        public string CategoryKey { get; set; }
        public string CategoryName { get; set; }
    }
}
