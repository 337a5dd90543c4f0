// Stand-in for Syncfusion.Blazor.Inputs (not served): the numeric text box as an HTML number
// input, its events child, and the change event types.
using System.Globalization;
using Microsoft.AspNetCore.Components;

namespace Syncfusion.Blazor.Inputs
{
    public class ChangeEventArgs<TValue>
    {
        public TValue Value { get; set; }
        public TValue PreviousValue { get; set; }
    }

    public class ChangedEventArgs
    {
        public string Value { get; set; }
    }

    public class SfNumericTextBox<TValue> : SfInput<TValue>
    {
        [Parameter] public string Format { get; set; }
        [Parameter] public int? Decimals { get; set; }
        [Parameter] public TValue Min { get; set; }
        [Parameter] public TValue Max { get; set; }
        [Parameter] public bool ShowSpinButton { get; set; } = true;

        internal NumericTextBoxEvents<TValue> Events { get; set; }

        protected override string InputType => "number";

        protected override string Show(TValue value)
        {
            if (value is null)
                return "";
            var number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return Decimals is int digits ? Math.Round(number, digits).ToString(CultureInfo.InvariantCulture) : number.ToString(CultureInfo.InvariantCulture);
        }

        protected override bool TryParse(string text, out TValue value)
        {
            if (!TryConvert(text, t => Convert.ChangeType(double.Parse(t, CultureInfo.InvariantCulture), BaseType, CultureInfo.InvariantCulture), out value))
                return false;
            if (value is not null && Min is not null && Comparer<TValue>.Default.Compare(value, Min) < 0)
                value = Min;
            if (value is not null && Max is not null && Comparer<TValue>.Default.Compare(value, Max) > 0)
                value = Max;
            return true;
        }

        protected override async Task OnValueChange(TValue previous)
        {
            if (Events == null)
                return;
            await Events.OnInput.InvokeAsync(new ChangeEventArgs { Value = Show(Value) });
            await Events.ValueChange.InvokeAsync(new ChangeEventArgs<TValue> { Value = Value, PreviousValue = previous });
        }
    }

    public class NumericTextBoxEvents<TValue> : ComponentBase
    {
        [CascadingParameter] public object Parent { get; set; }
        [Parameter] public EventCallback<ChangeEventArgs<TValue>> ValueChange { get; set; }
        [Parameter] public EventCallback<ChangeEventArgs> OnInput { get; set; }

        protected override void OnInitialized()
        {
            if (Parent is SfNumericTextBox<TValue> box)
                box.Events = this;
        }
    }
}
