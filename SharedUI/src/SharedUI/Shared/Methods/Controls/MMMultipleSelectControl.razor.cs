/*
 * Renders a Blazor checkbox list for a MultipleSelectControl and keeps the control's Values list
 * in step with its pipe-joined ValueString. LoadItems builds the items from the control value's
 * catalog. SetValueString then sorts the items, rebuilds ValueString and the selected snapshot,
 * and sets the select-all flag. Changes from outside, through ControlValueChanged or the script
 * call SetVal, go the other way through SetStringValues, which marks items from ValueString and
 * then runs SetValueString. The render tree holds an editable checkbox view and a read-only list
 * of selected texts, and CSS classes choose which one shows. Script reaches the component through
 * a DotNetObjectReference that is registered on first render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Metis.Domain.Common;
using Metis.Domain.Common.Controls;
using Metis.Domain.Configuration.Catalog;
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;

namespace SharedUI.Shared.Methods.Controls
{
    public class MMMultipleSelectControl : MMBaseControl
    {
        /// <summary>
        /// Added as a bare attribute to every element rendered here, so styles scoped to that
        /// attribute apply to this markup.
        /// </summary>
        private const string CssScope = "b-h34eda0rxp";

        /// <summary>
        /// Created on first render and passed to the script helper, so script can call the
        /// JSInvokable methods SetVal, ListCount and SelectListItem on this instance.
        /// </summary>
        public DotNetObjectReference<MMMultipleSelectControl> RefControl;

        [Inject]
        IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; }

        public MultipleSelectControl Control { get; set; }

        /// <summary>
        /// Backs the select-all checkbox. UpdateSelectAllStatus sets it after each rebuild, and the
        /// checkbox's binder sets it before CheckAllHandler applies it to every item.
        /// </summary>
        private bool _isCheckAll { get; set; }

        /// <summary>
        /// Snapshot of the selected items, taken in SetValueString. Its count feeds the select-all
        /// label and aria-label, and UpdateSelectAllStatus compares it with the size of Values.
        /// </summary>
        private List<SelectListItem> _selectedElements { get; set; } = new List<SelectListItem>();

        protected override async Task ControlValueChanged(object sender, ControlValueEventArg e)
        {
            await base.ControlValueChanged(sender, e);
            // After the base class has handled the new value, the item Selected flags are rebuilt
            // from ValueString.
            SetStringValues();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // Every other member reads the control through this typed reference, so it has to be
            // set before LoadItems runs.
            Control = (MultipleSelectControl)BControl;
            await LoadItems();
            // Loaded stays false while some control observes this one, and LoadControlValueAsync
            // later sets it to true.
            Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
        }

        protected override async Task LoadContextValue()
        {
            // Only catalog-backed values rebuild the item list; any other context value leaves it
            // as it is.
            if (Control?.ControlValue != null)
                if (Control.ControlValue.isCatalog) await LoadItems();
        }

        private Task LoadItems()
        {
            if (Control == null || Control?.ControlValue == null)
                return Task.CompletedTask;

            // A missing catalog or values list leaves the items untouched.
            var items = Control?.ControlValue?.catalog?.values;
            if (items == null)
                return Task.CompletedTask;
            // Selected entries come first, then all entries are ordered by Text; for example [B,
            // A, C selected] becomes [C, A, B].
            items = items.OrderByDescending(i => i.Selected).ThenBy(i => i.Text).ToList();

            // Values receives new SelectListItem objects, so later checkbox toggles change these
            // copies and not the catalog entries.
            Control.Values = items.Select(v => new SelectListItem
            {
                Disabled = v.Disabled,
                Selected = v.Selected,
                Text = v.Text,
                Value = v.Value
            }).ToList();
            // Passing false computes ValueString during loading without calling AutoSaveControl.
            SetValueString(false);
            return Task.CompletedTask;
        }

        private void OrderBySelected()
        {
            if (Control == null || Control.Values == null)
            {
                return;
            }
            // Runs on every selection change, so a newly checked item moves into the selected
            // block at the top on the next render.
            Control.Values = Control.Values.OrderByDescending(i => i.Selected).ThenBy(i => i.Text).ToList();
            StateHasChanged();
        }

        protected override async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
        {
            await base.LoadControlValueAsync(triggerValue, isSearch);
            Control.Loaded = true;
        }

        private void SetValueString(bool doTriggerChange = true)
        {
            OrderBySelected();
            _selectedElements = Control?.Values.Where(i => i.Selected).ToList();
            // Values are joined with a pipe; for example, selected values 3 and 7 give "3|7", and
            // no selection gives an empty string.
            var valueString = string.Join("|", _selectedElements?.Select(i => i.Value));
            Control.ValueString = valueString;
            UpdateSelectAllStatus();
            if (doTriggerChange)
            {
                // Auto-save happens only when the caller asks for it: user toggles, select-all and
                // SetStringValues do, while loading and SelectListItem do not.
                AutoSaveControl();
            }
        }

        private void SetStringValues()
        {
            // Splits the pipe-joined string, so "3|7" marks the items whose Value is 3 or 7 as
            // selected and clears every other item.
            var values = Control?.ValueString.Split('|').ToList();

            if (values.Count > 0)
            {
                for (int i = 0; i < Control.Values.Count; i++)
                {
                    if (values.Contains(Control.Values[i].Value))
                    {
                        Control.Values[i].Selected = true;
                    }
                    else
                    {
                        Control.Values[i].Selected = false;
                    }
                }
                // This rebuild also re-sorts the list, re-joins the string and auto-saves.
                SetValueString();
            }
        }

        private void UpdateSelectAllStatus()
        {
            // With 5 items and 5 selected the flag becomes true, and with 4 selected it becomes
            // false. Equal counts of zero also give true.
            if (Control?.Values?.Count == _selectedElements?.Count)
            {
                _isCheckAll = true;
            }
            else
            {
                _isCheckAll = false;
            }
        }

        private void CheckAllHandler()
        {
            // Every item takes the new select-all value, and then SetValueString rebuilds the
            // string and saves.
            var items = Control?.Values?.Select(i =>
            {
                i.Selected = _isCheckAll;
                return i;
            }).ToList();
            Control.Values = items;
            SetValueString();
        }

        private void TabulationHandler(SelectListItem item)
        {
            // Validation runs only when focus leaves the last item in the list, which happens when
            // tabbing out of it. Blur on any other item does nothing.
            var last = Control?.Values?.Last();
            if (last != null)
            {
                if (last.Equals(item))
                {
                    Control.IsValid();
                }
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The reference is registered with the script helper under the control's ClientId
                // and prefix before validation is initialized.
                RefControl = DotNetObjectReference.Create(this);
                await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
                await InitValidation();
                base.OnAfterRenderAsync(firstRender);
            }
        }

        [JSInvokable("SetVal")]
        public override async Task SetVal(object value)
        {
            await base.SetVal(value);
            // The base stores the value sent from script, and the flags are then rebuilt from
            // ValueString before a re-render.
            SetStringValues();
            StateHasChanged();
        }

        [JSInvokable("ListCount")]
        public int ListCount()
        {
            // Script passes indices in the range 0 to this count minus one to SelectListItem.
            return Control.Values.Count;
        }

        [JSInvokable("SelectListItem")]
        public override void SelectListItem(int index)
        {
            // The index refers to the current sorted order of Values. This call only adds a
            // selection and never clears other items.
            var item = Control.Values.ElementAt(index);
            if (item != null)
            {
                item.Selected = true;
            }
            // ValueString is rebuilt here without an auto-save, so the value-changed notification
            // carries the new selection.
            SetValueString(false);
            Control.NotifyValueChanged();
            StateHasChanged();
        }

        protected override string GetValueForDebug()
        {
            // BControl's ValueString is the same pipe-joined string that SetValueString writes.
            var value = BControl?.ValueString;


            //Nombre + valor
            var componentInfo = $"<strong>{Localizer["Value"]} :</strong> {value} |";

            //Nombre + Cadena acortada + |
            if (value?.Length > 50)
            {
                // Values longer than 50 characters are cut to their first 50, followed by an
                // ellipsis.
                componentInfo = $"<strong>{Localizer["Value"]} :</strong> {value.Substring(0, 50)}... |";
            }

            return componentInfo;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            base.BuildRenderTree(builder);
            // Control stays null until OnInitializedAsync assigns it, and until then only a
            // loading placeholder is rendered.
            if (Control == null)
            {
                builder.OpenComponent<MMControlLoading>(118);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, CssScope);

            builder.OpenElement(2, "div");
            // The editable view is hidden while the control is read-only or loading. The read-only
            // block below uses the opposite read-only class, so at most one of the two views is
            // visible.
            builder.AddAttribute(3, "class", (IsReadOnly() ? "d-none" : "") + " " + (Control.IsLoading ? "d-none" : ""));
            builder.AddAttribute(4, CssScope);
            builder.OpenComponent<MMControlContainer>(5);
            builder.AddAttribute(6, "InputControl", Control);
            builder.AddAttribute(7, "IsLoading", Control.IsLoading);
            builder.AddAttribute(8, "MethodControl", (RenderFragment)BuildMethodControl);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "id", Control.ClientId + "-m-readonly");
            builder.AddAttribute(87, "class", IsReadOnly() ? "" : "d-none");
            builder.AddAttribute(88, CssScope);

            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "m-method-field-row mt-4 mb-4");
            builder.AddAttribute(91, CssScope);

            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "m-method-field-value ");
            builder.AddAttribute(94, CssScope);

            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "tabindex", "-1");
            builder.AddAttribute(97, CssScope);

            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "mm-label");
            builder.AddAttribute(100, CssScope);
            builder.AddContent(101, Control?.DisplayName);
            builder.CloseElement();

            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "attribute-content");
            builder.AddAttribute(105, "id", Control?.ClientId + "-readonly");
            builder.AddAttribute(106, "name", Control?.DisplayName);
            builder.AddAttribute(107, "style", Control?.Style);
            builder.AddAttribute(108, CssScope);
            // With no items the read-only view shows a placeholder; otherwise it lists the text of
            // each selected item.
            if (Control?.Values == null || Control.Values.Count == 0)
            {
                builder.AddMarkupContent(109, "<span " + CssScope + ">(---)</span>");
            }
            else
            {
                builder.OpenElement(110, "ul");
                builder.AddAttribute(111, "class", "mm-ul-items-align");
                builder.AddAttribute(112, CssScope);
                foreach (var item in Control.Values)
                {
                    if (item.Selected)
                    {
                        builder.OpenElement(113, "li");
                        builder.AddAttribute(114, "class", "col-12");
                        builder.AddAttribute(115, "for", "checkbox-option-" + Control.Prefix + "-" + item.Value);
                        builder.AddAttribute(116, CssScope);
                        builder.AddContent(117, item.Text);
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildMethodControl(RenderTreeBuilder builder)
        {
            // A hidden input carries the control's ClientId as its id.
            builder.OpenElement(9, "input");
            builder.AddAttribute(10, "id", Control.ClientId);
            builder.AddAttribute(11, "class", "d-none");
            builder.AddAttribute(12, "type", "hidden");
            builder.AddAttribute(13, CssScope);
            builder.CloseElement();

            // An empty or missing item list shows a no-information message in place of the
            // checkboxes.
            if (Control?.Values == null || Control.Values.Count == 0)
            {
                builder.OpenComponent<SharedUI.Shared.Common.NoInformationMessage>(14);
                builder.CloseComponent();
                return;
            }

            // The "find" list kind adds a search input and a search button above the checkboxes.
            if (Control.ListKind.Equals("find"))
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "mm-select-container principal-container");
                builder.AddAttribute(17, "style", "width:100%;");
                builder.AddAttribute(18, CssScope);
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "mm-select-container-find");
                builder.AddAttribute(21, CssScope);
                builder.OpenElement(22, "input");
                builder.AddAttribute(23, "aria-disabled", "false");
                builder.AddAttribute(24, "placeholder", Localizer["Search..."].Value);
                builder.AddAttribute(25, "autocomplete", "off");
                builder.AddAttribute(26, "tabindex", "0");
                builder.AddAttribute(27, CssScope);
                builder.CloseElement();
                builder.OpenElement(29, "button");
                builder.AddAttribute(30, "class", "mm-list-control-find-btn btn btn-primary");
                builder.AddAttribute(31, "aria-disabled", "false");
                builder.AddAttribute(32, "tabindex", "0");
                builder.AddAttribute(33, CssScope);
                builder.AddMarkupContent(34, "<i class=\"fa-solid fa-magnifying-glass\" " + CssScope + "></i>");
                builder.OpenElement(35, "span");
                builder.AddAttribute(36, CssScope);
                builder.AddContent(37, Localizer["Search"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(38, "div");
            // The wrapper gets the is-invalid class whenever the control is not valid.
            builder.AddAttribute(39, "class", "mm-checkboxes__item " + (Control.IsValidControl ? "" : "is-invalid"));
            builder.AddAttribute(40, CssScope);
            builder.OpenElement(41, "input");
            builder.AddAttribute(42, "class", "mm-checkboxes__input");
            builder.AddAttribute(43, "id", Control.ClientId + "-all");
            builder.AddAttribute(44, "name", Control?.DisplayName);
            builder.AddAttribute(45, "type", "checkbox");
            builder.AddAttribute(46, "aria-describedby", Control.HasHintText ? "hint-text-" + Control.ClientId : "");
            // For example, a required control with 2 selected items reads as its display name, the
            // required text, "Select all /", 2 and "Selected elements.".
            var ariaLabel = string.Concat(
                Control?.DisplayName, " ",
                Control?.Required == true ? Localizer["required"].Value : string.Empty, " ",
                Localizer["Select all"].Value, " /  ",
                _selectedElements?.Count.ToString(), " ",
                Localizer["Selected elements."].Value);
            builder.AddAttribute(47, "aria-label", ariaLabel);
            builder.AddAttribute(48, "checked", BindConverter.FormatValue(_isCheckAll));
            // The binder writes the new checked state into _isCheckAll before CheckAllHandler
            // copies it to every item.
            builder.AddAttribute(49, "onchange", EventCallback.Factory.CreateBinder<bool>(this, value =>
            {
                _isCheckAll = value;
                CheckAllHandler();
            }, _isCheckAll));
            // This tells the renderer that the onchange handler updates "checked", which keeps the
            // DOM checkbox in step with the bound value.
            builder.SetUpdatesAttributeName("checked");
            builder.AddAttribute(50, CssScope);
            builder.CloseElement();
            builder.OpenElement(52, "label");
            builder.AddAttribute(53, "class", "mm-checkboxes__label");
            builder.AddAttribute(54, "for", Control.ClientId + "-all");
            builder.AddAttribute(55, CssScope);
            builder.AddContent(56, Localizer["Select all"].Value);
            builder.AddContent(57, " /  ");
            builder.AddContent(58, _selectedElements?.Count);
            builder.AddContent(59, " ");
            builder.AddContent(60, Localizer["Selected elements."].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(61, "<hr " + CssScope + ">");

            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "mm-checkboxes-scroll mm-checkboxes " + (Control.IsValidControl ? "" : "mm-is-invalid"));
            builder.AddAttribute(64, CssScope);
            var index = 0;
            foreach (var selectItem in Control?.Values)
            {
                var item = selectItem;
                // Ids use the loop index, so they follow each item's sorted position. The
                // read-only list's "for" attribute is built from Prefix and Value instead.
                var optionId = "checkbox-option-" + Control?.ClientId + "-" + index;

                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "mm-checkboxes__item");
                builder.AddAttribute(67, CssScope);
                builder.OpenElement(68, "input");
                builder.AddAttribute(69, "type", "checkbox");
                builder.AddAttribute(70, "class", "mm-checkboxes__input");
                builder.AddAttribute(71, "id", optionId);
                builder.AddAttribute(72, "name", Control.DisplayName);
                // Leaving any checkbox passes that box's own item to TabulationHandler.
                builder.AddAttribute(73, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, e => TabulationHandler(item)));
                builder.AddAttribute(74, "style", Control.IsValidControl ? "" : "border-color: red 2px solid;");
                builder.AddAttribute(75, "checked", BindConverter.FormatValue(item.Selected));
                // Toggling a box sets that item's flag, and SetValueString then re-sorts the list,
                // updates ValueString and the select-all state, and auto-saves.
                builder.AddAttribute(76, "onchange", EventCallback.Factory.CreateBinder<bool>(this, value =>
                {
                    item.Selected = value;
                    SetValueString();
                }, item.Selected));
                builder.SetUpdatesAttributeName("checked");
                builder.AddAttribute(77, CssScope);
                builder.CloseElement();
                builder.OpenElement(79, "label");
                builder.AddAttribute(80, "class", "mm-checkboxes__label");
                builder.AddAttribute(81, "for", optionId);
                builder.AddAttribute(82, CssScope);
                builder.AddContent(83, item.Text ?? "");
                builder.CloseElement();
                builder.CloseElement();
                index++;
            }
            builder.CloseElement();
        }
    }
}
