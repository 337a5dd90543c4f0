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
        [Parameter] public BaseControl ReadOnlyControl { get; set; }

        partial void BuildControl(RenderTreeBuilder builder)
        {
            var control = Control ?? ReadOnlyControl;
            if (control == null)
                return;
            if (ShowName)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "mm-attribute-name-browse");
                builder.AddAttribute(12, "id", control.ClientId + "-readonly-label");
                builder.AddContent(13, control.DisplayName);
                builder.CloseElement();
            }
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "mm-attribute-value-browse");
            builder.AddAttribute(16, "aria-labelledby", control.ClientId + "-readonly-label");
            builder.AddContent(17, !string.IsNullOrEmpty(control.ReadOnlyValue) ? control.ReadOnlyValue : control.ValueString);
            builder.CloseElement();
        }
    }
}
