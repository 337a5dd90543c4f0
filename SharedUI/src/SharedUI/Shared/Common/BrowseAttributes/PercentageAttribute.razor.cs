/*
 * Parses Attribute.Value as a float on each parameter update and renders it with a fixed number of
 * decimals followed by " %".
 */
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Globalization;

namespace SharedUI.Shared.Common.BrowseAttributes
{
    /// <summary>
    /// Formatea un valor float para que se vea como porcentage en el ListView
    /// </summary>
    public class PercentageAttribute : ComponentBase
    {
        [Parameter]
        public AttributeDto Attribute { get; set; }


        public int DecimalPositions = 1;
        private float value = 0.0f;

        protected override void OnParametersSet()
        {
            // For a null Attribute or unparsable text, TryParse sets value to 0, so "0.0 %" is
            // shown.
            float.TryParse(Attribute?.Value, out value);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The number is not scaled: in en-US, "12.34" shows as "12.3 %" and "0.5" shows as
            // "0.5 %".
            builder.AddContent(0, value.ToString($"F{DecimalPositions}", CultureInfo.CurrentCulture) + " %");
        }
    }
}
