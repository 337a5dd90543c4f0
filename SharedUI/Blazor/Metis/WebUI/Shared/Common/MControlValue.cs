namespace Metis.WebUI.Shared.Common
{
    /// <summary>
    /// The value of a control in its context (api/method/controlvalue, and each control of api/method):
    /// one item, or a catalog of values to choose from.
    /// </summary>
    public class MControlValue
    {
        public bool isCatalog { get; set; }
        public Item item { get; set; }
        public Catalog catalog { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class Item
    {
        public string value { get; set; }
        public int sourceNodeOid { get; set; }
    }

    public class Catalog
    {
        public List<Values> values { get; set; } = new List<Values>();
    }

    /// <summary>
    /// One entry of a catalog: its value, its text and whether it is chosen.
    /// </summary>
    public class Values
    {
        public string Value { get; set; }
        public string Text { get; set; }
        public bool Selected { get; set; }
        public bool Disabled { get; set; }
    }
}
