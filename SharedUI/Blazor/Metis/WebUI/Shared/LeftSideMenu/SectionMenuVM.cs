namespace Metis.WebUI.Shared.LeftSideMenu
{
    /// <summary>
    /// The left menu as the server sends it (api/menu).
    /// </summary>
    public class SectionMenuVM
    {
        public List<SectionMenuDto> SectionMenuDto { get; set; }
    }

    public class SectionMenuDto
    {
        public string Key { get; set; }
        public string Title { get; set; }
        public string Alias { get; set; }
        public string Url { get; set; }
        public string Icon { get; set; }
        public string GIcon { get; set; }
        public string Color { get; set; }
        public List<SubsectionDto> Subsections { get; set; }
        public string HoverColor { get; set; }
    }

    public class SubsectionDto
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public string Icon { get; set; }
        public string GIcon { get; set; }
    }
}
