/*
 * Renders a hint paragraph with class mm-hint whose id is "hint-text-" joined to Id, so Id "42"
 * gives "hint-text-42" and a null Id gives "hint-text-"; the HintText fragment from the parent
 * becomes its content.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedUI.Shared.Methods.Controls
{
    public partial class MMHintCommoncontrols : ComponentBase
    {
        [Parameter]
        public RenderFragment HintText { get; set; }
        [Parameter]
        public string Id { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "p");
            builder.AddAttribute(1, "class", "mm-hint");
            builder.AddAttribute(2, "id", "hint-text-" + Id);
            builder.AddContent(3, HintText);
            builder.CloseElement();
        }
    }
}
