namespace Metis.WebUI.Shared.Common.Models
{
    /// <summary>
    /// Where a page works: its section, region, context path (XPath) and node identity.
    /// </summary>
    public class PageContextInfo
    {
        public string SectionKey { get; set; }
        public string RegionKey { get; set; }
        public string XPath { get; set; }
        public string Identity { get; set; } = string.Empty;
    }
}
