namespace TALRORO.DriveMapping.Code
{
    public static class ConfigSettings
    {
        /// <summary>The modes of MainWindow.ChangeUI: 2 shows the drive list, any other value the map-drive view.</summary>
        public static class MainUIShowType
        {
            public const int MapDrive = 0;
            public const int DriveList = 2;
        }
    }
}
