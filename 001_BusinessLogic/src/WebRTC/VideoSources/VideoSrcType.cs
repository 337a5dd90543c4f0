namespace BusinessLogic.WebRTC.VideoSources
{
    /// <summary>
    /// The source type the conductor and the source lists take as an int: 0 lists the screens,
    /// 1 the application windows. The upper-case names are the same values under the names the
    /// data-channel messages use.
    /// </summary>
    public enum VideoSrcType
    {
        Screen = 0,
        Camera = 1,
        Application = 2,
        FullScreen = 3,
        HWND = 4,
        SCREEN = Screen,
        APP = Application,
        DESKTOP = FullScreen
    }
}
