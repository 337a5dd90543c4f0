namespace Metis.WebUI.Shared.Common
{
    /// <summary>
    /// One attribute of a node as the browse views show it: its key, name or alias, data type
    /// (TEXT, DATE, FILE, URL, ...), display format and value.
    /// </summary>
    public class AttributeDto
    {
        public int NodeOid { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string DataType { get; set; }
        public string Format { get; set; }
        public int DecimalDigits { get; set; }
        public string Value { get; set; }
    }
}
