namespace Metis.WebUI.Shared.ExploreDatabase
{
    /// <summary>
    /// The node types of the repository (api/exploredatabase).
    /// </summary>
    public class NodesByTypesVM
    {
        public List<NodeTypeDto> Nodes { get; set; }
        public string Color { get; set; }
    }

    public class NodeTypeDto
    {
        public string Key { get; set; }
        public string Title { get; set; }
        /// <summary>The type's page, such as /explorer/types/PROJECT.</summary>
        public string Url { get; set; }
    }
}
