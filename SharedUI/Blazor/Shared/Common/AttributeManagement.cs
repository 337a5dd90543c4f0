using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedUI.Shared.Common
{
    /// <summary>
    /// Shows one value read-only: a node's attribute (Attribute) through the browse component of its
    /// data type (SharedUI.Shared.Common.BrowseAttributes.{DataType}Attribute, TextAttribute when
    /// there is none), optionally under its name. A method control's value (the other part of this
    /// class) is shown by BuildControl.
    /// </summary>
    public partial class AttributeManagement : ComponentBase
    {
        private const string BrowseNamespace = "SharedUI.Shared.Common.BrowseAttributes.";

        [Parameter] public AttributeDto Attribute { get; set; }
        [Parameter] public bool ShowName { get; set; } = true;
        [Parameter] public bool IsFromMethod { get; set; } = true;

        partial void BuildControl(RenderTreeBuilder builder);

        /// <summary>
        /// TEXT gives TextAttribute, DATETIME DatetimeAttribute, LARGETEXT LargetextAttribute.
        /// </summary>
        public static Type GetBrowseType(string dataType)
        {
            string name = string.IsNullOrEmpty(dataType) ? "Text" : char.ToUpperInvariant(dataType[0]) + dataType.Substring(1).ToLowerInvariant();
            return Type.GetType(BrowseNamespace + name + "Attribute") ?? Type.GetType(BrowseNamespace + "TextAttribute");
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Attribute == null)
            {
                BuildControl(builder);
                return;
            }
            if (ShowName)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "mm-attribute-name-browse");
                builder.AddContent(2, string.IsNullOrEmpty(Attribute.Alias) ? Attribute.Name : Attribute.Alias);
                builder.CloseElement();
            }
            builder.OpenComponent<DynamicComponent>(3);
            builder.AddAttribute(4, "Type", GetBrowseType(Attribute.DataType));
            builder.AddAttribute(5, "Parameters", new Dictionary<string, object> { { "Attribute", Attribute } });
            builder.CloseComponent();
        }
    }
}
