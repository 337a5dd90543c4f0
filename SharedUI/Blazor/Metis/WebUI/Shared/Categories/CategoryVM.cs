namespace Metis.WebUI.Shared.Categories
{
    /// <summary>
    /// The categories a list can be filtered by (api/Category).
    /// </summary>
    public class CategoryVM
    {
        public List<CategoryDto> Categories { get; set; } = new List<CategoryDto>();
    }

    public class CategoryDto
    {
        public string Key { get; set; }
        public string Title { get; set; }
    }
}
