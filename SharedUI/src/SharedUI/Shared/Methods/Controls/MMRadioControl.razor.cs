/*
 * Renders a radio-button group from the control's catalog values and keeps each item's Selected
 * flag in step with Control.ValueString. Initialisation casts the base control to RadioControl,
 * reads the catalog and takes the first preselected item as the current value. After the first
 * render the component registers a .NET reference with script, so script can call SetVal,
 * ListCount and SelectListItem. User clicks go through OnChange, which moves the Selected flag and
 * then auto-saves. In read-only mode the radio group is hidden with d-none, and
 * AttributeManagement shows the value instead.
 */
using Metis.Domain.Common.Controls;
using Metis.WebUI.Shared.Common;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Common;
using SharedUI.Shared.Methods.Controls;
using SharedUI.Shared.Services;


namespace SharedUI.Shared.Methods.Controls
{
    public class MMRadioControl : MMBaseControl
    {
        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = default!;

        public DotNetObjectReference<MMRadioControl> RefControl = default!;
        
        private RadioControl Control { get; set; } = default!;
        private List<Values> Elements = new();
        private string ReadonlyValue = "";

        protected override async Task OnInitializedAsync()
        {

            await base.OnInitializedAsync();
            // The cast runs after base initialisation; a BControl that is not a RadioControl
            // throws InvalidCastException here.
            Control = (RadioControl)BControl;

            await GetItems();
            // Loaded starts false when MethodStorage.Model reports this control as an observer of
            // another control, and LoadControlValueAsync sets it to true later; otherwise it is
            // true at once.
            Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);

        }

        /// <summary>
        /// The items are re-read only when the context value is a catalog with a non-null catalog;
        /// any other value leaves Elements and ValueString as they were.
        /// </summary>
        protected async override Task LoadContextValue()
        {
            if (Control?.ControlValue != null)
            {
                if (Control.ControlValue.isCatalog == true)
                {
                    if (Control?.ControlValue.catalog != null)
                    {
                        await GetItems();
                    }
                }
            }
        }

        /// <summary>
        /// Works synchronously and returns a completed task. With no catalog nothing changes, and
        /// when several items are flagged Selected the first one wins: for values a, b(Selected),
        /// c(Selected), ValueString becomes "b".
        /// </summary>
        Task GetItems()
        {
            var elements = Control?.ControlValue?.catalog?.values;
            if (elements != null)
            {
                Elements = elements;
                var selectedItem = elements.Where(i => i.Selected == true).FirstOrDefault();
                // With no preselected item, ValueString keeps whatever it held before.
                if (selectedItem != null)          
                {
                    Control.ValueString = selectedItem.Value;
                    ReadonlyValue = selectedItem.Text;
                }
            }
            return Task.CompletedTask;           
        
        }


        protected async override Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
        {
            // Loaded is set only after the base load has finished, so a control that started
            // unloaded is marked loaded once its value arrives.
            await base.LoadControlValueAsync(triggerValue, isSearch);
            Control.Loaded = true;
        }


        /// <summary>
        /// OnChange Event Radiobutton
        /// Update Control.ValueString
        /// be careful
        /// this method only change data when click on the radio button
        /// </summary>
        /// <param name="args"></param>       
        void OnChange(ChangeEventArgs args)
        {
            // args.Value is the clicked input's value attribute, which BuildRenderTree sets to the
            // item's Value.
            Control.ValueString = args.Value.ToString();

            // Only the first item flagged Selected is cleared before the new one is marked.
            var currentValue = Control.ControlValue.catalog.values.Find(i => i.Selected == true);
            if (currentValue != null)
                currentValue.Selected = false;

            // Matching here is exact and case-sensitive, unlike SetVal, which lowercases both
            // sides.
            var newValue = Control.ControlValue.catalog.values.Find(i => i.Value.Equals(Control.ValueString));
            if (newValue != null)
                newValue.Selected = true;

            // The save runs after the flags are updated, so it sees the new selection.
            AutoSaveControl();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Registration happens once, on the first render only, so script receives a single
            // reference per component instance.
            if (firstRender)
            {
                RefControl = DotNetObjectReference.Create(this);             
                // The client id and prefix are sent together with the reference, so script can
                // reach this instance's JSInvokable methods.
                await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
                // Validation is set up after the reference is registered with script.
                await InitValidation();
                base.OnAfterRenderAsync(firstRender);

            }

        }



        [JSInvokable("SetVal")]
        public override async Task SetVal(object value)
        {
            // Matches case-insensitively by comparing lowercased strings, so "YES" selects the
            // item with value "yes". Other Selected flags are cleared before the match is marked.
            var newValue = Control?.ControlValue?.catalog?.values.FirstOrDefault(v => v.Value.ToLower().Equals(value.ToString().ToLower()));
            if (newValue != null)
            {
                Control.ControlValue.catalog.values.ForEach(v => v.Selected = false);
                newValue.Selected = true;
            }

            await base.SetVal(value);
        }

        /// <summary>
        /// The returned count is one past the highest index that SelectListItem accepts.
        /// </summary>
        [JSInvokable("ListCount")]
        public int ListCount()
        {
            return Control.ControlValue.catalog.values.Count;
        }

        [JSInvokable("SelectListItem")]
        public override void SelectListItem(int index)
        {
            // ElementAt throws for an index below 0 or at or above ListCount. Other selected items
            // are cleared, and nothing is saved.
            var catalog = Control.ControlValue.catalog.values.ElementAt(index);
            if (catalog != null)
            {
                Control.ControlValue.catalog.values.ForEach(v => v.Selected = false);
                catalog.Selected = true;
                Control.ValueString = catalog.Value;
            }
            StateHasChanged();
        }

        /// <summary>
        /// Each sequence number is a fixed literal per source position, as the render tree diff
        /// expects. Keep each one unique and unchanged when editing. While Control is null, only
        /// the loading placeholder is shown.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            base.BuildRenderTree(builder);
            if (Control != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "b-n0key7e3r5");
                builder.OpenElement(2, "div");
                // The editable group is hidden in read-only mode, and the read-only div below does
                // the reverse, so exactly one of them is visible.
                builder.AddAttribute(3, "class", IsReadOnly() ? "d-none" : "");
                builder.AddAttribute(4, "b-n0key7e3r5");
                builder.OpenComponent<MMControlContainer>(5);
                builder.AddAttribute(6, "InputControl", Control);
                builder.AddAttribute(7, "IsLoading", Control.IsLoading);

                // The fragment is handed to MMControlContainer as its MethodControl parameter and
                // runs when the container renders it.
                RenderFragment methodControl = builder2 =>
                {
                    // The aria label is the display name followed by the localized "required" text
                    // when Required is set. Otherwise it is the name and a trailing space.
                    var requiredText = (Control?.Required ?? false) ? Localizer["required"].Value : string.Empty;
                    var ariaLabel = Control?.DisplayName + " " + requiredText;

                    builder2.OpenElement(9, "div");
                    builder2.AddAttribute(10, "id", Control?.ClientId);
                    builder2.AddAttribute(11, "role", "radiogroup");
                    builder2.AddAttribute(12, "class", "focused mm-radio-group " + (Control.IsValidControl ? "" : "mm-is-invalid") + " " + (Control.IsLoading ? "d-none" : ""));
                    builder2.AddAttribute(13, "aria-label", ariaLabel);
                    builder2.AddAttribute(14, "b-n0key7e3r5");
                    if (Control.ControlValue != null)
                    {
                        if (Control.ControlValue.isCatalog && Control.ControlValue.catalog != null)
                        {
                            int index = 0;
                            foreach (var item in Control.ControlValue.catalog.values)
                            {
                                // Ids follow the pattern shown here. With ClientId "q1", the items
                                // get "q1-item", "q1-1-item" and "q1-2-item".
                                string itemId = index == 0 ? Control.ClientId + "-item" : $"{Control.ClientId}-{index}-item";

                                builder2.OpenElement(15, "div");
                                builder2.AddAttribute(16, "class", "form-check");
                                builder2.AddAttribute(17, "b-n0key7e3r5");
                                builder2.OpenElement(18, "input");
                                builder2.AddAttribute(19, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
                                builder2.AddAttribute(20, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
                                builder2.AddAttribute(21, "aria-describedby", Control.HasHintText ? "hint-text-" + Control.ClientId : "");
                                builder2.AddAttribute(22, "class", "form-check-input");
                                builder2.AddAttribute(23, "type", "radio");
                                // A shared name per control makes the browser treat the inputs as
                                // one group, so only one can be checked at a time.
                                builder2.AddAttribute(24, "name", "radioGroup-" + Control.ClientId);
                                builder2.AddAttribute(25, "id", itemId);
                                // Checked comes from the Selected flag, so a re-render after
                                // SetVal or SelectListItem shows the new choice.
                                builder2.AddAttribute(26, "checked", item.Selected);
                                builder2.AddAttribute(27, "value", item.Value);
                                builder2.AddAttribute(28, "b-n0key7e3r5");
                                builder2.CloseElement();
                                builder2.AddMarkupContent(29, "\r\n\r\n                                        ");
                                builder2.OpenElement(30, "label");
                                builder2.AddAttribute(31, "class", "form-check-label");
                                builder2.AddAttribute(32, "style", "width:45rem; ");
                                // The label's for points at the input id, so clicking the text
                                // selects the radio.
                                builder2.AddAttribute(33, "for", itemId);
                                builder2.AddAttribute(34, "b-n0key7e3r5");
                                builder2.AddContent(35, item.Text);
                                builder2.CloseElement();
                                builder2.CloseElement();
                                index++;
                            }
                        }
                    }
                    builder2.CloseElement();
                };

                builder.AddAttribute(8, "MethodControl", methodControl);
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(36, "\r\n\r\n        ");
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "id", Control.ClientId + "-m-readonly");
                builder.AddAttribute(39, "class", IsReadOnly() ? "" : "d-none");
                builder.AddAttribute(40, "b-n0key7e3r5");
                builder.OpenComponent<AttributeManagement>(41);
                builder.AddAttribute(42, "Control", Control);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<MMControlLoading>(43);
                builder.CloseComponent();
            }
        }


    }
}
