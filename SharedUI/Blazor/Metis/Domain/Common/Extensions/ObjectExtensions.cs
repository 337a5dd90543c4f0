using System.Collections;

namespace Metis.Domain.Common.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// True when the value holds something: not null, not blank text, not an empty collection.
        /// </summary>
        public static bool IsUseful(this object value)
        {
            return value switch
            {
                null => false,
                string text => !string.IsNullOrWhiteSpace(text),
                ICollection collection => collection.Count > 0,
                _ => true
            };
        }

        /// <summary>
        /// A stored value as text to show by its data type: DATE as yyyy-MM-dd, DATETIME as
        /// yyyy-MM-dd HH:mm, TIME as HH:mm (or the given format); MONEY, NUMERIC and PERCENTAGE with
        /// the given decimals. Unformatted, or a value that does not read as its type, stays as it is.
        /// </summary>
        public static string GetValueStringFormatted(this object value, string dataType, bool formatted, int? decimalDigits = null, string format = null)
        {
            string text = value?.ToString();
            if (!formatted || string.IsNullOrEmpty(text))
                return text;
            var culture = System.Globalization.CultureInfo.InvariantCulture;
            switch (dataType)
            {
                case "DATE":
                case "DATETIME":
                case "TIME":
                    if (!DateTime.TryParse(text, culture, System.Globalization.DateTimeStyles.None, out var date))
                        return text;
                    return date.ToString(format ?? (dataType == "DATE" ? "yyyy-MM-dd" : dataType == "TIME" ? "HH:mm" : "yyyy-MM-dd HH:mm"), culture);
                case "MONEY":
                case "NUMERIC":
                case "PERCENTAGE":
                    if (!decimal.TryParse(text, System.Globalization.NumberStyles.Any, culture, out var number))
                        return text;
                    return number.ToString(format ?? "N" + (decimalDigits ?? 2), culture);
                default:
                    return text;
            }
        }

        /// <summary>
        /// The value as text, or the default when it is null.
        /// </summary>
        public static string OrEmpty(this object value, string defaultValue = "")
        {
            return value?.ToString() ?? defaultValue;
        }

        /// <summary>
        /// True when the list exists and holds at least one item.
        /// </summary>
        public static bool HasElements<T>(this IEnumerable<T> items)
        {
            return items != null && items.Any();
        }
    }
}
