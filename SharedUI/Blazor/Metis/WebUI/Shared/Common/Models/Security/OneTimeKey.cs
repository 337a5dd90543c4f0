namespace Metis.WebUI.Shared.Common.Models.Security
{
    /// <summary>
    /// A key the report server accepts once in place of the user's sign-in.
    /// </summary>
    public class OneTimeKey
    {
        public string Key { get; set; }
    }
}
