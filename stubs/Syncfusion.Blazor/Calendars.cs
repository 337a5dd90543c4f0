// Stand-in for Syncfusion.Blazor.Calendars (not served): the date, date-time and date-range
// pickers as HTML date inputs, and their events children.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Calendars
{
    public class ChangedEventArgs<TValue>
    {
        public TValue Value { get; set; }
        public TValue PreviousValue { get; set; }
    }

    public class RangePickerEventArgs<TValue>
    {
        public TValue StartDate { get; set; }
        public TValue EndDate { get; set; }
    }

    public class PopupObjectArgs
    {
        public bool Cancel { get; set; }
    }

    public class BlurEventArgs { }

    public class SfDatePicker<TValue> : SfInput<TValue>
    {
        [Parameter] public string Format { get; set; }
        [Parameter] public DateTime Min { get; set; } = new DateTime(1900, 1, 1);
        [Parameter] public DateTime Max { get; set; } = new DateTime(2099, 12, 31);

        internal DatePickerEvents<TValue> Events { get; set; }

        protected virtual string Pattern => "yyyy-MM-dd";
        protected override string InputType => "date";

        protected override string Show(TValue value) => value switch
        {
            DateOnly date => date.ToString(Pattern, Invariant),
            DateTime time => time.ToString(Pattern, Invariant),
            _ => ""
        };

        protected override bool TryParse(string text, out TValue value) => TryConvert(text, t =>
            BaseType == typeof(DateOnly) ? DateOnly.Parse(t, Invariant) : DateTime.Parse(t, Invariant), out value);

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender && Events != null)
                await Events.Created.InvokeAsync(null);
        }

        protected override Task OnValueChange(TValue previous) =>
            Events?.ValueChange.InvokeAsync(new ChangedEventArgs<TValue> { Value = Value, PreviousValue = previous }) ?? Task.CompletedTask;

        protected override Task OnBlurEvent() => Events?.Blur.InvokeAsync(new BlurEventArgs()) ?? Task.CompletedTask;

        /// <summary>The input has no calendar views: it always shows the month.</summary>
        public string CurrentView() => "Month";

        /// <summary>Closes the calendar: the events child hears OnClose.</summary>
        public async Task HidePopupAsync(object args = null)
        {
            if (Events != null)
                await Events.OnClose.InvokeAsync(new PopupObjectArgs());
        }

        /// <summary>Opens the calendar: the events child hears OnOpen.</summary>
        public async Task ShowPopupAsync(object args = null)
        {
            if (Events != null)
                await Events.OnOpen.InvokeAsync(new PopupObjectArgs());
        }
    }

    public class SfDateTimePicker<TValue> : SfDatePicker<TValue>
    {
        protected override string Pattern => "yyyy-MM-ddTHH:mm";
        protected override string InputType => "datetime-local";

        internal new DateTimePickerEvents<TValue> Events { get; set; }

        protected override Task OnValueChange(TValue previous) =>
            Events?.ValueChange.InvokeAsync(new ChangedEventArgs<TValue> { Value = Value, PreviousValue = previous }) ?? Task.CompletedTask;
    }

    public class DatePickerEvents<TValue> : ComponentBase
    {
        [CascadingParameter] public object Parent { get; set; }
        [Parameter] public EventCallback<object> Created { get; set; }
        [Parameter] public EventCallback<ChangedEventArgs<TValue>> ValueChange { get; set; }
        [Parameter] public EventCallback<PopupObjectArgs> OnOpen { get; set; }
        [Parameter] public EventCallback<PopupObjectArgs> OnClose { get; set; }
        [Parameter] public EventCallback<BlurEventArgs> Blur { get; set; }

        protected override void OnInitialized()
        {
            if (Parent is SfDatePicker<TValue> picker)
                picker.Events = this;
        }
    }

    public class DateTimePickerEvents<TValue> : ComponentBase
    {
        [CascadingParameter] public object Parent { get; set; }
        [Parameter] public EventCallback<ChangedEventArgs<TValue>> ValueChange { get; set; }

        protected override void OnInitialized()
        {
            if (Parent is SfDateTimePicker<TValue> picker)
                picker.Events = this;
        }
    }

    /// <summary>
    /// Two date inputs, start and end; the range is told to the events child when either changes.
    /// </summary>
    public class SfDateRangePicker<TValue> : ComponentBase
    {
        [Parameter] public TValue StartDate { get; set; }
        [Parameter] public EventCallback<TValue> StartDateChanged { get; set; }
        [Parameter] public System.Linq.Expressions.Expression<Func<TValue>> StartDateExpression { get; set; }
        [Parameter] public TValue EndDate { get; set; }
        [Parameter] public EventCallback<TValue> EndDateChanged { get; set; }
        [Parameter] public System.Linq.Expressions.Expression<Func<TValue>> EndDateExpression { get; set; }
        [Parameter] public string Format { get; set; }
        [Parameter] public string Separator { get; set; } = "-";
        [Parameter] public bool ShowClearButton { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        internal DateRangePickerEvents<TValue> Events { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<object>>(0);
            builder.AddAttribute(1, "Value", (object)this);
            builder.AddAttribute(2, "IsFixed", true);
            builder.AddAttribute(3, "ChildContent", ChildContent);
            builder.CloseComponent();
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "e-date-range-wrapper d-flex align-items-center");
            BuildDate(builder, 10, StartDate, "-start", v => StartDate = v, () => StartDateChanged);
            builder.AddContent(30, $" {Separator} ");
            BuildDate(builder, 40, EndDate, "-end", v => EndDate = v, () => EndDateChanged);
            builder.CloseElement();
        }

        private void BuildDate(RenderTreeBuilder builder, int seq, TValue value, string suffix, Action<TValue> set, Func<EventCallback<TValue>> changed)
        {
            builder.OpenElement(seq, "input");
            builder.AddMultipleAttributes(seq + 1, Attributes?.Where(a => a.Key != "id"));
            builder.AddAttribute(seq + 2, "type", "date");
            builder.AddAttribute(seq + 3, "id", Attributes?.GetValueOrDefault("id") + suffix);
            builder.AddAttribute(seq + 4, "value", value switch { DateOnly d => d.ToString("yyyy-MM-dd"), DateTime t => t.ToString("yyyy-MM-dd"), _ => "" });
            builder.AddAttribute(seq + 5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async e =>
            {
                var text = e.Value?.ToString();
                var type = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
                TValue parsed = string.IsNullOrEmpty(text) ? default
                    : (TValue)(type == typeof(DateOnly) ? DateOnly.Parse(text) : (object)DateTime.Parse(text));
                set(parsed);
                await changed().InvokeAsync(parsed);
                if (Events != null)
                    await Events.ValueChange.InvokeAsync(new RangePickerEventArgs<TValue> { StartDate = StartDate, EndDate = EndDate });
            }));
            builder.CloseElement();
        }
    }

    public class DateRangePickerEvents<TValue> : ComponentBase
    {
        [CascadingParameter] public object Parent { get; set; }
        [Parameter] public EventCallback<RangePickerEventArgs<TValue>> ValueChange { get; set; }

        protected override void OnInitialized()
        {
            if (Parent is SfDateRangePicker<TValue> picker)
                picker.Events = this;
        }
    }
}
