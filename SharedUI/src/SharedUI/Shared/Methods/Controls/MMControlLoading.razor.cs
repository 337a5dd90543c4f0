/*
 * Renders a fixed busy indicator: a div marked as a polite live alert with aria-busy set, holding
 * a spinning icon followed by the localized "Loading" text. MMUrlControl and MMXmlControl render
 * it instead of their input while their control is still null.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;

namespace SharedUI.Shared.Methods.Controls
{
    public partial class MMControlLoading : ComponentBase
    {
        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mm-control-loading");
            builder.AddAttribute(2, "role", "alert");
            builder.AddAttribute(3, "aria-live", "polite");
            builder.AddAttribute(4, "aria-busy", "true");
            builder.AddMarkupContent(5, "<i class=\"fa-solid fa-spinner fa-spin\"></i>\r\n    ");
            // AddContent escapes the localized value, so it shows as plain text.
            builder.AddContent(6, Localizer["Loading"].Value);
            builder.CloseElement();
        }
    }
}
