using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace TALRORO.Common.Util
{
    /// <summary>
    /// Calls into user32 for window handles: z-order, the list of application windows and the
    /// WM_COPYDATA payload. Off Windows there are no such handles: the calls do nothing and the
    /// window list stays empty.
    /// </summary>
    public class Win32APIUtil
    {
        public enum WindowsMessage : uint
        {
            WM_COPYDATA = 0x004A,
        }

        /// <summary>The COPYDATASTRUCT that lParam of WM_COPYDATA points to.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT_CODEC
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>A visible top-level window with a title.</summary>
        public class CapturableWindow
        {
            public IntPtr Handle { get; set; }
            public string Title { get; set; }
        }

        /// <summary>The windows FindAppWindows found.</summary>
        public List<CapturableWindow> listWnd = new List<CapturableWindow>();

        /// <summary>Fills listWnd with the visible top-level windows that have a title, tool windows left out.</summary>
        public void FindAppWindows()
        {
            listWnd.Clear();
            if (!OperatingSystem.IsWindows())
            {
                return;
            }
            IntPtr shell = GetShellWindow();
            EnumWindows((hWnd, lParam) =>
            {
                if (hWnd == shell || !IsWindowVisible(hWnd))
                {
                    return true;
                }
                if ((GetWindowLongPtr(hWnd, GWL_EXSTYLE).ToInt64() & WS_EX_TOOLWINDOW) != 0)
                {
                    return true;
                }
                int length = GetWindowTextLength(hWnd);
                if (length == 0)
                {
                    return true;
                }
                var sb = new StringBuilder(length + 1);
                GetWindowText(hWnd, sb, sb.Capacity);
                listWnd.Add(new CapturableWindow { Handle = hWnd, Title = sb.ToString() });
                return true;
            }, IntPtr.Zero);
        }

        public static bool IsWindowMinimized(IntPtr hWnd)
        {
            return OperatingSystem.IsWindows() && IsIconic(hWnd);
        }

        /// <summary>Off Windows every window counts as visible.</summary>
        public static bool IsWindowVisible(IntPtr hWnd)
        {
            return !OperatingSystem.IsWindows() || IsWindowVisibleNative(hWnd);
        }

        /// <summary>The process name of the window's owner; "" when it can't be found.</summary>
        public static string GetProcessNameByHwnd(IntPtr hWnd)
        {
            if (!OperatingSystem.IsWindows())
            {
                return string.Empty;
            }
            try
            {
                GetWindowThreadProcessId(hWnd, out uint pid);
                using (Process process = Process.GetProcessById((int)pid))
                {
                    return process.ProcessName;
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogError("GetProcessNameByHwnd: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>Puts the window on top of all others and gives it the focus.</summary>
        public static void SetWindowTopMostAndActive(IntPtr hWnd)
        {
            if (!OperatingSystem.IsWindows() || hWnd == IntPtr.Zero)
            {
                return;
            }
            SetWindowPos(hWnd, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW);
            SetForegroundWindow(hWnd);
        }

        /// <summary>Puts the window on top of all others without taking the focus.</summary>
        public static void SetWindowTopMostNoActivate(IntPtr hWnd)
        {
            if (!OperatingSystem.IsWindows() || hWnd == IntPtr.Zero)
            {
                return;
            }
            SetWindowPos(hWnd, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW | SWP_NOACTIVATE);
        }

        /// <summary>
        /// Marks the window with the window property automationId, so that the shell extension finds
        /// it (EnumWindows plus GetProp) to send its WM_COPYDATA to.
        /// </summary>
        public static void RegisterWindowAutomationId(IntPtr hWnd, string automationId)
        {
            if (!OperatingSystem.IsWindows() || hWnd == IntPtr.Zero)
            {
                return;
            }
            SetProp(hWnd, automationId, new IntPtr(1));
        }

        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_SHOWWINDOW = 0x0040;
        private const int GWL_EXSTYLE = -20;
        private const long WS_EX_TOOLWINDOW = 0x00000080;

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr GetShellWindow();

        [DllImport("user32.dll", EntryPoint = "IsWindowVisible")]
        private static extern bool IsWindowVisibleNative(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
        private static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SetProp(IntPtr hWnd, string lpString, IntPtr hData);
    }
}
