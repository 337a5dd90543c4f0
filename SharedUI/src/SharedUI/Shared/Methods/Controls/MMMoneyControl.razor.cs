/*
 * A Blazor money input that keeps two strings on a MoneyControl: ValueString is the text shown in
 * the box, and ValueDecimalStr holds the unformatted entry. On init it defaults decimal digits and
 * loads any context value in formatted form. Focus puts the unformatted text back in the box for
 * editing. Input and blur update both strings and call AutoSaveControl, which validates, reformats
 * and saves through the base class. After the first render, JavaScript gets a .NET reference so
 * script can read and write the value through GetVal and SetVal.
 */
#pragma warning disable BL0005
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Metis.Domain.Common.Controls;
using SharedUI.Helpers;
using System.Globalization;
using Metis.Domain.Common.Extensions;
using Metis.WebUI.Shared.DataModel.Control.View;

namespace SharedUI.Shared.Methods.Controls
{
    public partial class MMMoneyControl : MMBaseControl
    {
        public DotNetObjectReference<MMMoneyControl> RefControl;

        private MoneyControl Control { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            Control = (MoneyControl)BControl;

            // The negated check also catches zero and negative digits; if the system setting is
            // also not positive, 2 is used.
            if (!(Control.DecimalDigits > 0))
            {
                Control.DecimalDigits = State.SystemInfo.DecimalDigits > 0
                    ? State.SystemInfo.DecimalDigits
                    : 2;
            }

            LoadContextValue();

            // A control that observes another starts unloaded, and LoadControlValueAsync marks it
            // loaded once its value arrives.
            Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
        }

        protected override async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
        {
            await base.LoadControlValueAsync(triggerValue, isSearch);
            Control.Loaded = true;
        }

        protected override Task LoadContextValue()
        {
            if (Control?.ControlValue != null
                && Control?.ControlValue.item != null)
            {
                if (!string.IsNullOrEmpty(Control?.ControlValue.item.value))
                {
                    Control.ValueString = Control?.ControlValue.item.value;
                    Control.ValueDecimalStr = Control.ValueString;

                    Control.SetFormattedValue();
                }
                else
                {
                    Control.ValueString = "";
                    Control.ValueDecimalStr = Control.ValueString;
                }
            }

            return Task.CompletedTask;
        }

        private void OnInput(ChangeEventArgs e)
        {
            if (Control == null) return;
            Control.ValueString = e.Value.ToString();
            Control.ValueDecimalStr = Control.ValueString;

            AutoSaveControl(e.Value.ToString());
        }

        private void OnFocus()
        {
            if (Control == null) return;
            // The box shows the unformatted value while focused, so the user edits plain digits
            // rather than currency text.
            Control.ValueString = Control.ValueDecimalStr;
        }

        protected override void OnBlur(FocusEventArgs args)
        {
            if (Control == null) return;
            // These zero spellings are normalised to "0" with ValueDecimal 0 before the parse
            // check below.
            if (Control.ValueString.Equals("$0.0")
                || Control.ValueString.Equals("0.0")
                || Control.ValueString.Equals("0"))
            {
                Control.ValueString = "0";
                Control.ValueDecimalStr = Control.ValueString;
                Control.ValueDecimal = 0;
            }

            // Text that cannot be parsed as currency in the current culture, such as "abc", clears
            // both strings and sets ValueDecimal to null.
            if (!decimal.TryParse(Control.ValueString, NumberStyles.Currency, CultureInfo.CurrentCulture.NumberFormat, out _))
            {
                Control.ValueString = string.Empty;
                Control.ValueDecimalStr = Control.ValueString;
                Control.ValueDecimal = null;
            }

            AutoSaveControl();
        }

        protected override void AutoSaveControl()
        {
            if (Control == null) return;
            var str = Control.StrToMoney(Control.ValueDecimalStr);
            if (Control.ValueString.Equals(str)) // If value did not change by user, do not save into Model
                return;
            // The typed text becomes the new unformatted value before validation, and ValueString
            // is then replaced by its formatted display form.
            Control.ValueDecimalStr = Control.ValueString;

            Control.IsValid();

            Control.ValueString = Control.GetFormattedStringValue();
            base.AutoSaveControl();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The reference is created only on the first render, so script registration
                // happens once.
                RefControl = DotNetObjectReference.Create(this);
                await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());

                await InitValidation();

                base.OnAfterRenderAsync(firstRender);
            }
        }

        [JSInvokable]
        public override object GetVal()
        {
            if (Control != null)
            {
                // Zero is passed as the default for the requested type.
                return Control.GetStrongValueByType(decimal.Zero);
            }

            return decimal.Zero;
        }

        [JSInvokable]
        public override async Task SetVal(object value)
        {
            await base.SetVal(value);

            // The value from script is stored unformatted, then the display string is formatted
            // from it and the component re-renders.
            Control.ValueDecimalStr = value.OrEmpty("");
            Control.SetFormattedValue();
            StateHasChanged();
        }
    }
}
