/*
 * Renders a Syncfusion date picker for the DatePickerControl held in BControl and keeps
 * SelectedDate, the control's ValueString and the JS side in step. Initialization picks the
 * display format from the UI culture, seeds the date from the default or context value, and builds
 * the aria label. Choosing a date writes ValueString, autosaves and closes the popup. IsFocusOut
 * and IsPopupOpen together decide whether the popup may close. After the first render a .NET
 * reference is handed to JS, so script can call OpenCalendar and SetVal.
 */
using Microsoft.JSInterop;
using Syncfusion.Blazor.Calendars;
using SharedUI.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;
using System.Linq.Expressions;
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Extensions;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;
using SharedUI.Shared.Common;

namespace SharedUI.Shared.Methods.Controls;

public class MMDatePickerControl : MMBaseControl
{
    [Inject]
    private IStringLocalizer<Resources> Localizer { get; set; } = null!;

    private string _ariaLabel;
    private string _ariaDescribedBy;
    private DateOnly? SelectedDate { get; set; }
    private DatePickerControl? Control { get; set; }
    private SfDatePicker<DateOnly?>? DatePicker;
    /// <summary>
    /// Set only by blur or by a date selection. While false, CloseHandler cancels every attempt to
    /// close the popup.
    /// </summary>
    public bool IsFocusOut;
    public bool IsPopupOpen;
    public DotNetObjectReference<MMDatePickerControl>? RefControl;

    /// <summary>
    /// Record which picker view was last seen during a Tab press; both flags are passed to
    /// SortTabindexDatePicker.
    /// </summary>
    private bool yearsViewVisited = false;
    private bool monthsViewVisited = false;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        // Hard cast: a BControl of another type throws here, while a null BControl leaves Control
        // null.
        Control = (DatePickerControl)BControl!;
        _ariaDescribedBy = Control?.DisplayName + "-error";
        // Must run before the label below, because _ariaLabel embeds _format.
        GetDateFormat();

        // The default value is used only when no usable stored string exists; LoadContextValue can
        // still overwrite it.
        if (Control != null && !Control.ValueString.IsUseful())
            SelectedDate = GetValidNullableDateTime(Control?.DefaultValue);

        _ariaLabel = Control?.DisplayName + " " + ((Control?.Required ?? false) ? Localizer["required"] : string.Empty) + ", date format: " + _format + ".";

        await LoadContextValue();
        // When the model reports this control observes another control, Loaded stays false until
        // LoadControlValueAsync sets it after the triggered load.
        Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
    }

    protected override async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
    {
        await base.LoadControlValueAsync(triggerValue, isSearch);

        Control.Loaded = true;
    }

    protected override Task LoadContextValue()
    {
        if (Control?.ControlValue != null)
        {
            if (Control?.ControlValue.item != null)
            {
                // The context item's value becomes the stored string and is parsed into the
                // picker's date; an unparsable value leaves SelectedDate null.
                Control.ValueString = Control.ControlValue.item.value;
                SelectedDate = GetValidNullableDateTime(Control?.ValueString);
            }
        }

        return Task.CompletedTask;
    }

    public async Task OnKeyPress(KeyboardEventArgs e)
    {

        // Tab is handled only while the popup is open. Resetting IsFocusOut keeps CloseHandler
        // cancelling the close, so focus can move inside the calendar.
        if (e.Code == "Tab" && IsPopupOpen)
        {
            HandleViews();
            IsFocusOut = false;
            await JS.SortTabindexDatePicker(Control!.ClientId!, true, monthsViewVisited, yearsViewVisited);
        }
    }

    private void HandleViews()
    {
        // "Decade" marks the years view and "Month" the months view. Any other view string leaves
        // both flags as they were.
        var currentView = DatePicker!.CurrentView();

        if (currentView == "Decade")
        { 
            yearsViewVisited = true;
            monthsViewVisited = false;
        } else
        {
            if (currentView == "Month")
            {
                yearsViewVisited = false;
                monthsViewVisited = true;
            }
        }
    }

    public async Task CreatedHandler(object args)
    {
        await JS.BuildDatePickerAccessibility(Control!.ClientId!);
    }

    public async Task OpenHandler(PopupObjectArgs args)
    {
        IsPopupOpen = true;
        
    }

    public void CloseHandler(PopupObjectArgs args)
    {
        // Closing is vetoed until focus has left or a date was chosen, and only then is
        // IsPopupOpen cleared.
        if (!IsFocusOut)
        {
            args.Cancel = true;
        } else
        {
            IsPopupOpen = false;
        }
    }

    public void BlurHandler()
    {
        IsFocusOut = true;
    }

    private void ValidateDateTime()
    {
        // Nullable ToString gives an empty string for no date; otherwise it uses DateOnly's
        // current-culture default, not _format.
        Control!.ValueString = SelectedDate.ToString();
        AutoSaveControl();
        // Set before hiding so the resulting OnClose passes through CloseHandler instead of being
        // cancelled.
        IsFocusOut = true;
        DatePicker!.HidePopupAsync();
    }

    protected DateOnly? GetValidNullableDateTime(object? value)
    {
        DateOnly? oValue = null;
        // A DateOnly is taken as is. Anything else goes through OrEmpty and a current-culture
        // TryParse, and a failed parse returns null.
        switch (value)
        {
            case DateOnly dt2:
                {
                    oValue = dt2;
                    break;
                }
            default:
                {
                    var validDate = DateOnly.TryParse(value.OrEmpty(), out var date);

                    if (validDate)
                        oValue = date;

                    break;
                }
        }

        return oValue;
    }

    private string _format = "yyyy-MM-dd";

    private string GetDateFormat()
    {
        _format = "yyyy-MM-dd";
        // Only es-MX gets day-first; every other culture keeps the year-first default.
        if (CultureInfo.CurrentUICulture.Name.Equals("es-MX", StringComparison.InvariantCultureIgnoreCase))
        {
            _format = "dd-MM-yyyy";
        }

        return _format;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Created once on the first render and registered with JS under the control's client
            // id and prefix. This is what lets script call the JSInvokable methods below.
            RefControl = DotNetObjectReference.Create(this);
            await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
            await InitValidation();
            await base.OnAfterRenderAsync(firstRender);
        }
    }

    [JSInvokable("OpenCalendar")]
    public async Task OpenCalendar()
    {
        // Showing before focusing puts keyboard focus on the picker with its calendar already
        // open.
        await DatePicker!.ShowPopupAsync();
        await DatePicker!.FocusAsync();
    }

    [JSInvokable("SetVal")]
    public override async Task SetVal(object value)
    {
        // Parsed before the base call so the picker's bound date matches the new value. Unparsable
        // input clears it to null.
        var val = GetValidNullableDateTime(value);
        SelectedDate = val;
        await base.SetVal(value);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        base.BuildRenderTree(builder);

        // Until the control has been cast, only the loading placeholder renders.
        if (Control != null)
        {
            builder.OpenElement(0, "div");
            builder.OpenElement(2, "div");
            // This wrapper and the read-only block further down use opposite d-none toggles, so
            // exactly one of the two is visible.
            builder.AddAttribute(3, "class", IsReadOnly() ? "d-none" : "");

            builder.OpenComponent<MMControlContainer>(5);
            builder.AddAttribute(6, "InputControl", (InputControlBase)Control);
            builder.AddAttribute(7, "IsLoading", Control.IsLoading);
            builder.AddAttribute(8, "MethodControl", (RenderFragment)(methodBuilder =>
            {
                methodBuilder.OpenElement(9, "div");
                methodBuilder.AddAttribute(10, "class", "control-section");
                methodBuilder.OpenElement(12, "div");
                methodBuilder.AddAttribute(13, "class", "control-wrapper " + (Control.IsLoading ? "d-none" : ""));

                methodBuilder.OpenComponent<SfDatePicker<DateOnly?>>(15);
                methodBuilder.AddAttribute(16, "Format", _format);
                // Invalid state swaps in error classes. The transparent-border style at 27 applies
                // only while the control is valid.
                methodBuilder.AddAttribute(17, "class", Control.IsValidControl ? "form-control-lg e-datepicker" : "form-control-lg mm-is-invalid mm-is-invalid-date-picker e-datepicker");
                methodBuilder.AddAttribute(18, "id", Control?.ClientId);
                methodBuilder.AddAttribute(19, "aria-describedby", Control.HasHintText ? "hint-text-" + Control.ClientId : _ariaDescribedBy);
                methodBuilder.AddAttribute(20, "name", Control?.DisplayName);
                methodBuilder.AddAttribute(21, "required", (object?)Control?.Required);
                methodBuilder.AddAttribute(22, "readonly", (object?)Control?.ReadOnly);
                methodBuilder.AddAttribute(23, "style", Control.IsValidControl ? "border-color: transparent !important;" : "");
                methodBuilder.AddAttribute(24, "maxlength", (object?)Control?.MaxLength);
                methodBuilder.AddAttribute(25, "is-required", Control?.Required.ToString());
                methodBuilder.AddAttribute(26, "aria-autocomplete", "none");
                methodBuilder.AddAttribute(27, "role", "date");
                methodBuilder.AddAttribute(28, "aria-expanded", "false");
                methodBuilder.AddAttribute(29, "aria-haspopup", "dialog");
                methodBuilder.AddAttribute(30, "aria-label", _ariaLabel);
                methodBuilder.AddAttribute(31, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
                methodBuilder.AddAttribute(32, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyPress));
                methodBuilder.AddAttribute(33, "Value", SelectedDate);
                // Binding only updates SelectedDate; saving happens through the ValueChange event
                // handler below.
                methodBuilder.AddAttribute(34, "ValueChanged", EventCallback.Factory.Create<DateOnly?>(this, value => SelectedDate = value));
                methodBuilder.AddAttribute(35, "ValueExpression", (Expression<Func<DateOnly?>>)(() => SelectedDate));
                methodBuilder.AddAttribute(36, "ChildContent", (RenderFragment)(eventsBuilder =>
                {
                    eventsBuilder.OpenComponent<DatePickerEvents<DateOnly?>>(37);
                    // ValidateDateTime ignores the event arguments and reads SelectedDate, which
                    // the binding has already set.
                    eventsBuilder.AddAttribute(38, "ValueChange", EventCallback.Factory.Create<ChangedEventArgs<DateOnly?>>(this, ValidateDateTime));
                    eventsBuilder.AddAttribute(39, "Created", EventCallback.Factory.Create<object>(this, CreatedHandler));
                    eventsBuilder.AddAttribute(40, "OnOpen", EventCallback.Factory.Create<PopupObjectArgs>(this, OpenHandler));
                    eventsBuilder.AddAttribute(41, "OnClose", EventCallback.Factory.Create<PopupObjectArgs>(this, CloseHandler));
                    eventsBuilder.AddAttribute(42, "Blur", EventCallback.Factory.Create<BlurEventArgs>(this, BlurHandler));
                    eventsBuilder.CloseComponent();
                }));
                // DatePicker stays null until this capture runs on render, so HandleViews,
                // OpenCalendar and ValidateDateTime rely on it having rendered.
                methodBuilder.AddComponentReferenceCapture(43, reference => DatePicker = (SfDatePicker<DateOnly?>)reference);
                methodBuilder.CloseComponent();

                methodBuilder.OpenElement(45, "span");
                methodBuilder.AddAttribute(46, "class", "mm-description");
                methodBuilder.AddContent(48, (string)Localizer["(Date format: YYYY-MM-DD)"]);
                methodBuilder.CloseElement();

                methodBuilder.CloseElement();
                methodBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "id", Control.ClientId + "-m-readonly");
            // Read-only mode shows AttributeManagement under an id derived from the client id in
            // place of the picker.
            builder.AddAttribute(52, "class", IsReadOnly() ? "" : "d-none");
            builder.OpenComponent<AttributeManagement>(54);
            builder.AddAttribute(55, "Control", (InputControlBase)Control);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            // Shown when Control is null, that is, before initialization has cast BControl.
            builder.OpenComponent<MMControlLoading>(56);
            builder.CloseComponent();
        }
    }
}
