/*
 * Renders a warning callout for a control type that has no dedicated component: a heading with the
 * localized warning text and the type in bold, a localized message formatted with that type, and a
 * fixed explanatory paragraph. The type shown is read from Parameters.Control, while whether
 * anything renders at all depends on the separate Control property.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Metis.Domain.Common.Controls;
using SharedUI.Localization;
using SharedUI.Shared.Methods.Controls.Common;
using System;

namespace SharedUI.Shared.Methods.Controls
{
    public partial class MMNotImplementedControl : ComponentBase
    {
        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = null;

        [Parameter]
        public MMParametersControl Parameters { get; set; }
        public BaseControl Control { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // With Control null the component renders nothing, not even the callout.
            if (Control == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "callout callout-warning");

            builder.OpenElement(2, "h5");
            builder.AddContent(3, Localizer["Controls Warning for "].Value);
            builder.AddContent(4, " ");
            builder.OpenElement(5, "strong");
            builder.AddContent(6, Parameters.Control?.Type);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(7, "\r\n        ");

            builder.OpenElement(8, "p");
            // The localized ComponentNotFoundMessage serves as a composite format string with the
            // control type as argument {0}; a null type formats as an empty string.
            builder.AddContent(9, string.Format(Localizer["ComponentNotFoundMessage"].Value, Parameters.Control?.Type));
            builder.CloseElement();

            builder.AddMarkupContent(10, "\r\n        ");
            // Static markup, added as-is with no localization.
            builder.AddMarkupContent(11, "<p>\r\n            La idea es que cada control gestione lo siguiente:<br>\r\n            - El despliegue de su label.<br>\r\n            - Todas sus versiones del hint<br>\r\n            - Scripts requeridos<br>\r\n            - El control como tal, textbox, ddlist, cblist, tree, html, etc<br>\r\n            - Gif Loading.<br>\r\n\r\n            Cada componente de control recibe como parametro el basecontrol\r\n            que es donde viene ya todo lo mensionado en la lista anterior.\r\n</p>");

            builder.CloseElement();
        }
    }
}
