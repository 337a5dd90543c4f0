using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace TALRORO.Common.Util
{
    /// <summary>
    /// The program's log: info.log and err.log under the log root (the service writes beside it,
    /// under the root's name plus "Service"). Nothing is written until Start and while IsEnabled is false.
    /// </summary>
    public static class LogUtil
    {
        private static readonly object _locker = new object();
        private static string _logRoot = Path.Combine(Path.GetTempPath(), "WellaNoLog");
        private static bool _started = false;

        public static bool IsEnabled { get; set; } = true;

        public static void SetLogRoot(string logRoot)
        {
            _logRoot = logRoot;
        }

        public static string GetLogRoot()
        {
            return _logRoot;
        }

        /// <summary>level 0 is the info log, any other level the error log.</summary>
        public static string GetLogFile(int level)
        {
            return Path.Combine(_logRoot, level == 0 ? "info.log" : "err.log");
        }

        public static string GetServiceLogFile(int level)
        {
            return Path.Combine(_logRoot + "Service", level == 0 ? "info.log" : "err.log");
        }

        public static void Start()
        {
            Directory.CreateDirectory(_logRoot);
            _started = true;
        }

        public static void Stop()
        {
            _started = false;
        }

        public static void LogInfo(string msg)
        {
            Write(0, "INFO", msg);
        }

        public static void LogPerf(string msg)
        {
            Write(0, "PERF", msg);
        }

        public static void LogError(string msg)
        {
            Write(2, "ERROR", msg);
        }

        public static void LogError(Exception ex)
        {
            Write(2, "ERROR", ex?.ToString());
        }

        public static void Trace(Exception ex)
        {
            Write(2, "TRACE", ex?.ToString());
        }

        public static string GetCallStack()
        {
            return new StackTrace(1, true).ToString();
        }

        private static void Write(int level, string kind, string msg)
        {
            if (!_started || !IsEnabled)
            {
                return;
            }
            try
            {
                lock (_locker)
                {
                    File.AppendAllText(GetLogFile(level), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{kind}] {msg}{Environment.NewLine}", Encoding.UTF8);
                }
            }
            catch (IOException)
            {
                // A log line that can't be written is dropped; logging never stops the program.
            }
        }
    }
}
