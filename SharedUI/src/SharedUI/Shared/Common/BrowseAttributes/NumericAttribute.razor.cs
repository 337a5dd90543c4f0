/*
 * Shows a number with group separators. OnParametersSet converts Attribute.Value with
 * Convert.ToDecimal under the current culture, and BuildRenderTree formats the result with
 * Attribute.DecimalDigits decimals.
 */
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Globalization;

namespace SharedUI.Shared.Common.BrowseAttributes
{
    public class NumericAttribute : ComponentBase
    {
        [Parameter]
        public AttributeDto Attribute { get; set; }

        private decimal value = 0.0M;

        protected override void OnParametersSet()
        {
            SetFormattedValue();
        }

        public void SetFormattedValue()
        {
            // Null or empty input returns early and keeps the last parsed value, which is 0 on the
            // first render.
            if (Attribute == null ||
                string.IsNullOrEmpty(Attribute.Value))
                return;

            decimal valueParsedToDecimal = 0.0M;

            try
            {
                valueParsedToDecimal = Convert.ToDecimal(Attribute?.Value);
            }
            catch
            {
                // Text that Convert.ToDecimal rejects, such as "12a", becomes 0.
                valueParsedToDecimal = 0.0M;
            }

            value = valueParsedToDecimal;


        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // In en-US with DecimalDigits 2, "1234.5" renders as "1,234.50".
            builder.AddContent(0, value.ToString($"N{Attribute.DecimalDigits}", CultureInfo.CurrentCulture));
        }
    }
}
