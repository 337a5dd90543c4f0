using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace TALRORO.Common.Util
{
    /// <summary>Reads the program's log files for the event-log views.</summary>
    public static class EventLog
    {
        /// <summary>The most of a log that is shown: its last 512 KB.</summary>
        private const int MaxBytes = 512 * 1024;

        /// <summary>
        /// The text of a log file (kind 0 the info log, 1 the error log), read while the logger may
        /// still be writing it; only the tail of a big file, from its first whole line on. "" when
        /// the file is missing or can't be read.
        /// </summary>
        public static async Task<string> GetLogTextAsync(string file, int kind)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return string.Empty;
            }
            try
            {
                using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    bool cut = fs.Length > MaxBytes;
                    if (cut)
                    {
                        fs.Seek(-MaxBytes, SeekOrigin.End);
                    }
                    using (var reader = new StreamReader(fs, Encoding.UTF8))
                    {
                        string text = await reader.ReadToEndAsync();
                        if (cut)
                        {
                            int firstLine = text.IndexOf('\n');
                            text = firstLine >= 0 ? text.Substring(firstLine + 1) : text;
                        }
                        return text;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogInfo("GetLogTextAsync " + (kind == 0 ? "info" : "error") + " log " + file + ": " + ex.Message);
                return string.Empty;
            }
        }
    }
}
