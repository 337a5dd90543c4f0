namespace Metis.Domain.Configuration.Catalog
{
    /// <summary>
    /// One choice of a multiple select, copied from its catalog.
    /// </summary>
    public class SelectListItem
    {
        public string Value { get; set; }
        public string Text { get; set; }
        public bool Selected { get; set; }
        public bool Disabled { get; set; }
    }
}
