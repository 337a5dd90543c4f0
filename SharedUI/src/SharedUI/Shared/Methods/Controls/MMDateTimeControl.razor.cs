/*
 * Renders a date-and-time field for a form control and keeps the picker's selected value in step
 * with the control's stored string. Initialization casts the shared base control, picks a display
 * format from the UI culture, and seeds SelectedDate from the default or the context value. Picker
 * edits flow from SelectedDate through ValidateDateTime into ValueString and autosave. After the
 * first render the component registers itself with script, which can then push a value back
 * through SetVal. Loaded is false for a control that observes another control, and
 * LoadControlValueAsync sets it true.
 */
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Extensions;
using AnyClone;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Common;
using Syncfusion.Blazor.Calendars;
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace SharedUI.Shared.Methods.Controls
{
    public class MMDateTimeControl : MMBaseControl
    {
        [Inject]
        IStringLocalizer<Resources> Localizer { get; set; }
        /// <summary>
        /// Nullable value bound two ways to the picker, where null means no date is chosen;
        /// ValidateDateTime formats it into Control.ValueString.
        /// </summary>
        DateTime? SelectedDate { get; set; }
        public Metis.Domain.Common.Controls.DateTimeControl Control { get; set; }
        string _ariaDescribedBy { get; set; }
        string _ariaLabel { get; set; }

        /// <summary>
        /// Handle passed to script on the first render so that script can call SetVal; it stays
        /// null until then.
        /// </summary>
        public DotNetObjectReference<MMDateTimeControl> RefControl = null;

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // The explicit cast requires BControl to be a DateTimeControl; the steps after it use
            // null-conditional access or null checks, so a null control still gets through
            // initialization.
            Control = (Metis.Domain.Common.Controls.DateTimeControl)BControl;
            _ariaDescribedBy = $"{Control?.DisplayName}-error";
            // Called for its side effect of setting _format; the returned string is ignored.
            GetDateFormat();
            // The default is used only when no usable stored string exists, so a saved value is
            // not replaced here; LoadContextValue below may set SelectedDate again.
            if (Control != null && !Control.ValueString.IsUseful())
                SelectedDate = GetValidNullableDateTime(Control?.DefaultValue);
            _ariaLabel = $"{Control?.DisplayName} {(Control?.Required == true ? Localizer["required"] : string.Empty)}. {Localizer["Press Alt+Dawn Arrow to access the calendar"]}";
            await LoadContextValue();
            if (Control != null)
                Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
        }

        protected async override Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
        {
            await base.LoadControlValueAsync(triggerValue, isSearch);
            Control.Loaded = true;
        }
        /// <summary>
        /// Takes the value from the context item when the control has one; otherwise it falls back
        /// to the default, but only while ValueString is still empty. When ControlValue exists but
        /// has no item, nothing changes.
        /// </summary>
        protected override Task LoadContextValue()
        {
            if (Control?.ControlValue != null)
            {
                if (Control?.ControlValue.item != null)
                {
                    Control.ValueString = Control?.ControlValue.item.value;
                    SelectedDate = GetValidNullableDateTime(Control?.ValueString);
                }
            }
            else
            {
                if (Control != null && Control.DefaultValue.IsUseful() && !Control.ValueString.IsUseful())
                {
                    Control.ValueString = Control.DefaultValue.ToString();
                    SelectedDate = GetValidNullableDateTime(Control?.ValueString);
                }
            }
            return Task.CompletedTask;
        }


        void ValidateDateTime()
        {
            // Saves the value with a fixed 24-hour pattern whatever _format shows, so a pick of
            // 2:30 PM is stored with the time 14:30:00. Clearing the picker stores null, and
            // AutoSaveControl then persists the value.
            Control.ValueString = SelectedDate?.ToString("yyyy-MM-dd HH:mm:ss");
            AutoSaveControl();
        }

        /// <summary>
        /// Accepts a DateTime as it is; otherwise it parses the value's text with DateTime.TryParse
        /// under the current culture. Unparsable or empty input gives null instead of throwing.
        /// </summary>
        protected DateTime? GetValidNullableDateTime(object value)
        {
            DateTime? result = null;

            if (value is DateTime dateTime)
            {
                result = dateTime;
            }
            else if (DateTime.TryParse(value.OrEmpty(), out DateTime parsedDate))
            {
                result = parsedDate;
            }

            return result;
        }

        string _format = "yyyy-MM-dd h:mm tt";
        /// <summary>
        /// Chooses the picker's display pattern: day-first for es-MX and year-first otherwise, both
        /// with a 12-hour clock and an AM/PM marker. It affects display only, not the stored
        /// string.
        /// </summary>
        private string GetDateFormat()
        {
            _format = "yyyy-MM-dd h:mm tt";
            if (CultureInfo.CurrentUICulture.Name.Equals("es-MX", StringComparison.InvariantCultureIgnoreCase))
            {
                _format = "dd-MM-yyyy h:mm tt";
            }
            return _format;
        }

        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            // Registration and validation setup run only on the first render; later renders skip
            // them and the base call too.
            if (firstRender)
            {
                RefControl = DotNetObjectReference.Create(this);
                // Registers the .NET reference with script under the control's client id and
                // prefix, which is what lets script invoke SetVal.
                await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
                await InitValidation();
                await base.OnAfterRenderAsync(firstRender);
            }
        }

        [JSInvokable("SetVal")]
        public void SetVal(object value)
        {
            // A value from script may be a DateTime or text; anything unparsable clears the date.
            var fechaTime = GetValidNullableDateTime(value);
            SelectedDate = fechaTime;
            // Nullable ToString gives an empty string for null and otherwise the current culture's
            // general format, which differs from the pattern ValidateDateTime writes.
            Control.ValueString = fechaTime.ToString();
            Control.NotifyValueChanged();
            // The call comes from script rather than from a Blazor event, so a re-render has to be
            // requested explicitly.
            StateHasChanged();
        }

        /// <summary>
        /// Shows a loading placeholder while Control is null. Otherwise it emits both the editable
        /// picker and the read-only view, and IsReadOnly decides which one gets d-none.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            base.BuildRenderTree(builder);
            if (Control != null)
            {
                builder.OpenElement(0, "div");
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", IsReadOnly() ? "d-none" : "");
                builder.OpenComponent<MMControlContainer>(3);
                builder.AddAttribute(4, "InputControl", Control);
                builder.AddAttribute(5, "IsLoading", Control.IsLoading);
                builder.AddAttribute(6, "MethodControl", (RenderFragment)(pickerBuilder =>
                {
                    pickerBuilder.OpenElement(7, "div");
                    pickerBuilder.AddAttribute(8, "class", "control-section");
                    pickerBuilder.OpenElement(9, "div");
                    pickerBuilder.AddAttribute(10, "class", "control-wrapper " + (Control.IsLoading ? "d-none" : ""));
                    pickerBuilder.OpenComponent<SfDateTimePicker<DateTime?>>(11);
                    pickerBuilder.AddAttribute(12, "Format", _format);
                    pickerBuilder.AddAttribute(13, "class", Control.IsValidControl ? "form-control-lg" : "form-control-lg mm-is-invalid");
                    pickerBuilder.AddAttribute(14, "id", Control?.ClientId);
                    pickerBuilder.AddAttribute(15, "name", Control?.DisplayName);
                    pickerBuilder.AddAttribute(16, "required", (object)Control?.Required);
                    pickerBuilder.AddAttribute(17, "readonly", (object)Control?.ReadOnly);
                    pickerBuilder.AddAttribute(18, "style", Control.IsValidControl ? "border-color: transparent !important;" : "");
                    pickerBuilder.AddAttribute(19, "maxlength", (object)Control?.MaxLength);
                    pickerBuilder.AddAttribute(20, "is-required", Control?.Required.ToString());
                    pickerBuilder.AddAttribute(21, "aria-autocomplete", "none");
                    pickerBuilder.AddAttribute(22, "role", "datetime");
                    pickerBuilder.AddAttribute(23, "aria-expanded", "false");
                    pickerBuilder.AddAttribute(24, "aria-haspopup", "dialog");
                    // Points to the hint element when there is hint text; otherwise the attribute
                    // carries the aria label text itself.
                    pickerBuilder.AddAttribute(25, "aria-describedby", Control.HasHintText ? "hint-text-" + Control.ClientId : _ariaLabel);
                    pickerBuilder.AddAttribute(26, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
                    pickerBuilder.AddAttribute(27, "Value", (object)SelectedDate);
                    // Binding keeps SelectedDate current, while saving happens separately through
                    // the ValueChange event below.
                    pickerBuilder.AddAttribute(28, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => SelectedDate = value));
                    pickerBuilder.AddAttribute(29, "ValueExpression", (Expression<Func<DateTime?>>)(() => SelectedDate));
                    pickerBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(eventsBuilder =>
                    {
                        eventsBuilder.OpenComponent<DateTimePickerEvents<DateTime?>>(31);
                        // Each change in the picker runs ValidateDateTime, which writes
                        // ValueString and autosaves.
                        eventsBuilder.AddAttribute(32, "ValueChange", EventCallback.Factory.Create<ChangedEventArgs<DateTime?>>(this, ValidateDateTime));
                        eventsBuilder.CloseComponent();
                    }));
                    pickerBuilder.CloseComponent();
                    pickerBuilder.CloseElement();
                    pickerBuilder.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "id", Control.ClientId + "-m-readonly");
                builder.AddAttribute(35, "class", IsReadOnly() ? "" : "d-none");
                builder.OpenComponent<AttributeManagement>(36);
                builder.AddAttribute(37, "Control", Control);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<MMControlLoading>(38);
                builder.CloseComponent();
            }
        }
    }
}
