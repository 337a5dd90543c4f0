/*
 * Shows a currency amount. OnParametersSet parses Attribute.Value with current-culture currency
 * rules into a decimal field, and BuildRenderTree formats that field with the culture's currency
 * symbol and Attribute.DecimalDigits decimals.
 */
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Globalization;

namespace SharedUI.Shared.Common.BrowseAttributes
{
    public class MoneyAttribute : ComponentBase
    {
        [Parameter]
        public AttributeDto Attribute { get; set; }
        private decimal value = 0.0M;

        protected override void OnParametersSet()
        {
            // A null or empty Value skips the update, so value keeps its previous number, which is
            // 0 on the first render.
            if (Attribute is not null && Attribute.Value is not null && Attribute.Value.Length > 0)
            {
                SetFormattedValue();
            }
        }

        public void SetFormattedValue()
        {
            decimal valueParsedToDecimal = 0.0M;

            try
            {
                valueParsedToDecimal = GetDecimalValue();
            }
            catch
            {
                // Any exception from parsing also yields 0.
                valueParsedToDecimal = 0.0M;
            }

            value = valueParsedToDecimal;
        }

        public decimal GetDecimalValue()
        {
            if (Attribute == null ||
                string.IsNullOrEmpty(Attribute.Value))
            {
                return 0.0M;
            }

            decimal decimalValue;

            //analiza texto de moneda con el formato de la cultura actual
            if (decimal.TryParse(Attribute.Value,
                NumberStyles.Currency,
                NumberFormatInfo.CurrentInfo,
                out decimalValue))
            {
                return decimalValue;
            }
            else
            {
                // Unparsable text such as "abc" yields 0, which then displays as a zero amount.
                return 0.0M;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // In en-US with DecimalDigits 2, the value 1234.5 renders as "$1,234.50".
            builder.AddContent(0, value.ToString($"C{Attribute.DecimalDigits}", CultureInfo.CurrentCulture));
        }

    }
}
