/*
 * Renders an attribute's value as text through ObjectExtensions.GetValueStringFormatted with the
 * "DATETIME" kind, passing the attribute's own Format as the last argument; a null Attribute
 * passes nulls.
 */
using Metis.Domain.Common.Extensions;
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedUI.Shared.Common.BrowseAttributes
{
    public class DatetimeAttribute : ComponentBase
    {
        [Parameter]
        public AttributeDto Attribute { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddContent(0, ObjectExtensions.GetValueStringFormatted(Attribute?.Value, "DATETIME", true, null, Attribute?.Format));
        }
    }
}
