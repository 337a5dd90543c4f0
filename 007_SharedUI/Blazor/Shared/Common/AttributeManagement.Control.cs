using Metis.Domain.Common.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedUI.Shared.Common
{
    /// <summary>
    /// The method-control part of AttributeManagement: a control's value shown read-only (the
    /// control's read-only mode), under its name.
    /// </summary>
    public partial class AttributeManagement
    {
        [Parameter] public BaseControl Control { get; set; }

        partial void BuildControl(RenderTreeBuilder builder)
        {
            if (Control == null)
                return;
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "mm-attribute-name-browse");
            builder.AddAttribute(12, "id", Control.ClientId + "-readonly-label");
            builder.AddContent(13, Control.DisplayName);
            builder.CloseElement();
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "mm-attribute-value-browse");
            builder.AddAttribute(16, "aria-labelledby", Control.ClientId + "-readonly-label");
            builder.AddContent(17, Control is SelectControl select && !string.IsNullOrEmpty(select.ReadOnlyValue) ? select.ReadOnlyValue : Control.ValueString);
            builder.CloseElement();
        }
    }
}
