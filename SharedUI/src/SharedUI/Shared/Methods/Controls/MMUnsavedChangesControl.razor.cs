/*
 * Renders a warning alert offering to restore unsaved data from a previous session, with No and
 * Yes buttons. A click on either button invokes the OnNoClicked or OnYesClicked callback supplied
 * by the parent. All visible and accessible text is looked up through the localizer. The component
 * keeps no state of its own, so the parent decides what happens on either answer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;

namespace SharedUI.Shared.Methods.Controls
{
    public class MMUnsavedChangesControl:ComponentBase
    {
        #region Parameters
        /// <summary>
        /// Raised by the Yes button, whose accessible label is "Restore unsaved data"; an unset
        /// callback does nothing when clicked.
        /// </summary>
        [Parameter]
        public EventCallback OnYesClicked { get; set; }

        /// <summary>
        /// Raised by the No button, whose accessible label is "Discard unsaved data".
        /// </summary>
        [Parameter]
        public EventCallback OnNoClicked { get; set; }
        #endregion

        #region Injections
        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = null!;
        #endregion

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<br>\r\n");

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "id", "unsaved-changes");
            builder.AddAttribute(3, "role", "alert");
            builder.AddAttribute(4, "class", "alert alert-warning alert-dismissible");
            // The inline background with !important overrides the colour that the alert-warning
            // class would give.
            builder.AddAttribute(5, "style", "background-color: #FFFFC0 !important");

            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "title");
            builder.AddContent(8, Localizer["Recover unsaved data."].Value);
            builder.CloseElement();
            builder.AddContent(9, " ");
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "sentence");
            builder.AddContent(12, Localizer["There is unsaved data from your last session. Would you like to restore it?"].Value);
            builder.CloseElement();

            builder.OpenElement(13, "div");

            // No comes before Yes in markup and focus order, with a non-breaking space between the
            // two buttons.
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnNoClicked));
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", "btn btn-outline-dark button-action");
            builder.AddAttribute(18, "aria-label", Localizer["Discard unsaved data"].Value);
            builder.AddContent(19, Localizer["No"].Value);
            builder.CloseElement();

            builder.AddMarkupContent(20, "<span>&nbsp;</span>");

            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnYesClicked));
            builder.AddAttribute(23, "type", "button");
            builder.AddAttribute(24, "class", "btn btn-success button-action");
            builder.AddAttribute(25, "aria-label", Localizer["Restore unsaved data"].Value);
            builder.AddContent(26, Localizer["Yes"].Value);
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
