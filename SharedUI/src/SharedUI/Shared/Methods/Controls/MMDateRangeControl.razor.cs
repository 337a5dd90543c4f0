/*
 * Renders a Syncfusion date range picker for the `DateRangeControl` passed in through
 * `Parameters`, and keeps that control's `ValueString` in the form "start > end". Start and end
 * dates are seeded from the control's default value or its preloaded `ControlValue`. Later reloads
 * come through the control's `ValueChanged` event, which fetches a new value from the repository
 * and fires a script change event. After the first render, the component registers a
 * `DotNetObjectReference` with JavaScript, so script can read and set the range through the
 * `JSInvokable` methods. `Dispose` removes the event handler and releases that reference.
 */
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Extensions;
using Metis.Domain.Enums;
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Repositories;
using SharedUI.Shared.Common;
using SharedUI.Shared.Methods.Controls.Common;
using Syncfusion.Blazor.Calendars;
using System.Globalization;
using System.Linq.Expressions;

namespace SharedUI.Shared.Methods.Controls;

public class MMDateRangeControl : ComponentBase, IDisposable
{
    /// <summary>
    /// The render tree is built by hand, so this scope attribute is added to each element
    /// explicitly so that scoped CSS still matches them.
    /// </summary>
    private const string CssScope = "b-o8xq6dzmdy";

    [Inject] private IHttpWrapper Repository { get; set; }
    [Inject] private IStringLocalizer<Resources> Localizer { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private MMAppState State { get; set; }
    [Parameter] public MMParametersControl Parameters { get; set; } = default!;
    [CascadingParameter] protected MLocalStorage? MethodStorage { get; set; }
    
    private string? _ariaDescribedBy;
    private DateOnly? SelectedStartDate { get; set; }
    private DateOnly? SelectedEndDate { get; set; }
    public DateRangeControl Control { get; set; } = default!;
    private EventCallback OnControlChange { get; set; }
    private EventCallback OnControlLoading { get; set; }
    private bool _isLoading = false;
    private string? _dateString;
    private bool _isValid = true;
    private bool first = true;
    private MControlValueManager _controlValueManager;
    private MControlValue ControlValue;
    public DotNetObjectReference<MMDateRangeControl>? RefControl;
    private string _format = "yyyy-MM-dd";
    private EventHandler<ControlValueEventArg>? _valueChangedHandler;
    
    protected override async Task OnInitializedAsync()
    {
        // Called for its side effect of setting `_format`; the returned string is not used here.
        GetDateFormat();
        Control = (DateRangeControl)Parameters?.Control!;
        OnControlChange = Parameters!.OnControlChange;
        OnControlLoading = Parameters!.OnControlLoading;
        if (Control != null)
        {
            // Start and end both take the same default. A value that neither is a `DateOnly` nor
            // parses as one leaves both null.
            SelectedStartDate = GetValidNullableDateTime(Control?.DefaultValue);
            SelectedEndDate = GetValidNullableDateTime(Control?.DefaultValue);
        }

        _controlValueManager = new MControlValueManager(Repository);
        ControlValue = new MControlValue();
        if (Control?.ControlValue != null)
        {
            ControlValue = Control.ControlValue;
            LoadContextValue();
        }

        _ariaDescribedBy = Control?.DisplayName + "-error";
        if (Control != null)
        {
            // The delegate is kept in a field so `Dispose` can unsubscribe the exact same
            // instance.
            _valueChangedHandler = async (s, e) => await ControlValueChanged(s, e);
            Control.ValueChanged += _valueChangedHandler;
            // `MethodStorage` is dereferenced without a check, so the component needs the
            // cascading `MLocalStorage` whenever a control is present. `Loaded` is false when the
            // model reports this control as an observer of any control.
            Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
        }
    }

    private bool IsReadOnly()
    {
        return Control?.ViewMode == MethodViewMode.ReadOnly;
    }

    /// <summary>
    /// Copies the fetched item's value into `ValueString` and parses it into both dates. When there
    /// is no item, the current dates and `ValueString` are kept.
    /// </summary>
    private void LoadContextValue()
    {
        if (ControlValue != null)
        {
            if (ControlValue.item != null)
            {
                Control.ValueString = ControlValue.item.value;
                SelectedStartDate = GetValidNullableDateTime(Control?.ValueString);
                SelectedEndDate = GetValidNullableDateTime(Control?.ValueString);
            }
        }
    }
    
    /// <summary>
    /// The event's value becomes the filter for the reload. The script "change" trigger on the
    /// element with `ClientId` then lets script listeners react to the new value.
    /// </summary>
    private async Task ControlValueChanged(object sender, ControlValueEventArg e)
    {
        await LoadControlValueAsync(e.Value);
        await JS.InvokeVoidAsync("mmJs.dotNetHelper.trigger", "#" + Control.ClientId, "change");
    }
    private async Task LoadControlValueAsync(object triggerValue)
    {
        if (Control == null) return;

        string filter = triggerValue?.ToString();
        // `_isLoading` is passed to `MMControlContainer`, so the container can reflect the pending
        // fetch. `StateHasChanged` is needed because this runs from a control event, not from a UI
        // event that rerenders on its own.
        _isLoading = true;
        await LoadValueAsync(Control.MethodOid, Control.Oid, filter, State?.CurrentContext?.XPath, State?.CurrentContext?.Identity);
        _isLoading = false;
        StateHasChanged();
    }
    private async Task LoadValueAsync(int methodOid, int controlOid, string filter, string? contextXPath, string? contextIdentity)
    {
        if (Control != null)
        {
            // The current context's XPath and identity are passed as null when `State` or its
            // context is absent.
            ControlValue = await _controlValueManager.GetControlValue(methodOid, controlOid, filter, contextXPath, contextIdentity);
            LoadContextValue();
        }
    }
    private void ControlChange()
    {
        if (Control == null) return;
        Control.IsValid();
    }
    /// <summary>
    /// Runs on the picker's `ValueChange`. The dates use `DateOnly`'s culture-dependent default
    /// formatting, not `_format`, and a null side becomes empty text around " &gt; ".
    /// </summary>
    private void ValidateDateTime()
    {
        Control.ValueString = $"{SelectedStartDate} > {SelectedEndDate}";
        ControlChange();
    }

    private void OnBlur(FocusEventArgs args)
    {
        if (Control == null) return;
        ControlChange();
    }
    /// <summary>
    /// For required controls, the first parameter pass only flips `first`, so an empty field is not
    /// flagged on initial display. Later passes revalidate only a non-empty value that is currently
    /// marked invalid.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Control == null) return;
        if (Control.IsRequired())
        {
            if (first)
            {
                first = !first;
            }
            else
            {
                if (string.IsNullOrEmpty(Control?.ValueString) == false && Control.IsValidControl == false)
                {
                    Control.IsValid();
                }
            }
        }
    }
    /// <summary>
    /// Accepts a boxed `DateOnly` directly. Any other value is turned into a string by `OrEmpty`
    /// and parsed with the current culture, and a failed parse returns null.
    /// </summary>
    protected DateOnly? GetValidNullableDateTime(object value)
    {
        DateOnly? dateTime = null;

        if (value is DateOnly)
        {
            dateTime = (DateOnly)value;
        }
        else
        {
            var dt = value.OrEmpty();
            if (DateOnly.TryParse(dt, out DateOnly result))
            {
                dateTime = result;
            }
        }
        return dateTime;
    }
    private string GetDateFormat()
    {
        _format = "yyyy-MM-dd";
        // Only the es-MX UI culture gets the day-first display; every other culture keeps
        // year-month-day.
        if (CultureInfo.CurrentUICulture.Name.Equals("es-MX", StringComparison.InvariantCultureIgnoreCase))
        {
            _format = "dd-MM-yyyy";
        }
        return _format;
    }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // JavaScript registration waits for the first render so the element with `ClientId`
        // exists. `IsLoading` is cleared and a rerender is requested afterwards.
        if (firstRender && Control != null)
        {
            RefControl = DotNetObjectReference.Create(this);
            await JS.DotNetHelperAddControl(RefControl, Control.ClientId, Control.GetPrefix());
            Control.IsLoading = false;
            StateHasChanged();
        }
    }

    [JSInvokable("GetId")]
    public string? GetId()
    {
        return Control?.ClientId;
    }
    [JSInvokable("GetVal")]
    public object? GetVal()
    {
        return Control.ValueString;
    }

    [JSInvokable("IsRequiredAsync")]
    public async Task IsRequiredAsync(bool isRequired)
    {
        await IsRequired(isRequired);
    }

    [JSInvokable("IsRequired")]
    public async Task IsRequired(bool isRequired)
    {
        Control.Required = isRequired;
        StateHasChanged();
    }
    [JSInvokable("SetVal")]
    public void SetVal(object value, object value2)
    {
        var dtStart = GetValidNullableDateTime(value);
        SelectedStartDate = dtStart;
        var dtEnd = GetValidNullableDateTime(value2);
        SelectedEndDate = dtEnd;
        Control.ValueString = $"{SelectedStartDate} > {SelectedEndDate}";
        Control.NotifyValueChanged();
        StateHasChanged();
    }

    /// <summary>
    /// The handler is removed only if it was attached, which happens only when `Control` was
    /// non-null at initialization.
    /// </summary>
    public void Dispose()
    {
        if (_valueChangedHandler != null)
        {
            Control.ValueChanged -= _valueChangedHandler;
        }
        RefControl?.Dispose();

    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Without a control only the loading placeholder renders. Its sequence number 49 sits
        // outside the range used by the main tree.
        if (Control == null)
        {
            builder.OpenComponent<MMControlLoading>(49);
            builder.CloseComponent();
            return;
        }

        // Sequence numbers are fixed literals for render diffing. `BuildPicker` continues at 9
        // through 41, so numbers stay unique across both methods.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, CssScope);

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", IsReadOnly() ? "d-none" : "");
        builder.AddAttribute(4, CssScope);
        builder.OpenComponent<MMControlContainer>(5);
        builder.AddAttribute(6, "InputControl", (InputControlBase)Control);
        builder.AddAttribute(7, "IsLoading", _isLoading);
        // The picker is built as a fragment so that `MMControlContainer` decides where it appears
        // inside its layout.
        builder.AddAttribute(8, "MethodControl", (RenderFragment)BuildPicker);
        builder.CloseComponent();
        builder.CloseElement();

        // The read-only block is shown exactly when the editor block above is hidden, based on
        // `IsReadOnly` and the `d-none` class.
        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "id", Control.ClientId + "-m-readonly");
        builder.AddAttribute(45, "class", IsReadOnly() ? "" : "d-none");
        builder.AddAttribute(46, CssScope);
        builder.OpenComponent<AttributeManagement>(47);
        builder.AddAttribute(48, "Control", (InputControlBase)Control);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildPicker(RenderTreeBuilder builder)
    {
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "control-section");
        builder.AddAttribute(11, CssScope);
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "control-wrapper");
        builder.AddAttribute(14, CssScope);

        // Each date is bound two ways through a value, a changed callback and an expression, so
        // picker edits update `SelectedStartDate` and `SelectedEndDate` before `ValueChange` reads
        // them.
        builder.OpenComponent<SfDateRangePicker<DateOnly?>>(15);
        builder.AddAttribute(16, "Format", _format);
        builder.AddAttribute(17, "ShowClearButton", false);
        // The ">" separator matches the separator written into `ValueString`.
        builder.AddAttribute(18, "Separator", ">");
        builder.AddAttribute(19, "class", Control.IsValidControl ? "form-control-lg" : "form-control-lg mm-is-invalid");
        builder.AddAttribute(20, "id", Control?.ClientId);
        builder.AddAttribute(21, "name", Control?.DisplayName);
        builder.AddAttribute(22, "required", Control?.Required);
        builder.AddAttribute(23, "readonly", Control?.ReadOnly);
        // The border is hidden while valid. When invalid, the `mm-is-invalid` class applies
        // instead.
        builder.AddAttribute(24, "style", Control.IsValidControl ? "border-color: transparent !important;" : "");
        builder.AddAttribute(25, "maxlength", Control?.MaxLength);
        builder.AddAttribute(26, "is-required", Control?.Required.ToString());
        builder.AddAttribute(27, "aria-autocomplete", "none");
        builder.AddAttribute(28, "role", "datetime");
        builder.AddAttribute(29, "aria-expanded", "false");
        builder.AddAttribute(30, "aria-haspopup", "dialog");
        // Points assistive text at the hint element when a hint exists, otherwise at the "-error"
        // id built in `OnInitializedAsync`.
        builder.AddAttribute(31, "aria-describedby", Control.HasHintText ? "hint-text-" + Control.ClientId : _ariaDescribedBy);
        builder.AddAttribute(32, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
        builder.AddAttribute(33, "StartDate", SelectedStartDate);
        builder.AddAttribute(34, "StartDateChanged", EventCallback.Factory.Create<DateOnly?>(this, value => SelectedStartDate = value));
        builder.AddAttribute(35, "StartDateExpression", (Expression<Func<DateOnly?>>)(() => SelectedStartDate));
        builder.AddAttribute(36, "EndDate", SelectedEndDate);
        builder.AddAttribute(37, "EndDateChanged", EventCallback.Factory.Create<DateOnly?>(this, value => SelectedEndDate = value));
        builder.AddAttribute(38, "EndDateExpression", (Expression<Func<DateOnly?>>)(() => SelectedEndDate));
        builder.AddAttribute(39, "ChildContent", (RenderFragment)(events =>
        {
            events.OpenComponent<DateRangePickerEvents<DateOnly?>>(40);
            events.AddAttribute(41, "ValueChange", EventCallback.Factory.Create<RangePickerEventArgs<DateOnly?>>(this, ValidateDateTime));
            events.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }
}
