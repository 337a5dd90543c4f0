/*
 * Backs a plain text input for decimal numbers whose state lives on the NumericControl taken from
 * the base control. On init it fills in missing decimal digits and marks the control loaded unless
 * it observes another control. Stored values, context values and values set from JavaScript go
 * into the raw ValueDecimalStr and are formatted into ValueString for display. On focus the raw
 * text goes back into the input, and on blur text that does not parse is cleared before saving.
 * AutoSaveControl saves only when the displayed text differs from a rounded, formatted form of the
 * raw text.
 */
using Metis.Domain.Common.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System.Dynamic;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Metis.Domain.Common.Controls;
using Microsoft.Extensions.Logging;
using SharedUI;
using SharedUI.Shared.Common;
using SharedUI.Shared.Methods.Filters;
using Metis.WebUI.Shared.Common;
using System.Diagnostics.Metrics;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Web;
using System;
using Microsoft.Extensions.Localization;
using Blazored.LocalStorage;
using SharedUI.Helpers;

namespace SharedUI.Shared.Methods.Controls
{
    public class MMNumericControl : MMBaseControl
    {
        [Inject]
        private IJSRuntime js { get; set; } = null;
        [Inject]
        private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null;
        /// <summary>
        /// The same object as BControl, cast once in OnInitializedAsync; most handlers return early
        /// while it is still null.
        /// </summary>
        private NumericControl Control { get; set; }
        /// <summary>
        /// Created on first render and passed to JavaScript so script code can call the JSInvokable
        /// GetVal and SetVal on this instance.
        /// </summary>
        public DotNetObjectReference<MMNumericControl> RefControl;

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // A direct cast, so a BControl of another type throws InvalidCastException here.
            Control = (NumericControl)BControl;

            // The negated test also catches zero and negative values. Example: DecimalDigits 0
            // with a system value of 3 becomes 3, and with a system value of 0 it becomes 2.
            if (!(Control.DecimalDigits > 0))
            {
                Control.DecimalDigits = State.SystemInfo.DecimalDigits > 0 ? State.SystemInfo.DecimalDigits : 2;
            }

            // A control that observes another starts unloaded; LoadControlValueAsync sets Loaded
            // to true once its value has been fetched.
            Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
        }

        protected override async Task LoadContextValue()
        {
            await base.LoadContextValue();

            if (Control?.ControlValue != null && !Control.ControlValue.IsUseful())
            {
                if (Control.ControlValue.item != null && !string.IsNullOrEmpty(Control.ControlValue?.item.value))
                {
                    // The stored text is kept unformatted in ValueDecimalStr for OnFocus to
                    // restore, and only ValueString is turned into the display form by
                    // SetFormattedValue.
                    Control.ValueString = Control?.ControlValue.item.value;
                    Control.ValueDecimalStr = Control.ValueString;
                    Control.SetFormattedValue();
                }
                else
                {
                    // A missing or empty item clears both strings, so no earlier value stays on
                    // screen.
                    Control.ValueString = "";
                    Control.ValueDecimalStr = Control.ValueString;
                }
            }
        }

        protected override async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
        {
            await base.LoadControlValueAsync(triggerValue, isSearch);

            Control.Loaded = true;
        }
        protected override void AutoSaveControl()
        {
            if (Control == null) return;
            //para não chamar multiplas vezes

            string valStr = StrToValidNumeric();
            // This is an ordinal text comparison. Example with DecimalDigits 2 in a culture using
            // '.': a raw '3.5' yields '3.50', which differs from '3.5', so the save runs. A
            // ValueString already equal to that text skips it.
            if (Control.ValueString.Equals(valStr))
            { }
            else
            {
                // The raw text is copied before ValueString is overwritten with the formatted
                // text, so OnFocus can still show unformatted input.
                Control.ValueDecimalStr = Control.ValueString;
                Control.IsValid();
                Control.ValueString = Control.GetFormattedStringValue();
                // Listeners are notified before the base save runs.
                Control.NotifyValueChanged();

                base.AutoSaveControl();
            }
        }
        protected override void OnBlur(FocusEventArgs args)
        {
            if (Control is null) return;
            // '0.0' is normalised to '0' in all three fields before the parse check below.
            if (Control.ValueString != null && Control.ValueString.Equals("0.0"))
            {
                Control.ValueString = "0";
                Control.ValueDecimalStr = "0";
                Control.ValueDecimal = default;
            }

            // Text that decimal.TryParse rejects in the current culture clears all three fields,
            // so the save below works from an empty value.
            if (!decimal.TryParse(Control?.ValueString.OrEmpty(), out _))
            {
                Control.ValueString = string.Empty;
                Control.ValueDecimalStr = string.Empty;
                Control.ValueDecimal = default(decimal);
            }

            AutoSaveControl();
        }

        /// <summary>
        /// Parses ValueDecimalStr with Convert.ToDecimal in the current culture and falls back to 0
        /// on any exception, such as an empty string. It rounds to one decimal place and formats
        /// with N and DecimalDigits. Example: '2.46' with 2 digits gives 2.5, which becomes '2.50'.
        /// </summary>
        private string StrToValidNumeric()
        {
            if (Control == null) return "0";

            decimal auxDecimal;
            try
            {
                auxDecimal = Convert.ToDecimal(Control.ValueDecimalStr);
            }
            catch
            {
                auxDecimal = default;
            }

            // Math.Round on a decimal rounds halves to even by default, e.g. 0.25 gives 0.2 and
            // 0.35 gives 0.4.
            auxDecimal = Math.Round(auxDecimal, 1);

            var auxVal = auxDecimal.ToString($"N{Control.DecimalDigits}");
            return auxVal;
        }

        /// <summary>
        /// Runs on each keystroke. The typed text goes into both strings, and the string overload
        /// of AutoSaveControl then gets the same text.
        /// </summary>
        private void OnInput(ChangeEventArgs e)
        {
            if (Control == null) return;
            Control.ValueString = e.Value.ToString();
            Control.ValueDecimalStr = Control.ValueString;
            AutoSaveControl(e.Value.ToString());

        }
        /// <summary>
        /// Editing starts from the unformatted number kept in ValueDecimalStr; an empty
        /// ValueDecimalStr leaves the display unchanged.
        /// </summary>
        private void OnFocus()
        {
            if (Control is null) return;
            if (!Control.ValueDecimalStr.Equals(""))
            {
                Control.ValueString = Control.ValueDecimalStr;
            }
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only the first render registers the JavaScript reference, sets up validation and
            // calls the base method; later renders do nothing here.
            if (firstRender)
            {
                RefControl = DotNetObjectReference.Create(this);
                await JS.DotNetHelperAddControl(RefControl, Control.ClientId, Control.GetPrefix());
                await InitValidation();
                await base.OnAfterRenderAsync(firstRender);
            }
        }
        protected override async Task ControlValueChanged(object sender, ControlValueEventArg e)
        {
            await base.ControlValueChanged(sender, e);
        }

        [JSInvokable("GetVal")]
        public override object GetVal()
        {
            if (Control != null)
            {
                // Returns the control value typed as decimal, or a double 0 when there is no
                // control.
                var valor = Control.GetStrongValueByType(decimal.Zero);

                return valor;
            }

            return ((double)0);
        }

        [JSInvokable("SetVal")]
        public override async Task SetVal(object value)
        {
            await base.SetVal(value);
            // StateHasChanged is needed because a call coming from JavaScript does not trigger a
            // re-render on its own.
            Control.ValueDecimalStr = value.OrEmpty();
            Control.SetFormattedValue();
            StateHasChanged();
        }

        #region Render
        /// <summary>
        /// Renders the editable input inside MMControlContainer next to an AttributeManagement
        /// read-only view. IsReadOnly hides one of the two with d-none, so both stay in the tree.
        /// Until Control is set, a loading placeholder is shown instead.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            base.BuildRenderTree(__builder);

            if (Control != null)
            {
                //inputs
                __builder.OpenElement(0, "div");
                //normal pages
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "class", IsReadOnly() ? "d-none" : "");
                __builder.OpenComponent<MMControlContainer>(3);
                __builder.AddAttribute(4, "InputControl", Control);
                __builder.AddAttribute(5, "IsLoading", Control.IsLoading);
                __builder.AddAttribute(6, "MethodControl", (RenderFragment)(__builder2 =>
                {
                    //content
                    __builder2.OpenElement(7, "input");
                    __builder2.AddAttribute(8, "id", Control.ClientId);
                    // Shows the formatted text, or the raw text while the input has focus after
                    // OnFocus.
                    __builder2.AddAttribute(9, "value", Control.ValueString);
                    __builder2.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
                    __builder2.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, AutoSaveControl));
                    __builder2.AddAttribute(12, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocus));
                    __builder2.AddAttribute(13, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
                    // While loading, the input is hidden with d-none but stays rendered.
                    __builder2.AddAttribute(14, "class", "form-control form-control-lg mm-input " + (Control.IsLoading ? "d-none" : ""));
                    __builder2.AddAttribute(15, "type", "text");
                    __builder2.AddAttribute(16, "min", Control?.MinValue);
                    __builder2.AddAttribute(17, "max", Control?.MaxValue);
                    // Points to the hint element only when the control has hint text.
                    __builder2.AddAttribute(18, "aria-describedby", Control.HasHintText ? "hint-text-" + Control.ClientId : "");

                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
                __builder.CloseElement();

                //readonly
                __builder.AddMarkupContent(19, "\r\n\r\n        ");
                __builder.OpenElement(20, "div");
                __builder.AddAttribute(21, "id", Control.ClientId + "-m-readonly");
                __builder.AddAttribute(22, "class", IsReadOnly() ? "" : "d-none");
                __builder.OpenComponent<AttributeManagement>(23);
                __builder.AddAttribute(24, "Control", Control);
                __builder.CloseComponent();
                __builder.CloseElement();

                __builder.CloseElement();

            }
            else
            {
                __builder.OpenComponent<MMControlLoading>(25);
                __builder.CloseComponent();
            }
        }
        #endregion
    }
}
