using System.Linq;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;

namespace SharedUI
{
    /// <summary>
    /// Book-keeping shared by the per-session permission windows: how many are open, and how many
    /// sessions hold the secure display (the mask over the shared desktop) open.
    /// </summary>
    public class PermissionWindowsHelper
    {
        public static PermissionWindowsHelper Instance { get; } = new PermissionWindowsHelper();

        private readonly object _locker = new object();
        private int _refSecureDisplayCount;
        private bool _createdSecureDisplay;

        /// <summary>Set while the permission windows close because the OS session changed.</summary>
        public bool IsClosedBySessionChange { get; set; }

        /// <summary>The open per-session permission windows (SessionPermissionWindow).</summary>
        public int Count()
        {
            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                return desktop.Windows.Count(w => w.GetType().Name == "SessionPermissionWindow");
            }
            return 0;
        }

        public int GetRefSecureDisplayCount()
        {
            lock (_locker) return _refSecureDisplayCount;
        }

        public void IncrementRefSecureDisplayCount()
        {
            lock (_locker) _refSecureDisplayCount++;
        }

        /// <summary>Never goes below zero.</summary>
        public void DecrementRefSecureDisplayCount()
        {
            lock (_locker)
            {
                if (_refSecureDisplayCount > 0)
                    _refSecureDisplayCount--;
            }
        }

        public void SetCreatedSecureDisplay(bool created)
        {
            lock (_locker) _createdSecureDisplay = created;
        }
    }
}
