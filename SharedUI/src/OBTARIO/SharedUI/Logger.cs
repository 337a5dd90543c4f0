using System;
using System.IO;

namespace OBTARIO.SharedUI
{
    public class Logger
    {
        private static bool bDebug = false;
        private static readonly string LogFilePath = "/tmp/EVROVIADebug.txt";

        public static void LogToFile(string logMsg)
        {
            // With bDebug false every call returns here, so nothing is written and no file is
            // created.
            if (bDebug == false)
                return;

            try
            {
                // Ensure the directory and file exist
                if (!File.Exists(LogFilePath))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath)!);
                    // Dispose releases the handle from File.Create at once, so the StreamWriter
                    // below can open the same file.
                    File.Create(LogFilePath).Dispose();
                }

                // Append the log message
                using (StreamWriter sw = new StreamWriter(LogFilePath, append: true))
                {
                    // Local time, not UTC.
                    string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    string logEntry = $"[{timestamp}] {logMsg}";
                    sw.WriteLine(logEntry);
                }

                // Check file size and truncate if greater than 2 MB
                CheckFileSize();
            }
            catch (Exception ex)
            {
                // Failures are only printed, never rethrown, so logging cannot stop the caller.
                Console.WriteLine($"Error writing log: {ex.Message}");
            }
        }

        private static void CheckFileSize()
        {
            try
            {
                FileInfo fileInfo = new FileInfo(LogFilePath);

                // Check if the file size is greater than 2 MB
                long maxFileSize = 2 * 1024 * 1024; // 2 MB in bytes
                // The size check runs after the write, so the file can exceed 2,097,152 bytes by
                // one entry; once it does, everything is erased, including the entry just written.
                if (fileInfo.Length > maxFileSize)
                {
                    // Truncate the file by clearing its contents
                    File.WriteAllText(LogFilePath, string.Empty);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error checking file size: {ex.Message}");
            }
        }
    }
}
