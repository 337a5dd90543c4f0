/*
 * Renders the attribute value as sanitized HTML, and wraps it in a badge span when the attribute
 * key marks it as a status.
 */
using Metis.WebUI.Shared.Common;
using Metis.WebUI.Shared.Services.Sanitizers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedUI.Shared.Common.BrowseAttributes
{
    public class TextAttribute : ComponentBase
    {
        private const string _defaulStatusAttrStyle = "mm-badge mm-badge--default-heavy";
        private bool IsAttrStatus { get; set; }

        [Inject]
        HtmlSanitizerService Sanitizer { get; set; }

        [Parameter]
        public AttributeDto Attribute { get; set; }

        private MarkupString GetMarkup()
        {
            string value = Attribute?.Value;
            // Null or empty values are passed through without calling the sanitizer.
            return (MarkupString)(string.IsNullOrEmpty(value) ? value : Sanitizer.Sanitize(value, ""));
        }


        protected override async Task OnInitializedAsync()
        {
            // This runs only on first initialization, so IsAttrStatus reflects the Key present
            // then and is not recomputed when parameters change later.
            InferIfIsStatusAttr();
        }

        private void InferIfIsStatusAttr()
        {
            if (Attribute != null && Attribute.Key != null)
            {
                // The match is case-sensitive: a key such as "ORDER_STATUS" gets the badge, but
                // "order_status" does not.
                IsAttrStatus = Attribute.Key.Contains("STATUS") || Attribute.Key.Contains("ESTATUS");
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (IsAttrStatus)
            {
                // Status values are wrapped in a span that carries the badge classes, while other
                // values render bare.
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", _defaulStatusAttrStyle);
                builder.AddContent(2, GetMarkup());
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(3, GetMarkup());
            }
        }
    }
}
