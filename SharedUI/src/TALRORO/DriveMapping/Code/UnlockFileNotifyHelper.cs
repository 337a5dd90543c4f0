using System;
using System.Collections.Generic;

namespace TALRORO.DriveMapping.Code
{
    /// <summary>
    /// What the "locked by another user" dialog remembers: per cloud file, whether the user asked to
    /// be told when it is unlocked, and whether a lock or unlock dialog may be shown now.
    /// </summary>
    public static class UnlockFileNotifyHelper
    {
        public static readonly UnlockFileNotifySetting unlockFileNotifySetting = new UnlockFileNotifySetting();
    }

    public class UnlockFileNotifySetting
    {
        private readonly HashSet<string> _notifyPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new object();

        /// <summary>
        /// False while a lock dialog is pending; it is set again when the dialog is answered
        /// (SetNotify).
        /// </summary>
        public bool IsShowLockMessage { get; set; } = true;

        /// <summary>
        /// False while an unlock dialog is pending.
        /// </summary>
        public bool IsShowUnlockMessage { get; set; } = true;

        /// <summary>
        /// When true, no lock or unlock dialog is shown at all.
        /// </summary>
        public bool NotDisplayThisMessage { get; set; } = false;

        /// <summary>
        /// True when the user asked to be told once the file at path is unlocked.
        /// </summary>
        public bool IsNotify(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            lock (_lock)
            {
                return _notifyPaths.Contains(path);
            }
        }

        public void Remove(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            lock (_lock)
            {
                _notifyPaths.Remove(path);
            }
        }

        /// <summary>
        /// Stores the answer of the lock dialog's check box for path, and lets the next lock
        /// dialog show.
        /// </summary>
        public void SetNotify(string path, bool isNotify)
        {
            if (!string.IsNullOrEmpty(path))
            {
                lock (_lock)
                {
                    if (isNotify)
                    {
                        _notifyPaths.Add(path);
                    }
                    else
                    {
                        _notifyPaths.Remove(path);
                    }
                }
            }
            IsShowLockMessage = true;
        }
    }
}
