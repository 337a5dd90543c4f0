/*
 * Renders a top-bar settings button: a list item holding a `#` link with a gear icon, marked with
 * `role="button"` and an accessible name taken from the localized `Settings` resource.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SharedUI.Shared.TopBar
{
    public class MMSettings : ComponentBase
    {
        [Inject]
        private IStringLocalizer<SharedUI.Localization.Resources>? Localizer { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "li");
            __builder.AddAttribute(1, "class", "nav-item");
            __builder.OpenElement(2, "a");
            __builder.AddAttribute(3, "class", "nav-link");
            __builder.AddAttribute(4, "href", "#");
            __builder.AddAttribute(5, "role", "button");
            __builder.AddAttribute(6, "aria-label", (string)((IStringLocalizer)Localizer)["Settings"]);
            __builder.AddMarkupContent(7, "<i class=\"fa-solid fa-gear fa-xl\"></i>");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
