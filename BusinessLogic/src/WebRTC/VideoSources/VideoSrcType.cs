namespace BusinessLogic.WebRTC.VideoSources
{
    /// <summary>
    /// The source type the conductor and the source lists take as an int: 0 the screens, 1 the
    /// application windows (also the index of their tab in the share list). Each kind goes by the
    /// several names its callers use: a screen Screen, SCREEN, DESKTOP or FullScreen, a window
    /// Application, APP, HWND or (in the older share-list model) Camera.
    /// </summary>
    public enum VideoSrcType
    {
        Screen = 0,
        Camera = 1,
        Application = 1,
        FullScreen = Screen,
        HWND = Application,
        SCREEN = Screen,
        APP = Application,
        DESKTOP = FullScreen
    }
}
