/*
 * Renders an integer input for the IntegerControl behind the base control, keeping only digits as
 * the user types and exposing the value to JavaScript. Initialization casts the base control and
 * leaves it unloaded while it observes other controls. LoadControlValueAsync then marks it loaded.
 * On first render the component registers a .NET reference under the control's client id and
 * prefix, so script can call GetVal and SetVal, and then starts validation. The render tree shows
 * either the editable input or a read-only view, depending on IsReadOnly, or a loading placeholder
 * while Control is still null.
 */
using Metis.Domain.Common.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AnyClone;

namespace SharedUI.Shared.Methods.Controls
{
    public class MMIntegerControl : MMBaseControl
    {
        [Inject]
        private IJSRuntime js { get; set; } = null!;
        [Inject]
        private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null!;
        /// <summary>
        /// Matches any character that is not an ASCII digit. OnInput removes every match, so minus
        /// signs, decimal separators and exponent letters never reach the stored value.
        /// </summary>
        private String regexInteger = "[^0-9]";
        private IntegerControl Control { get; set; }
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            Control = (IntegerControl)BControl;
            // Loaded stays false while the control observes any other control.
            // LoadControlValueAsync sets it to true once the base class has loaded a value.
            Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
        }
        private void OnInput(ChangeEventArgs e)//para gestionar los keypress
        {
            // Example: "-12a3" becomes "123", and empty input stays empty. The cleaned text is
            // written back to the event and to ValueString before ChangingValue runs, so the base
            // handler only sees digits.
            var t = Regex.Replace(e.Value.ToString(), regexInteger, "");
            e.Value = t;
            Control.ValueString = t;
            ChangingValue(e);
        }
        /// <summary>
        /// Created once on first render and handed to script, so later script calls reach this same
        /// component instance.
        /// </summary>
        public DotNetObjectReference<MMIntegerControl> RefControl;
        ElementReference? htmlInput { get; set; }
        protected override async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
        {
            await base.LoadControlValueAsync(triggerValue, isSearch);
            Control.Loaded = true;
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Registration has to happen before InitValidation, so that script can already
                // find this instance under the control's client id and prefix.
                RefControl = DotNetObjectReference.Create(this);
                await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
                await InitValidation();
                base.OnAfterRenderAsync(firstRender);
            }
        }
        [JSInvokable]
        public override object GetVal()
        {
            // Returns 0 while Control is not yet set. Otherwise it asks for an Int32 with 0 as the
            // default value.
            return Control == null ? 0 : Control.GetStrongValueByType<Int32>(0);
        }
        [JSInvokable]
        public override async Task SetVal(object value)
        {
            await base.SetVal(value);
            // Reformats the stored value (the formatter reads ValueDecimalStr) after the base
            // class sets it, then re-renders so the input shows the new text.
            Control.ValueDecimalStr = value?.ToString();
            Control.SetFormattedValue();
            StateHasChanged();
        }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            base.BuildRenderTree(builder);
            if (Control != null)
            {
                builder.OpenElement(0, "div");
                builder.OpenElement(1, "div");
                // The editable block and the read-only block further down are both always rendered
                // and toggled with d-none. Changing IsReadOnly therefore only swaps classes.
                builder.AddAttribute(2, "class", IsReadOnly() ? "d-none" : "");
                builder.OpenComponent<MMControlContainer>(3);
                builder.AddAttribute(4, "InputControl", (InputControlBase)Control);
                builder.AddAttribute(5, "IsLoading", Control.IsLoading);
                builder.AddAttribute(6, "MethodControl", (RenderFragment)(content =>
                {
                    content.OpenElement(7, "input");
                    content.AddAttribute(8, "id", Control?.ClientId);
                    content.AddAttribute(9, "aria-describedby", Control.HasHintText ? "hint-text-" + Control.ClientId : "");
                    content.AddAttribute(10, "class", "form-control form-control-lg mm-input " + (Control.IsValidControl ? "" : " mm-is-invalid ") + " " + (Control.IsLoading ? "d-none" : ""));
                    content.AddAttribute(11, "type", "number");
                    content.AddAttribute(12, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
                    content.AddAttribute(13, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
                    // The value is formatted with the invariant culture, and the onchange binder
                    // writes the text back to ValueString. SetUpdatesAttributeName marks value as
                    // the attribute that binder updates.
                    content.AddAttribute(14, "value", BindConverter.FormatValue(Control.ValueString, CultureInfo.InvariantCulture));
                    content.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Control.ValueString = value, Control.ValueString, CultureInfo.InvariantCulture));
                    content.SetUpdatesAttributeName("value");
                    content.AddElementReferenceCapture(16, element => htmlInput = element);
                    content.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseElement();
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "id", Control.ClientId + "-m-readonly");
                builder.AddAttribute(20, "class", IsReadOnly() ? "" : "d-none");
                builder.OpenComponent<SharedUI.Shared.Common.AttributeManagement>(21);
                builder.AddAttribute(22, "Control", (InputControlBase)Control);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Shown until OnInitializedAsync has cast the base control into Control.
                builder.OpenComponent<MMControlLoading>(23);
                builder.CloseComponent();
            }
        }
    }
}
