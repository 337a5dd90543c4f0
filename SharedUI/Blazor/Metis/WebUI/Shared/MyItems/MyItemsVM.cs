using Metis.WebUI.Shared.Nodes;

namespace Metis.WebUI.Shared.MyItems
{
    /// <summary>
    /// One page of the nodes the user worked on (api/myitems/getmyitems) and how many there are in all.
    /// </summary>
    public class MyItemsVM
    {
        public List<MNodeDto> Items { get; set; } = new List<MNodeDto>();
        public int TotalItems { get; set; }
    }
}
