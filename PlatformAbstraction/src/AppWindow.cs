namespace PlatformAbstraction;
/// <summary>
/// Plain data holder with no behaviour.
/// </summary>
public class AppWindow
{
    // Window name
    public string Title { get; set; }
    // Window id
    public int Id { get; set; }
    // Window state
    public bool IsMinimized { get; set; }
}
