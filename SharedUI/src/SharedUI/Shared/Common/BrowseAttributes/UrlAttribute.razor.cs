/*
 * Renders the attribute value as a link that opens in a new browsing context, with the href
 * filtered through SafeHref.
 */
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
            builder.AddAttribute(1, "href", SafeHref(Attribute?.Value));
            builder.AddAttribute(2, "target", "_blank");
            builder.AddContent(3, Attribute?.Value);
            builder.CloseElement();
        }

        private static string SafeHref(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || value.IndexOf(':') < 0) return value;
            string scheme = value.Substring(0, value.IndexOf(':')).Trim().ToLowerInvariant();
            return scheme == "javascript" || scheme == "vbscript" ? null : value;
        }
    }
}
