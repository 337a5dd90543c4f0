using System;
using System.Runtime.InteropServices;

namespace TALRORO.Common.Util.Windows
{
    /// <summary>
    /// Subclasses a Win32 window so that its messages reach a managed handler first; what the handler
    /// leaves unhandled goes on to the window's own procedure. Dispose puts the old procedure back.
    /// Windows only: elsewhere Attach does nothing.
    /// </summary>
    public class NativeMessageHandler : IDisposable
    {
        public delegate IntPtr WndProcHandler(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, out bool handled);

        private delegate IntPtr WndProcNative(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        private const int GWLP_WNDPROC = -4;

        private IntPtr _hWnd = IntPtr.Zero;
        private IntPtr _oldWndProc = IntPtr.Zero;
        private WndProcHandler _handler;
        // Kept in a field so the collector doesn't free the native thunk while the window uses it.
        private WndProcNative _newWndProc;

        public void Attach(IntPtr hWnd, WndProcHandler handler)
        {
            if (!OperatingSystem.IsWindows() || hWnd == IntPtr.Zero || _hWnd != IntPtr.Zero)
            {
                return;
            }
            _hWnd = hWnd;
            _handler = handler;
            _newWndProc = WndProc;
            _oldWndProc = SetWindowLongPtr(hWnd, GWLP_WNDPROC, Marshal.GetFunctionPointerForDelegate(_newWndProc));
        }

        private IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            bool handled = false;
            IntPtr result = IntPtr.Zero;
            try
            {
                result = _handler(hWnd, msg, wParam, lParam, out handled);
            }
            catch (Exception ex)
            {
                LogUtil.LogError(ex);
            }
            return handled ? result : CallWindowProc(_oldWndProc, hWnd, msg, wParam, lParam);
        }

        public void Dispose()
        {
            if (_hWnd != IntPtr.Zero && _oldWndProc != IntPtr.Zero)
            {
                SetWindowLongPtr(_hWnd, GWLP_WNDPROC, _oldWndProc);
            }
            _hWnd = IntPtr.Zero;
            _oldWndProc = IntPtr.Zero;
            _handler = null;
        }

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
        private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll", EntryPoint = "CallWindowProcW")]
        private static extern IntPtr CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
    }
}
