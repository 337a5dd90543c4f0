namespace Metis.WebUI.Shared.Common.Models
{
    /// <summary>
    /// The header of a page (api/pageinfo/{page}).
    /// </summary>
    public class InfoPageVm
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string SectionKey { get; set; }
        public string Xpath { get; set; }
        public string Identity { get; set; }
        public string Url { get; set; }
        public bool IsSection { get; set; }
        public string RegionKey { get; set; }
        public bool ReplaceBreadcrum { get; set; }
    }
}
