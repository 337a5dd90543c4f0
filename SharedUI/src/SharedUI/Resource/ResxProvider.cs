namespace SharedUI.Resource
{
    /// <summary>
    /// The application resource "ResxProvider": XAML binds {Binding [Key], Source={StaticResource ResxProvider}}
    /// to read AppResource's strings.
    /// </summary>
    public class ResxProvider
    {
        public string this[string key] => AppResource.ResourceManager.GetString(key, AppResource.Culture) ?? key;
    }
}
