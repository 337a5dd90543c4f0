/*
 * Renders the action links for one grid row and reports clicks to the parent with the row index
 * attached. Which buttons appear depends on the mode. In online edit every button except edit is
 * shown. In edit mode only save is shown, and edit is swapped for a cancel-edit action. Otherwise
 * every button except save is shown. Each link gets an accessible label with its row position, a
 * localized tooltip and an icon taken from the button's own Icon or chosen by its key, and a click
 * goes through HandleButton, which stamps RowIndex on the button before invoking OnClick.
 */
using Metis.Domain.Common.Extensions;
using Metis.Domain.Grid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharedUI.Shared.Methods.Controls.Grid
{
    public class MMRowAction : ComponentBase
    {
        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = default;

        [Parameter]
        public List<ActionButton> Buttons { get; set; }

        [Parameter]
        public EventCallback<ActionButton> OnClick { get; set; }
        [Parameter]
        public string DescribedBy { get; set; }
        [Parameter]
        public int RowIndex { get; set; }
        [Parameter]
        public bool IsOnlineEdit { get; set; }
        [Parameter]
        public int? RowOid { get; set; } = null;
        [Parameter]
        public bool EditMode { get; set; }
        [Parameter]
        public MetisRowDto Row { get; set; }
        [Parameter]
        public int RowsCount { get; set; }

        /// <summary>
        /// Rendered in place of the edit button while the row is in edit mode; its key canceledit
        /// selects its own icon in GetIcon.
        /// </summary>
        ActionButton CancelEdit = new ActionButton { Key = "canceledit", Name = "Cancel edit" };
        ActionButton Edit = new ActionButton { Key = "edit", Name = "Edit" };

        public List<ActionButton> ReadOnlyActions = new List<ActionButton>
        {
            new ActionButton { Key = "edit", Name = "Edit" }
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered when no button list is given.
            if (Buttons == null)
                return;

            foreach (ActionButton button in Buttons)
            {
                string[] directions = new[] { "UP", "DOWN" };
                // Up and down buttons are renamed in place, for example Up becomes "Move Up ". The
                // new name no longer matches either direction, so later renders do not prefix it
                // again.
                if (directions.Contains(button.Name?.ToUpper()))
                {
                    button.Name = "Move " + button.Name + " ";
                }

                // Example: RowIndex 0, RowsCount 5 and Name Delete give "Delete row 1 of 5 Rows".
                string label = $"{button.Name} row {RowIndex + 1} of {RowsCount} Rows";

                if (IsOnlineEdit)
                {
                    if (!IsButtonByKey(button, "edit"))
                        RenderActionLink(builder, button, label);
                }
                else if (EditMode)
                {
                    // In edit mode only save and edit produce a link; every other button renders
                    // nothing.
                    if (IsButtonByKey(button, "save"))
                        RenderActionLink(builder, button, label);

                    if (IsButtonByKey(button, "edit"))
                    {
                        // The cancel-edit label ends in "button" rather than "Rows", for example
                        // "Cancel edit row 1 of 5 button".
                        label = $"{CancelEdit.Name} row {RowIndex + 1} of {RowsCount} button";
                        RenderActionLink(builder, CancelEdit, label);
                    }
                }
                else if (!IsButtonByKey(button, "save"))
                {
                    // Outside both edit modes save is hidden and every other button, including
                    // edit, is shown.
                    RenderActionLink(builder, button, label);
                }
            }
        }

        private void RenderActionLink(RenderTreeBuilder builder, ActionButton action, string ariaLabel)
        {
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "href", "#");
            builder.AddAttribute(2, "aria-label", ariaLabel);
            builder.AddAttribute(3, "aria-describedby", DescribedBy + "-Actions");
            builder.AddAttribute(4, "role", "button");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleButton(action)));
            // The link points to "#" but its default click action is prevented, so the page does
            // not navigate and the click only reaches HandleButton.
            builder.AddEventPreventDefaultAttribute(6, "onclick", true);
            builder.AddAttribute(7, "class", "btn btn-xs");
            builder.AddAttribute(8, "data-toggle", "tooltip");
            builder.AddAttribute(9, "data-placement", "top");
            // The tooltip is the localized button name, while the aria-label passed in is built
            // from the unlocalized name.
            builder.AddAttribute(10, "title", (string)Localizer[action.Name]);
            // GetIcon returns raw HTML, so it is inserted as markup rather than as text.
            builder.AddContent(11, (MarkupString)GetIcon(action));
            builder.CloseElement();
        }

        private bool IsEditOrSave(ActionButton button)
        {
            return button.Key.ToLower().Equals("edit") || button.Key.ToLower().Equals("save");
        }

        private bool IsEdit(ActionButton button)
        {
            return button.Key.ToLower().Equals("edit");
        }
        private bool IsDelete(ActionButton button)
        {
            return button.Key.ToLower().Equals("delete");
        }

        private bool IsEditOrCancelEdit(ActionButton button)
        {
            return button.Key.ToLower().Equals("edit") || button.Key.ToLower().Equals("canceledit");
        }


        /// <summary>
        /// True only outside online edit, when the row is in edit mode and the button is edit or
        /// canceledit.
        /// </summary>
        private bool IsModeReadOnlyEdit(ActionButton button)
        {
            if (IsOnlineEdit)
                return false;
            else
                return EditMode && IsEditOrCancelEdit(button);
        }


        private bool IsButtonByKey(ActionButton button, string buttonKey)
        {
            // The key is trimmed and compared ignoring case, so " EDIT " matches "edit".
            string key = button.Key.OrEmpty().Trim();
            return key.Equals(buttonKey, StringComparison.InvariantCultureIgnoreCase);
        }

        private string GetIcon(ActionButton boton)
        {
            string bKey = boton.Key;

            // A non-empty Icon on the button overrides the key-based default and becomes the class
            // list of an i element.
            if (boton.Icon != null && boton.Icon != "")
            {
                return $@"<i class=""{boton.Icon}""></i>";
            }
            else
            {

                string boton_icon = "";
                // Keys are matched in lower case, and any key not listed falls back to a
                // question-mark icon.
                switch (bKey.ToLower())
                {
                    case "add":
                        boton_icon = @"<i class=""fa-solid fa-plus fa-xl""></i>";
                        break;

                    case "save":
                        boton_icon = @"<i class=""fa-solid fa-floppy-disk fa-xl""></i>";
                        break;

                    case "edit":
                        boton_icon = @"<i class=""fa-regular fa-pen-to-square fa-xl""></i>";
                        break;

                    case "canceledit":
                        boton_icon = @"<i class=""fa-solid fa-text-slash""></i>";
                        break;

                    case "delete":
                        boton_icon = @"<i class=""fa-solid fa-trash-can fa-xl""></i>";
                        break;

                    case "up":
                        boton_icon = @"<i class=""fa-solid fa-up-long fa-xl""></i>";
                        break;

                    case "down":
                        boton_icon = "<i class=\"fa-solid fa-down-long fa-xl\"></i>";
                        break;

                    case "newdraft":
                        boton_icon = "<i class=\"fa-regular fa-file fa-xl\"></i>";
                        break;

                    case "canceldraft":
                        boton_icon = "<i class=\"fas fa-minus-circle fa-xl\"></i>";
                        break;

                    case "editdraft":
                        boton_icon = "<i class=\"fas fa-edit fa-xl\"></i>";
                        break;

                    case "cancelnewrow":
                        boton_icon = "<i class=\"fa-solid fa-ban\"></i>";
                        break;

                    default:
                        boton_icon = @"<i class=""fa-regular fa-circle-question fa-xl""></i>";
                        break;
                }
                return boton_icon;
            }
        }




        void HandleButton(ActionButton action)
        {
            // The row index is written onto the button object before the callback, so the handler
            // can tell which row was clicked.
            action.RowIndex = RowIndex;
            OnClick.InvokeAsync(action);
        }
    }

}
