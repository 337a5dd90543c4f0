/*
 * Exposes one shared DownloadFileTracker through a static field, and the private constructor
 * prevents any instances.
 */
using System.Collections.Concurrent;
using TALRORO.Common.Util;

namespace TALRORO.DriveMapping.MainUI.ShellMenu;

public sealed class DownloadFileTrackerHelper
{   
    
    private DownloadFileTrackerHelper() { }

    public static readonly DownloadFileTracker downloadTracker = new DownloadFileTracker();
}
