/*
 * Renders a time input for a TimePickerControl and keeps the control's ValueString in step with a
 * nullable TimeOnly. At initialization the time is seeded from the control's DefaultValue when
 * there is no usable value string, and the accessible label is built. After the first render a
 * .NET reference is registered with script so the client can push values through SetVal. Browser
 * change events go through a binder that parses the HH:mm:ss text back into TimeValue, then write
 * ValueString and auto-save. An editable view and a read-only view are both rendered, and CSS
 * hides one of them depending on IsReadOnly.
 */
using System.Globalization;
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Common;

namespace SharedUI.Shared.Methods.Controls;

public class MMTimePickerControl : MMBaseControl, IDisposable
{
    /// <summary>
    /// Used both to format the input's value and to parse it back in the change binder, so the two
    /// agree; seconds are included, so 9:05 PM is written 21:05:00.
    /// </summary>
    private const string TimeFormat = "HH:mm:ss";

    [Inject]
    private IStringLocalizer<Resources> Localizer { get; set; } = null!;
    public TimePickerControl Control { get; set; }
    private string _ariaLabel;
    /// <summary>
    /// Holds the time shown in the input; null means no time and produces an empty ValueString.
    /// </summary>
    private TimeOnly? TimeValue;
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        Control = (TimePickerControl)BControl;

        // Seeding from DefaultValue happens only when ValueString fails IsUseful, so an existing
        // value string is not replaced here.
        if (Control != null && !Control.ValueString.IsUseful())
        {
            TimeValue = GetValidNullableDateTime(Control?.DefaultValue);
        }

        // The label is the display name followed by a space and, only when Required is true, the
        // localized "required" text.
        _ariaLabel = Control?.DisplayName + " " + (Control?.Required ?? false ? Localizer["required"] : string.Empty);
        // A control that observes another control starts unloaded, and LoadControlValueAsync marks
        // it loaded once the base load has finished.
        Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
    }

    protected override async Task LoadControlValueAsync(object? triggerValue, bool isSearch = false)
    {
        await base.LoadControlValueAsync(triggerValue, isSearch);
        Control.Loaded = true;
    }

    private void SetValueString()
    {
        // A null time gives an empty string here, and a set time is written in the invariant
        // 24-hour layout.
        Control.ValueString = TimeValue?.ToString(TimeFormat, CultureInfo.InvariantCulture) ?? string.Empty;
        AutoSaveControl();
    }

    /// <summary>
    /// A TimeOnly passes through unchanged; anything else is turned into a string with OrEmpty and
    /// parsed, and text that does not parse, such as "abc", gives null instead of throwing.
    /// </summary>
    protected TimeOnly? GetValidNullableDateTime(object? value)
    {
        return value switch
        {
            TimeOnly time => (TimeOnly?)time,

            _ => TimeOnly.TryParse(value.OrEmpty(), out TimeOnly parsedTime) ? parsedTime : null
        };
    }
    public DotNetObjectReference<MMTimePickerControl> RefControl;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        base.OnAfterRender(firstRender);
        if (firstRender)
        {
            // Registered under the control's ClientId and prefix so script can reach this instance
            // and call SetVal.
            RefControl = DotNetObjectReference.Create(this);
            await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
            await InitValidation();
            await base.OnAfterRenderAsync(firstRender);
        }
    }
    /// <summary>
    /// Entry point for script: the value is parsed as a default value is. Unlike SetValueString, it
    /// stores the time's default string form and notifies value-changed listeners instead of
    /// auto-saving. StateHasChanged is needed because this call does not come from a Blazor event.
    /// </summary>
    [JSInvokable("SetVal")]
    public void SetVal(object value)
    {
        var s = GetValidNullableDateTime(value);
        TimeValue = s;
        Control.ValueString = s.ToString();
        Control.NotifyValueChanged();
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        base.BuildRenderTree(builder);

        if (Control == null)
        {
            builder.OpenComponent<MMControlLoading>(0);
            builder.CloseComponent();
            return;
        }

        // Both views stay in the DOM, and IsReadOnly only decides which wrapper carries d-none.
        builder.OpenElement(1, "div");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", IsReadOnly() ? "d-none" : "");
        builder.OpenComponent<MMControlContainer>(4);
        builder.AddAttribute(5, "InputControl", Control);
        builder.AddAttribute(6, "IsLoading", Control.IsLoading);
        builder.AddAttribute(7, "MethodControl", (RenderFragment)BuildTimeInput);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "id", Control.ClientId + "-m-readonly");
        builder.AddAttribute(10, "class", IsReadOnly() ? "" : "d-none");
        builder.OpenComponent<AttributeManagement>(11);
        builder.AddAttribute(12, "Control", Control);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildTimeInput(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-6 col-md-3 input-group date");
        builder.AddAttribute(2, "style", "padding-left: 0px !important;");

        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "type", "time");
        builder.AddAttribute(5, "aria-describedby", Control.HasHintText ? "hint-text-" + Control.ClientId : "");
        // mm-is-invalid marks a failed validation, and d-none hides the input while the control is
        // loading.
        builder.AddAttribute(6, "class", "form-control datetimepicker-input " + (Control.IsValidControl ? "" : "mm-is-invalid") + " " + (Control.IsLoading ? "d-none" : ""));
        builder.AddAttribute(7, "id", Control?.ClientId);
        builder.AddAttribute(8, "name", Control?.DisplayName);
        builder.AddAttribute(9, "is-required", Control?.Required.ToString());
        builder.AddAttribute(10, "required", Control?.Required);
        builder.AddAttribute(11, "rows", "3");
        builder.AddAttribute(12, "style", "width:20px");
        builder.AddAttribute(13, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
        builder.AddAttribute(14, "oninput", (Action<ChangeEventArgs>)ChangingValue);
        builder.AddAttribute(15, "aria-label", _ariaLabel);
        builder.AddAttribute(16, "value", BindConverter.FormatValue(TimeValue, TimeFormat, CultureInfo.InvariantCulture));
        // Once the binder has converted the text with the same format and culture used for value,
        // SetValueString writes the HH:mm:ss string and auto-saves.
        builder.AddAttribute(17, "onchange", EventCallback.Factory.CreateBinder(this, (TimeOnly? value) =>
        {
            TimeValue = value;
            SetValueString();
        }, TimeValue, TimeFormat, CultureInfo.InvariantCulture));
        // Declares that onchange updates the value attribute, as @bind does, so the renderer keeps
        // the displayed text in sync with TimeValue.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        builder.CloseElement();
    }
}
