using System;
using System.IO;

namespace SharedUI
{
    public class Logger
    {
        private static readonly string LogFilePath = "/var/log/WellaNoTeamAnywhereService.log";

        public static void LogToFile(string logMsg)
        {
            // Any failure, such as missing permission for the /var/log path, is printed to the
            // console instead of thrown, so logging never stops the caller.
            try
            {
                // Check if the log file exists, if not, create a new one
                if (!File.Exists(LogFilePath))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath)); // Create directory if it doesn't exist
                    File.Create(LogFilePath).Dispose(); // Create the log file
                }

                // Append the log message to the file
                using (StreamWriter sw = new StreamWriter(LogFilePath, append: true))
                {
                    // Local time, not UTC, with no zone marker.
                    string currentTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    string formattedLogMsg = $"[{currentTime}] {logMsg}";
                    sw.WriteLine(formattedLogMsg);
                }

                // Perform the file size check after writing
                CheckFileSize();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error writing log: " + ex.Message);
            }
        }

        private static void CheckFileSize()
        {
            try
            {
                FileInfo fileInfo = new FileInfo(LogFilePath);
                long maxSize = 2097152; // 2 MB

                // Truncation happens only after the write, so the message that crosses the limit
                // is lost along with everything before it. The check is strictly greater: a file
                // of exactly 2097152 bytes (2 * 1024 * 1024) is kept.
                if (fileInfo.Length > maxSize)
                {
                    // Empty the log file if it exceeds the max size
                    File.WriteAllText(LogFilePath, string.Empty);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error checking file size: " + ex.Message);
            }
        }
    }
}
