// Stand-in for Syncfusion.Blazor.RichTextEditor (not served): the editor as an HTML text area
// holding the markup, with its toolbar and image settings and events children.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.RichTextEditor
{
    public enum ToolbarCommand
    {
        Bold, Italic, Underline, StrikeThrough, Separator, FontSize, FontColor, OrderedList, UnorderedList,
        Indent, Outdent, SuperScript, SubScript, CreateLink, Image, FullScreen, SourceCode, Preview
    }

    public enum ToolbarType { Expand, MultiRow }

    public enum SaveFormat { Blob, Base64 }

    public class ToolbarItemModel
    {
        public ToolbarCommand Command { get; set; }
    }

    public class ChangeEventArgs
    {
        public string Value { get; set; }
    }

    public class BlurEventArgs { }

    public class FocusEventArgs { }

    public class SfRichTextEditor : ComponentBase
    {
        [Parameter] public string ID { get; set; }
        [Parameter] public string Value { get; set; }
        [Parameter] public EventCallback<string> ValueChanged { get; set; }
        [Parameter] public System.Linq.Expressions.Expression<Func<string>> ValueExpression { get; set; }
        [Parameter] public string Height { get; set; }
        [Parameter] public string Width { get; set; }
        [Parameter] public int MaxLength { get; set; }
        [Parameter] public bool ShowCharCount { get; set; }
        [Parameter] public bool EnableResize { get; set; }
        [Parameter] public bool AutoSaveOnIdle { get; set; }
        [Parameter] public double SaveInterval { get; set; }
        [Parameter] public bool EnableHtmlSanitizer { get; set; } = true;
        [Parameter] public RenderFragment ChildContent { get; set; }

        internal RichTextEditorEvents Events { get; set; }

        public Task RefreshUIAsync()
        {
            StateHasChanged();
            return Task.CompletedTask;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<SfRichTextEditor>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "IsFixed", true);
            builder.AddAttribute(3, "ChildContent", ChildContent);
            builder.CloseComponent();
            builder.OpenElement(4, "textarea");
            builder.AddAttribute(5, "id", ID + "_rte-editable");
            builder.AddAttribute(6, "class", "form-control e-richtexteditor");
            builder.AddAttribute(7, "style", $"height:{Height};width:{Width}");
            if (MaxLength > 0)
                builder.AddAttribute(8, "maxlength", MaxLength);
            builder.AddAttribute(9, "value", Value);
            builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, async e =>
            {
                Value = e.Value?.ToString();
                await ValueChanged.InvokeAsync(Value);
                if (Events != null)
                    await Events.ValueChange.InvokeAsync(new ChangeEventArgs { Value = Value });
            }));
            builder.AddAttribute(11, "onfocus", EventCallback.Factory.Create(this, () => Events?.Focus.InvokeAsync(new FocusEventArgs()) ?? Task.CompletedTask));
            builder.AddAttribute(12, "onblur", EventCallback.Factory.Create(this, () => Events?.Blur.InvokeAsync(new BlurEventArgs()) ?? Task.CompletedTask));
            builder.CloseElement();
        }
    }

    public class RichTextEditorEvents : ComponentBase
    {
        [CascadingParameter] public SfRichTextEditor Parent { get; set; }
        [Parameter] public EventCallback<BlurEventArgs> Blur { get; set; }
        [Parameter] public EventCallback<FocusEventArgs> Focus { get; set; }
        [Parameter] public EventCallback<ChangeEventArgs> ValueChange { get; set; }

        protected override void OnInitialized()
        {
            if (Parent != null)
                Parent.Events = this;
        }
    }

    public class RichTextEditorToolbarSettings : ComponentBase
    {
        [Parameter] public List<ToolbarItemModel> Items { get; set; }
        [Parameter] public ToolbarType Type { get; set; }
    }

    public class RichTextEditorImageSettings : ComponentBase
    {
        [Parameter] public SaveFormat SaveFormat { get; set; }
    }
}
