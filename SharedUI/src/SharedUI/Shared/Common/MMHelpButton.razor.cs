/*
 * Renders an "Accessibility" button that shows or hides a help alert holding HelpMessage. The
 * showing and hiding is done by Bootstrap's data-bs-toggle="collapse" attribute in the browser,
 * not by component state. The link's href and the alert's id are both built from IdHelpButton, so
 * the two stay paired. For example, "search" gives the href "#search-re-helpbutton" and the id
 * "search-re-helpbutton". The keyboard and click handlers flip a private flag, and the rendering
 * shown does not read it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;

namespace SharedUI.Shared.Common
{
    public class MMHelpButton : ComponentBase
    {
        /// <summary>
        /// Added as a bare attribute to every element rendered here. The icon markup at sequence 16
        /// repeats this value as literal text, so a change here must also be made in that string.
        /// </summary>
        private const string ScopeAttribute = "b-qyd0fjmyj7";

        [Inject]
        IStringLocalizer<Resources> Localizer
        {
            get;
            set;
        }
        [Parameter]
        public string HelpMessage
        {
            get;
            set;
        }

        [Parameter]
        public string Width
        {
            get;
            set;
        }
        [Parameter]
        public string IdHelpButton
        {
            get;
            set;
        }
        [Parameter]
        public string AriaLabelMessage
        {
            get;
            set;
        }

        private bool showHelpAlert = false;

        /// <summary>
        /// Only the Enter and NumpadEnter key codes flip the flag; any other key leaves it
        /// unchanged.
        /// </summary>
        public void OnShowHelp(KeyboardEventArgs e)
        {
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                showHelpAlert = !showHelpAlert;
            }
        }

        private void ShowHelp()
        {
            showHelpAlert = !showHelpAlert;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "max-width: 48rem;");
            builder.AddAttribute(2, ScopeAttribute);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", "display: flex; justify-content: space-between;");
            builder.AddAttribute(5, ScopeAttribute);

            builder.OpenElement(6, "a");
            builder.AddAttribute(7, "data-bs-toggle", "collapse");
            // Must match the alert's id below plus a leading "#", or the collapse toggle finds no
            // target.
            builder.AddAttribute(8, "href", "#" + IdHelpButton + "-re-helpbutton");
            builder.AddAttribute(9, "role", "button");
            builder.AddAttribute(10, "id", "#" + IdHelpButton + "-alert-trigger");
            builder.AddAttribute(11, "aria-label", AriaLabelMessage);
            builder.AddAttribute(12, "class", "btn btn-primary btn-sm mm-accessibility-help-button");
            // Starts as "false" because the alert renders collapsed.
            builder.AddAttribute(13, "aria-expanded", "false");
            builder.AddAttribute(14, ScopeAttribute);
            builder.AddContent(15, Localizer["Accessibility"].Value);
            builder.AddMarkupContent(16, " \r\n            <i class=\"fa-solid fa-circle-question fa-lg\" b-qyd0fjmyj7></i>");
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(17, "\r\n    ");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "role", "alert");
            builder.AddAttribute(20, "id", IdHelpButton + "-re-helpbutton");
            builder.AddAttribute(21, "class", "collapse mm-alert mm-alert--informational");
            builder.AddAttribute(22, "aria-live", "polite");
            builder.AddAttribute(23, "aria-busy", "true");
            // HelpMessage serves both as the alert's accessible label and as its visible paragraph
            // text.
            builder.AddAttribute(24, "aria-label", HelpMessage);
            // Width is inserted verbatim, so it must carry its own unit, such as "30rem". A null
            // value yields "width:;".
            builder.AddAttribute(25, "style", "width:" + Width + ";");
            builder.AddAttribute(26, ScopeAttribute);

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "mm-alert__body");
            builder.AddAttribute(29, ScopeAttribute);

            builder.OpenElement(30, "p");
            builder.AddAttribute(31, ScopeAttribute);
            builder.AddContent(32, HelpMessage);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
