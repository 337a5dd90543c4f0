using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TALRORO.Common.Util.Windows
{
    /// <summary>
    /// Starts a program from the service. On Windows it runs in the active console session on the
    /// desktop winsta0\&lt;desktop&gt; ("default" or "WinLogOn"): with the service's own token for the
    /// user "system", else with the token of the user signed in there. Elsewhere it is a plain start.
    /// ProcessId is the id of the last program started.
    /// </summary>
    public static class LaunchProcess
    {
        public static int ProcessId { get; private set; }

        public static bool Launch(string appPath, string args, string user, string desktop)
        {
            if (!OperatingSystem.IsWindows())
            {
                using (Process process = Process.Start(new ProcessStartInfo(appPath, args ?? string.Empty) { UseShellExecute = false }))
                {
                    ProcessId = process.Id;
                }
                return true;
            }

            IntPtr token = IntPtr.Zero;
            IntPtr sourceToken = IntPtr.Zero;
            try
            {
                uint sessionId = WTSGetActiveConsoleSessionId();
                bool asSystem = string.Equals(user, "system", StringComparison.OrdinalIgnoreCase);
                bool gotToken = asSystem
                    ? OpenProcessToken(Process.GetCurrentProcess().Handle, TOKEN_ALL_ACCESS, out sourceToken)
                    : WTSQueryUserToken(sessionId, out sourceToken);
                if (!gotToken || !DuplicateTokenEx(sourceToken, MAXIMUM_ALLOWED, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out token))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                if (asSystem && !SetTokenInformation(token, TokenSessionId, ref sessionId, sizeof(uint)))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                STARTUPINFO si = new STARTUPINFO();
                si.cb = Marshal.SizeOf(si);
                si.lpDesktop = "winsta0\\" + desktop;
                string commandLine = "\"" + appPath + "\" " + (args ?? string.Empty);
                if (!CreateProcessAsUser(token, null, commandLine, IntPtr.Zero, IntPtr.Zero, false, CREATE_NEW_CONSOLE, IntPtr.Zero, null, ref si, out PROCESS_INFORMATION pi))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                ProcessId = pi.dwProcessId;
                CloseHandle(pi.hThread);
                CloseHandle(pi.hProcess);
                return true;
            }
            finally
            {
                if (token != IntPtr.Zero) CloseHandle(token);
                if (sourceToken != IntPtr.Zero) CloseHandle(sourceToken);
            }
        }

        private const uint TOKEN_ALL_ACCESS = 0xF01FF;
        private const uint MAXIMUM_ALLOWED = 0x02000000;
        private const int SecurityImpersonation = 2;
        private const int TokenPrimary = 1;
        private const int TokenSessionId = 12;
        private const uint CREATE_NEW_CONSOLE = 0x00000010;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr token, uint access, IntPtr attributes, int level, int type, out IntPtr newToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetTokenInformation(IntPtr token, int infoClass, ref uint info, int length);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string appName, string commandLine, IntPtr processAttributes, IntPtr threadAttributes,
            bool inheritHandles, uint flags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInfo);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
