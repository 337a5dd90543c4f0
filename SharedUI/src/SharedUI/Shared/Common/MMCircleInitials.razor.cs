/*
 * Renders initials as bold uppercase text centred in a fixed 40-pixel circle, with the text and
 * background colours passed in as CSS colour values.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;

namespace SharedUI.Shared.Common
{
    public class MMCircleInitials : ComponentBase
    {
        [Parameter]
        public string Initials { get; set; } = string.Empty;

        [Parameter]
        public string ColorBackground { get; set; } = string.Empty;

        [Parameter]
        public string ColorText { get; set; } = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The colours go straight into the inline style; with ColorText "white" and
            // ColorBackground "navy", the style begins "top: 4px;color: white; background-color:
            // navy;".
            string circleStyle = "top: 4px;color: " + ColorText
                + "; background-color: " + ColorBackground
                + "; width: 40px; height: 40px; border-radius: 50%; line-height: 40px; font-size:14px; text-align: center; cursor: default; z-index: 999; font-weight:bold; min-height: 40px; min-width: 40px;";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", circleStyle);
            // ToUpper uses the current culture, so "ab" shows as "AB".
            builder.AddContent(2, Initials.ToUpper());
            builder.CloseElement();
        }
    }
}
