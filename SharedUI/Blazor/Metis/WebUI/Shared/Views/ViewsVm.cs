using Metis.WebUI.Shared.Common;
using Metis.WebUI.Shared.Nodes;

namespace Metis.WebUI.Shared.Views
{
    /// <summary>
    /// The views configured for a section and region (api/views/views); the last one is the default.
    /// </summary>
    public class ViewsVm
    {
        public List<ViewVm> Views { get; set; } = new List<ViewVm>();
    }

    public class ViewVm
    {
        public int Oid { get; set; }
        public string Name { get; set; }
        public string DisplayKey { get; set; }
        public string Acid { get; set; }
        public bool Editable { get; set; }
        public int Sequence { get; set; }
        /// <summary>The view's display configuration (DisplayInfoManager XML: title suffix, description, sections).</summary>
        public string XmlConfig { get; set; }
    }

    /// <summary>
    /// The attributes of a node (api/nodeattributes, api/attributesbrowse).
    /// </summary>
    public class NodeAttributesVm
    {
        public int Oid { get; set; }
        public List<AttributeDto> Attributes { get; set; } = new List<AttributeDto>();
    }

    /// <summary>
    /// Several nodes with their attributes, such as the comments of a node (api/views/comments).
    /// </summary>
    public class NodesAttributesVm
    {
        public List<NodeAttributesVm> Nodes { get; set; } = new List<NodeAttributesVm>();
    }

    /// <summary>
    /// The child nodes of a node (api/nodechildrenbrowse).
    /// </summary>
    public class NodeChildrenBrowseVm
    {
        public List<MNodeDto> Children { get; set; } = new List<MNodeDto>();
    }

    /// <summary>
    /// The related views listed beside a view (api/views/exploredetails).
    /// </summary>
    public class ViewDetailVm
    {
        public List<ViewItemDto> ItemsView { get; set; } = new List<ViewItemDto>();
    }

    public class ViewItemDto
    {
        public int Oid { get; set; }
        public int ChildOid { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        /// <summary>BROWSE opens the child in this page; any other region opens the key in a new tab.</summary>
        public string Region { get; set; }
        public bool? ForceLoad { get; set; }
    }

    /// <summary>
    /// What api/projectroles is asked: the node and the role types.
    /// </summary>
    public class RolesVm
    {
        public int NodeOid { get; set; }
        public List<string> Types { get; set; } = new List<string>();
    }

    public class RoleVm
    {
        public List<RoleDto> Roles { get; set; } = new List<RoleDto>();
    }

    public class RoleDto
    {
        public string RoleName { get; set; }
        public string UserName { get; set; }
    }
}
