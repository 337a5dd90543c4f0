/*
 * Keeps a process-wide list of registered windows and drops each one on its Closed event. A single
 * lock guards adds, removals and reads.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;

namespace SharedUI.MainUI;

public static class WindowTracker
{
    private static readonly List<Window>             _windows       = new();
    private static readonly object                   _lockCloseWnd  = new();

    public static void AddWindow(Window window)
    {
        lock (_lockCloseWnd)
        {
            _windows.Add(window);
            // Adding the same window twice stores it twice, and each Closed handler removes one
            // entry.
            window.Closed += (sender, e) =>
                             {
                                 lock (_lockCloseWnd)
                                     _windows.Remove(window);
                             };
        }
    }
    
    /// <summary>
    /// Returns a copy, so callers can iterate it while windows close.
    /// </summary>
    public static IEnumerable<Window> GetAllWindows()
    {
        lock (_lockCloseWnd)
            return _windows.ToList();
    }
}
