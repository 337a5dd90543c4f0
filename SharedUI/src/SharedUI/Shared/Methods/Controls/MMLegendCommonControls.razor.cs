/*
 * Renders a fieldset legend with Text as HTML and, only when Condition is non-blank, a span using
 * the same mm-label__flag class as the label that wraps Condition in parentheses, so Condition
 * "required" appends "(required)".
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedUI.Shared.Methods.Controls
{
    public partial class MMLegendCommonControls : ComponentBase
    {
        [Parameter]
        public string Text { get; set; }
        [Parameter]
        public string Condition { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "legend");
            builder.AddAttribute(1, "class", "mm-fieldset__legend");
            // Cast to MarkupString, so Text is inserted as HTML, not escaped.
            builder.AddContent(2, (MarkupString)Text);

            if (!string.IsNullOrWhiteSpace(Condition))
            {
                builder.OpenElement(3, "span");
                builder.AddAttribute(4, "class", "mm-label__flag");
                builder.AddContent(5, "(");
                builder.AddContent(6, Condition);
                builder.AddContent(7, ")");
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
