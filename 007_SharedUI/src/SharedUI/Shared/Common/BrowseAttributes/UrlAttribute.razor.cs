using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedUI.Shared.Common.BrowseAttributes
{
    public class UrlAttribute : ComponentBase
    {
        [Parameter]
        public AttributeDto Attribute { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "href", Attribute?.Value);
            builder.AddAttribute(2, "target", "_blank");
            builder.AddContent(3, Attribute?.Value);
            builder.CloseElement();
        }
    }
}
