using System.Globalization;

namespace Metis.Domain.Common.Language
{
    /// <summary>
    /// One element under the root of a display configuration (for example a view's "section"): its
    /// name, its value, and its settings as Attributes.
    /// </summary>
    public class Parameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public List<Attribute> Attributes { get; set; } = new List<Attribute>();

        public List<Attribute> GetAttributes(string name)
        {
            return Attributes.Where(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// The value of the first setting of that name, else the default.
        /// </summary>
        public string GetAttributeValue(string name, string defaultValue)
        {
            return GetAttributes(name).FirstOrDefault()?.Value ?? defaultValue;
        }

        public T GetAttributeValue<T>(string name, T defaultValue)
        {
            string value = GetAttributeValue(name, null);
            if (string.IsNullOrEmpty(value))
                return defaultValue;
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// The key and alias settings of the element (a method control's method: key="..." alias="...").
        /// </summary>
        public string Key => GetAttributeValue("key", null);
        public string Alias => GetAttributeValue("alias", null);
    }
}
