// Stand-in for Syncfusion.Blazor (not served): the base of its input components, a plain HTML
// input that shows the bound value as text and reads it back when the user changes it.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor
{
    public abstract class SfInput<TValue> : ComponentBase
    {
        protected ElementReference Input;

        [Parameter] public TValue Value { get; set; }
        [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
        [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
        [Parameter] public string ID { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public bool Readonly { get; set; }
        [Parameter] public string Placeholder { get; set; }
        [Parameter] public EventCallback<FocusEventArgs> OnBlur { get; set; }
        [Parameter] public Dictionary<string, object> HtmlAttributes { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        /// <summary>The input's type attribute (text, date, datetime-local, number).</summary>
        protected abstract string InputType { get; }
        protected abstract string Show(TValue value);
        protected abstract bool TryParse(string text, out TValue value);

        /// <summary>Tells the events child (…Events component) of a new value.</summary>
        protected virtual Task OnValueChange(TValue previous) => Task.CompletedTask;
        protected virtual Task OnBlurEvent() => Task.CompletedTask;

        public ValueTask FocusAsync() => Input.FocusAsync();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<object>>(0);
            builder.AddAttribute(1, "Value", (object)this);
            builder.AddAttribute(2, "IsFixed", true);
            builder.AddAttribute(3, "ChildContent", ChildContent);
            builder.CloseComponent();
            builder.OpenElement(4, "input");
            builder.AddMultipleAttributes(5, HtmlAttributes);
            builder.AddMultipleAttributes(6, Attributes);
            builder.AddAttribute(7, "type", InputType);
            if (ID != null)
                builder.AddAttribute(8, "id", ID);
            builder.AddAttribute(9, "class", $"e-input {CssClass} {Attributes?.GetValueOrDefault("class")}".Trim());
            builder.AddAttribute(10, "value", Show(Value));
            builder.AddAttribute(11, "disabled", !Enabled);
            builder.AddAttribute(12, "readonly", Readonly || Attributes?.GetValueOrDefault("readonly") is true);
            builder.AddAttribute(13, "placeholder", Placeholder);
            builder.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangeAsync));
            builder.AddAttribute(15, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, BlurAsync));
            builder.AddElementReferenceCapture(16, reference => Input = reference);
            builder.CloseElement();
        }

        private async Task ChangeAsync(ChangeEventArgs e)
        {
            if (!TryParse(e.Value?.ToString(), out var value))
                return;
            var previous = Value;
            Value = value;
            await ValueChanged.InvokeAsync(value);
            await OnValueChange(previous);
        }

        private async Task BlurAsync(FocusEventArgs e)
        {
            await OnBlur.InvokeAsync(e);
            if (Attributes?.GetValueOrDefault("onblur") is EventCallback<FocusEventArgs> onblur)
                await onblur.InvokeAsync(e);
            await OnBlurEvent();
        }

        /// <summary>Reads a nullable or plain date, date-time or number from the input's invariant text.</summary>
        protected static bool TryConvert(string text, Func<string, object> parse, out TValue value)
        {
            value = default;
            if (string.IsNullOrWhiteSpace(text))
                return Nullable.GetUnderlyingType(typeof(TValue)) != null || !typeof(TValue).IsValueType;
            try
            {
                value = (TValue)parse(text);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected static Type BaseType => Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
        protected static CultureInfo Invariant => CultureInfo.InvariantCulture;
    }
}
