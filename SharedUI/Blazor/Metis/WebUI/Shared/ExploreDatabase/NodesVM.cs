using Metis.WebUI.Shared.Nodes;

namespace Metis.WebUI.Shared.ExploreDatabase
{
    /// <summary>
    /// One page of nodes (of a type, or found by a search) and how many there are in all.
    /// </summary>
    public class NodesVM
    {
        public List<MNodeDto> Types { get; set; } = new List<MNodeDto>();
        public int TotalItems { get; set; }
        public string TypeName { get; set; }
        public string Description { get; set; }
    }

    public class ExploreSystemInfoVM
    {
    }
}
