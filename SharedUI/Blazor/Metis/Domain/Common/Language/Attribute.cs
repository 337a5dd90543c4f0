namespace Metis.Domain.Common.Language
{
    /// <summary>
    /// One setting of a display configuration: an XML attribute of a parameter (Name and Value), or a
    /// child element of it (Name is the element's name; key, alias, datatype, format and value are
    /// read from its XML attributes, and its own children are its Attributes).
    /// </summary>
    public class Attribute
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Key { get; set; }
        public string Alias { get; set; }
        public string DataType { get; set; }
        public string Format { get; set; }
        public List<Attribute> Attributes { get; set; } = new List<Attribute>();
        public List<Condition> Conditions { get; set; } = new List<Condition>();

        public List<Attribute> GetAttributes(string name)
        {
            return Attributes.Where(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }
}
