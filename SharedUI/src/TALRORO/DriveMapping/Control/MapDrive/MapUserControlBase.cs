using System.Collections.Generic;
using Avalonia.Controls;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.WebDAV;

namespace TALRORO.DriveMapping.Control.MapDrive
{
    /// <summary>
    /// A tab of the map-drive view (new drive, team drives, history): MapDrive asks the selected
    /// tab for the drives to map.
    /// </summary>
    public class MapUserControlBase : UserControl
    {
        /// <summary>Which drives a tab lists: the user's own and team drives, or those mapped before.</summary>
        public enum Map_Drive_Type
        {
            LocalDrive,
            HistoryDrive
        }

        /// <summary>The views MainWindow.ChangeUI shows from a tab; both go back to the drive list.</summary>
        public static class WindowState
        {
            public const int MapDriveList = ConfigSettings.MainUIShowType.DriveList;
            public const int HomeWithLeft = ConfigSettings.MainUIShowType.DriveList;
        }

        public MainWindow HostWindow { get; set; }

        /// <summary>The drives this tab has chosen to map; null when its input is not valid.</summary>
        public virtual List<DirInfo> GetDrives()
        {
            return new List<DirInfo>();
        }
    }
}
