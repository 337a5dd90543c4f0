/*
 * Renders a label tied to the element whose id is LabelFor, showing Text as markup and, only when
 * Condition has non-blank text, a flagged "(Condition)" suffix in its own span; LabelFor "email"
 * gives the label id "email-label".
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedUI.Shared.Methods.Controls
{
    public partial class MMLabelCommonControls:ComponentBase
    {
        [Parameter]
        public string Text { get; set; }
        [Parameter]
        public string Condition { get; set; }
        [Parameter]
        public string LabelFor { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "id", LabelFor + "-label");
            builder.AddAttribute(2, "class", "mm-label");
            builder.AddAttribute(3, "for", LabelFor);
            // The accessible name joins Text and Condition with a space: Text "Name" and Condition
            // "optional" give "Name optional", and a null Condition leaves a trailing space.
            builder.AddAttribute(4, "aria-label", Text + " " + Condition);

            builder.OpenElement(5, "span");
            // The MarkupString cast makes Text render as raw HTML rather than escaped text, unlike
            // Condition below.
            builder.AddContent(6, (MarkupString)Text);
            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(Condition))
            {
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "mm-label__flag");
                builder.AddContent(9, "(");
                builder.AddContent(10, Condition);
                builder.AddContent(11, ")");
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
