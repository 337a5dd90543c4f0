using Metis.WebUI.Shared.Method.Tree;

namespace Metis.Domain.Entities.Tree
{
    /// <summary>
    /// The nodes of a tree control in its context (api/method/treenodes).
    /// </summary>
    public class MTreeNodes
    {
        public List<TreeNode> Nodes { get; set; } = new List<TreeNode>();
    }
}
