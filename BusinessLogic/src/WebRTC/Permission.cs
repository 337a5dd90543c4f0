namespace BusinessLogic.WebRTC
{
    /// <summary>
    /// What the device's user lets one viewer use in a session (the permission panel,
    /// PermissionControl). A new permission allows everything, as RemoteEVROVIADeviceAbility does.
    /// </summary>
    public class Permission
    {
        public bool KeyboardMouse = true;
        public bool Microphone = true;
        public bool Clipboard = true;
        public bool Transfer = true;
    }
}
