/*
 * Renders a collapsible hint: a button toggles IsExpanded, and the content below is shown or
 * hidden through inline style, CSS classes and ARIA state. The body is always rendered and only
 * hidden while collapsed, so on first render its text can be read through the "getTextContent"
 * script into _contentExpanded. While expanded, that text is placed on an empty live region so
 * screen readers announce the hint. The ids built from HintId link the button and the content
 * through aria-controls and aria-labelledby.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace SharedUI.Shared.Methods.Controls
{
    public class MMHintExpandedCommoncontrols:ComponentBase
    {
        [Inject]
        private IJSRuntime JS { get; set; }

        [Parameter] 
        public string Title { get; set; }

        [Parameter]
        public string ControlName { get; set; }

        [Parameter] 
        public RenderFragment BodyExpanded { get; set; }

        [Parameter]
        public  string HintId { get; set; }

        /// <summary>
        /// Starts false, so the hint first renders collapsed with the down chevron.
        /// </summary>
        public bool IsExpanded { get; set; }
        [Inject] IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null;

        private ElementReference ContentExpandedContainer;
        /// <summary>
        /// Filled only on first render, so later changes to BodyExpanded do not update the
        /// announced text.
        /// </summary>
        public string _contentExpanded { get; set; }

        private void ExpandCollapse()
        {
            // Called through an EventCallback bound to this component, so a re-render follows each
            // toggle and updates the classes, icon, style and ARIA attributes.
            IsExpanded = !IsExpanded;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Вызываем скрипт определения отображения текста для скринридера, только при первом запуске.
            if (firstRender)
            {
                _contentExpanded = await JS.InvokeAsync<string>("getTextContent", ContentExpandedContainer);
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<br>\r\n");
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "mm-hint-expander__container " + (IsExpanded ? "mm-expander--active" : ""));

            __builder.OpenElement(3, "button");
            __builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExpandCollapse));
            // Stops the browser's default click action for the button, such as submitting an
            // enclosing form.
            __builder.AddEventPreventDefaultAttribute(5, "onclick", true);
            __builder.AddAttribute(6, "class", "mm-hint-expander__button");
            __builder.AddAttribute(7, "id", HintId + "-hint-id");
            // Title is used as a localizer key. For example, Title "Help" and ControlName "Email"
            // give the localized Help, the localized about, and then Email, separated by spaces.
            __builder.AddAttribute(8, "aria-label", $"{Localizer[Title]} {Localizer["about"]} {ControlName}");
            __builder.AddAttribute(9, "aria-controls", HintId + "-hint-content");
            __builder.AddAttribute(10, "aria-expanded", IsExpanded ? "true" : "false");
            if (IsExpanded)
            {
                __builder.AddMarkupContent(11, "<span class=\"mm-hint-expander__button-icon--close\"><svg class=\"mm-icon\" alt aria-hidden=\"true\" focusable=\"false\" sol:category=\"primary\" viewBox=\"0 0 24 24\" preserveAspectRatio=\"xMidYMid meet\"><use href=\"#mm-icon-chevron-up\"></use></svg></span>");
            }
            else
            {
                __builder.AddMarkupContent(12, "<span class=\"mm-hint-expander__button-icon--open\"><svg class=\"mm-icon\" alt aria-hidden=\"true\" focusable=\"false\" sol:category=\"primary\" viewBox=\"0 0 24 24\" preserveAspectRatio=\"xMidYMid meet\"><use href=\"#mm-icon-chevron-down\"></use></svg></span>");
            }
            __builder.AddContent(13, Localizer[Title].Value);
            __builder.CloseElement();

            __builder.AddMarkupContent(14, "\r\n\r\n    ");
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "style", "display : " + (IsExpanded ? "block" : " none") + ";");
            __builder.AddAttribute(17, "class", "mm-hint-expander__content " + (IsExpanded ? "mm-expander__content--opened" : ""));
            __builder.AddAttribute(18, "id", HintId + "-hint-content");
            __builder.AddAttribute(19, "aria-labelledby", HintId + "-hint-id");
            __builder.AddAttribute(20, "aria-hidden", IsExpanded ? "false" : "true");
            // Captured so OnAfterRenderAsync can pass this element to the script on first render.
            __builder.AddElementReferenceCapture(21, element => ContentExpandedContainer = element);
            __builder.AddContent(22, BodyExpanded);
            __builder.CloseElement();

            if (IsExpanded)
            {
                __builder.OpenElement(23, "div");
                // Before the first text read has finished, _contentExpanded is null, so an empty
                // label is used.
                __builder.AddAttribute(24, "aria-label", _contentExpanded ?? "");
                __builder.AddAttribute(25, "role", "alert");
                __builder.AddAttribute(26, "aria-live", "polite");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
