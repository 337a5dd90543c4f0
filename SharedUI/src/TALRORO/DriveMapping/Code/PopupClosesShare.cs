using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Threading;

namespace TALRORO.DriveMapping.Code
{
    /// <summary>
    /// Keeps the open pop-up windows by a type name, so a caller can tell whether one of its
    /// pop-ups is still showing and close it when it is no longer needed.
    /// </summary>
    public class PopupClosesShare
    {
        private static readonly PopupClosesShare _instance = new PopupClosesShare();
        public static PopupClosesShare Instance
        {
            get { return _instance; }
        }

        private readonly Dictionary<string, List<Window>> _popups = new Dictionary<string, List<Window>>();
        private readonly object _lock = new object();

        private PopupClosesShare()
        {
        }

        /// <summary>
        /// Registers a pop-up under popupTypeName; it leaves the list by itself when it closes.
        /// </summary>
        public void AddPopupWindow(string popupTypeName, Window window)
        {
            if (string.IsNullOrEmpty(popupTypeName) || window == null)
            {
                return;
            }
            lock (_lock)
            {
                if (!_popups.TryGetValue(popupTypeName, out List<Window> list))
                {
                    list = new List<Window>();
                    _popups[popupTypeName] = list;
                }
                if (!list.Contains(window))
                {
                    list.Add(window);
                }
            }
            window.Closed += (s, e) => RemovePopupWindow(popupTypeName, window);
        }

        private void RemovePopupWindow(string popupTypeName, Window window)
        {
            lock (_lock)
            {
                if (_popups.TryGetValue(popupTypeName, out List<Window> list))
                {
                    list.Remove(window);
                    if (list.Count == 0)
                    {
                        _popups.Remove(popupTypeName);
                    }
                }
            }
        }

        public bool ContainsPopupWindow(string popupTypeName)
        {
            if (string.IsNullOrEmpty(popupTypeName))
            {
                return false;
            }
            lock (_lock)
            {
                return _popups.ContainsKey(popupTypeName);
            }
        }

        /// <summary>
        /// Closes every pop-up registered under popupTypeName. Callable from any thread.
        /// </summary>
        public void ClosePopupWindow(string popupTypeName)
        {
            List<Window> windows;
            lock (_lock)
            {
                if (string.IsNullOrEmpty(popupTypeName) || !_popups.TryGetValue(popupTypeName, out List<Window> list))
                {
                    return;
                }
                windows = new List<Window>(list);
                _popups.Remove(popupTypeName);
            }
            Action close = () =>
            {
                foreach (Window window in windows)
                {
                    window.Close();
                }
            };
            if (Dispatcher.UIThread.CheckAccess())
            {
                close();
            }
            else
            {
                Dispatcher.UIThread.Post(close);
            }
        }
    }
}
