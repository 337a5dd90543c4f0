namespace Metis.WebUI.Shared.TopBar
{
    /// <summary>
    /// The categories the top-bar search offers.
    /// </summary>
    public class SearchCategoriesDto
    {
        public List<SearchCategoryDto> Categories { get; set; } = new List<SearchCategoryDto>();
    }

    public class SearchCategoryDto
    {
        public string Text { get; set; }
        public string Value { get; set; }
    }
}
