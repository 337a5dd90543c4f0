// Stand-in for Syncfusion.Blazor.DropDowns (not served): the drop-down list as an HTML select over
// its data source, with its field settings, templates and events children.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.DropDowns
{
    public enum FilterType
    {
        StartsWith,
        EndsWith,
        Contains
    }

    public class ChangeEventArgs<TValue, TItem>
    {
        public TValue Value { get; set; }
        public TValue PreviousItemData { get; set; }
        public TItem ItemData { get; set; }
    }

    internal interface IFieldsHost
    {
        void SetFields(DropDownListFieldSettings fields);
    }

    public class SfDropDownList<TValue, TItem> : ComponentBase, IFieldsHost
    {
        [Parameter] public IEnumerable<TItem> DataSource { get; set; }
        [Parameter] public TValue Value { get; set; }
        [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
        [Parameter] public System.Linq.Expressions.Expression<Func<TValue>> ValueExpression { get; set; }
        [Parameter] public bool AllowFiltering { get; set; }
        [Parameter] public FilterType FilterType { get; set; }
        [Parameter] public string Placeholder { get; set; }
        [Parameter] public string PopupHeight { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public Dictionary<string, object> HtmlAttributes { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        internal DropDownListEvents<TValue, TItem> Events { get; set; }
        internal DropDownListFieldSettings Fields { get; set; }

        void IFieldsHost.SetFields(DropDownListFieldSettings fields)
        {
            Fields = fields;
            StateHasChanged();
        }

        private string Field(TItem item, string name) =>
            item?.GetType().GetProperty(name ?? "")?.GetValue(item)?.ToString() ?? "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<object>>(0);
            builder.AddAttribute(1, "Value", (object)this);
            builder.AddAttribute(2, "IsFixed", true);
            builder.AddAttribute(3, "ChildContent", ChildContent);
            builder.CloseComponent();
            builder.OpenElement(4, "select");
            builder.AddMultipleAttributes(5, HtmlAttributes);
            builder.AddAttribute(6, "class", $"form-select e-dropdownlist {CssClass}".Trim());
            builder.AddAttribute(7, "disabled", !Enabled);
            builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangeAsync));
            builder.OpenElement(9, "option");
            builder.AddAttribute(10, "value", "");
            builder.AddContent(11, Placeholder);
            builder.CloseElement();
            foreach (var item in DataSource ?? Enumerable.Empty<TItem>())
            {
                var value = Field(item, Fields?.Value);
                builder.OpenElement(12, "option");
                builder.AddAttribute(13, "value", value);
                builder.AddAttribute(14, "selected", value == (Value?.ToString() ?? ""));
                builder.AddContent(15, Field(item, Fields?.Text));
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private async Task ChangeAsync(ChangeEventArgs e)
        {
            var text = e.Value?.ToString() ?? "";
            var item = (DataSource ?? Enumerable.Empty<TItem>()).FirstOrDefault(i => Field(i, Fields?.Value) == text);
            var type = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
            Value = text == "" ? default : (TValue)Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
            await ValueChanged.InvokeAsync(Value);
            if (Events != null)
                await Events.ValueChange.InvokeAsync(new ChangeEventArgs<TValue, TItem> { Value = Value, ItemData = item });
        }
    }

    /// <summary>The names of the item properties that hold an entry's text and value.</summary>
    public class DropDownListFieldSettings : ComponentBase
    {
        [CascadingParameter] public object Parent { get; set; }
        [Parameter] public string Text { get; set; }
        [Parameter] public string Value { get; set; }

        protected override void OnInitialized()
        {
            (Parent as IFieldsHost)?.SetFields(this);
        }
    }

    public class DropDownListTemplates<TItem> : ComponentBase
    {
        [Parameter] public RenderFragment<TItem> ItemTemplate { get; set; }
    }

    public class DropDownListEvents<TValue, TItem> : ComponentBase
    {
        [CascadingParameter] public object Parent { get; set; }
        [Parameter] public EventCallback<ChangeEventArgs<TValue, TItem>> ValueChange { get; set; }

        protected override void OnInitialized()
        {
            if (Parent is SfDropDownList<TValue, TItem> list)
                list.Events = this;
        }
    }
}
