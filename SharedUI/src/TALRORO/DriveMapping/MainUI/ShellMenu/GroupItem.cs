namespace TALRORO.DriveMapping.MainUI.ShellMenu
{
    /// <summary>
    /// One group member row of SelectGroupWindow.
    /// </summary>
    public class GroupItem
    {
        public string Name { get; set; }
        public string Email { get; set; }
    }
}
