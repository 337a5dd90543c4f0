namespace Metis.WebUI.Shared.Help
{
    /// <summary>
    /// A help page as HelpInfo shows it, taken from the help node's attributes.
    /// </summary>
    public class HelpVm
    {
        public string Header { get; set; }
        public string Text { get; set; }
        public string Files { get; set; }
    }
}
