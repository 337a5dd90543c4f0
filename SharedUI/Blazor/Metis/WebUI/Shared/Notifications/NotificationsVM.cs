namespace Metis.WebUI.Shared.Notifications
{
    /// <summary>
    /// The user's notifications (/api/Notifications).
    /// </summary>
    public class NotificationsVM
    {
        public List<SharedUI.Shared.Notifications.NotificationDto> Items { get; set; }
    }
}
