namespace Metis.WebUI.Shared.Welcome
{
    /// <summary>
    /// One shortcut card of the home page (api/WelcomeShortcuts).
    /// </summary>
    public class WelcomeShorcutsVm
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Uri { get; set; }
        public string Color { get; set; }
        public string ColorTetxFooter { get; set; }
    }

    /// <summary>
    /// The items the user worked on last (api/welcomepickup).
    /// </summary>
    public class WelcomePickupVm
    {
        public List<WelcomePickupDto> HomePickupDtos { get; set; } = new List<WelcomePickupDto>();
    }

    public class WelcomePickupDto
    {
        public int Oid { get; set; }
        public string Name { get; set; }
        public string UriPath { get; set; }
        public string TypeName { get; set; }
    }

    /// <summary>
    /// The system's welcome text (api/Welcome).
    /// </summary>
    public class WelcomeSystemInfoVM
    {
        public WelcomeInfoDto WelcomeInfo { get; set; }
    }

    public class WelcomeInfoDto
    {
        public string Title { get; set; }
        public string SubTitle { get; set; }
    }
}
