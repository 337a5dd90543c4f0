/*
 * Renders the attribute value as a mailto link whose visible text is the same value.
 */
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedUI.Shared.Common.BrowseAttributes
{
    public class EmailAttribute : ComponentBase
    {
        [Parameter]
        public AttributeDto Attribute { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "a");
            // With a null Attribute or Value the href becomes just "mailto:" and the link text is
            // empty.
            builder.AddAttribute(1, "href", "mailto:" + Attribute?.Value);
            builder.AddContent(2, Attribute?.Value);
            builder.CloseElement();
        }
    }
}
