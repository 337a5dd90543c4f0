using Metis.WebUI.Shared.TopBar;

namespace Metis.WebUI.Shared.Common
{
    /// <summary>
    /// The system and user info the shell loads at start (api/systeminfo).
    /// </summary>
    public class AppInfoDto
    {
        public SystemInfoDto Config { get; set; }
        public UserInfoDto User { get; set; }
    }

    public class SystemInfoDto
    {
        public string Alias { get; set; }
        public int DecimalDigits { get; set; }
        public string TimeZoneDate { get; set; }
        public bool AutoSaveEnabled { get; set; }
        public SearchCategoriesDto SearchCategories { get; set; }
    }

    public class UserInfoDto
    {
        public string UserName { get; set; }
        public string FullName { get; set; }
        public bool IsAdmin { get; set; }
    }
}
