namespace Metis.Domain.Entities
{
    /// <summary>
    /// A method found by its key (api/methodBykey): what a method control needs to offer it.
    /// </summary>
    public class MMethod
    {
        public int Oid { get; set; }
        public string Name { get; set; }
        public string Key { get; set; }
        public string ContextKey { get; set; }
    }
}
