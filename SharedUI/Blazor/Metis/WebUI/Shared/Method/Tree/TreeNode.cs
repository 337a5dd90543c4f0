namespace Metis.WebUI.Shared.Method.Tree
{
    /// <summary>
    /// One node of a tree control: its key, its text, whether it is chosen, and its children.
    /// </summary>
    public class TreeNode
    {
        public string Key { get; set; }
        public string Description { get; set; }
        public bool IsSelected { get; set; }
        public int Level { get; set; }
        public List<TreeNode> Nodes { get; set; } = new List<TreeNode>();
    }
}
