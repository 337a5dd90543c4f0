/*
 * Renders the attribute value as text without parsing or formatting; a null Attribute or Value
 * renders nothing.
 */
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedUI.Shared.Common.BrowseAttributes
{
    public class IntegerAttribute : ComponentBase
    {
        [Parameter]
        public AttributeDto Attribute { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddContent(0, Attribute?.Value);
        }
    }
}
