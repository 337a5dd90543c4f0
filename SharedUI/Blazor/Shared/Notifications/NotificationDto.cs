namespace SharedUI.Shared.Notifications
{
    /// <summary>
    /// One notification, from /api/Notifications or the hub's NOTIFY event.
    /// </summary>
    public class NotificationDto
    {
        public int Oid { get; set; }
        public string Title { get; set; }
        public string Path { get; set; }
        public bool IsRead { get; set; }
        public string Metadata { get; set; }
    }
}
