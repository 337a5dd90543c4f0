namespace SharedUI.Localization
{
    /// <summary>
    /// The marker type of the library's strings (Resources.resx beside it) for IStringLocalizer.
    /// </summary>
    public class Resources
    {
    }
}
