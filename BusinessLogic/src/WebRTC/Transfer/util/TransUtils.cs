/*
 * Static helpers for the transfer code: local file creation, positional writes and reads, appends,
 * deletes, renames and moves, plus MD5 and CRC-32 hashing, display formatting of sizes, speeds and
 * durations, and parsing of path strings written with backslashes or slashes. The file operations
 * come in pairs, a blocking one and a ValueTask one that either opens its stream with asynchronous
 * I/O or pushes the blocking call onto Task.Run. The path helpers share GetSeparatorFromPath to
 * choose one separator per path. GetRelativePath sends both inputs through NormalizePathWithRoot,
 * which uses ExtractRoot, and rebuilds results whose roots differ with CombineRootAndComponents.
 * The CRC lookup table is built once into a static field and read by both checksum methods.
 */
using BusinessLogic.WebRTC.Transfer.data;
using TALRORO.Common;
using TALRORO.Common.Util;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace BusinessLogic.WebRTC.Transfer.util
{
    public static class TransUtils
    {
        /// <summary>
        /// Creates the directory and any missing parents and leaves an existing one as it is. A
        /// null, empty or whitespace path is only logged and the method returns normally, so
        /// callers get no exception.
        /// </summary>
        public static void EnsureDirectory(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                LogUtil.LogError("The directory path cannot be empty. directoryPath");
                return;
            }
            Directory.CreateDirectory(directoryPath);
        }

        /// <summary>
        /// The blocking create runs on the thread pool. ct is handed to Task.Run, so it only
        /// prevents the work if it is cancelled before the work starts, and in that case the await
        /// throws.
        /// </summary>
        public static async ValueTask EnsureDirectoryAsync(string directoryPath, CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                LogUtil.LogError("The directory path cannot be empty. directoryPath");
                return;
            }
            await Task.Run(() => Directory.CreateDirectory(directoryPath), ct);
        }

        /// <summary>
        /// 创建空文件（如果文件已存在，会被清空）
        /// </summary>
        public static void CreateEmptyFile(string directoryPath, string fileName)
        {
            // 确保目录存在
            EnsureDirectory(directoryPath);

            // 创建空文件（如果文件已存在，会被清空）
            using var fs = File.Create(Path.Combine(directoryPath, fileName));
        }

        /// <summary>
        /// 异步创建空文件（如果文件已存在，会被清空）
        /// </summary>
        /// <param name="directoryPath">目标目录</param>
        /// <param name="fileName">文件名</param>
        /// <param name="ct">取消令牌</param>
        public static async ValueTask CreateEmptyFileAsync(string directoryPath, string fileName, CancellationToken ct = default)
        {
            await EnsureDirectoryAsync(directoryPath, ct);

            // With an empty directoryPath the combined path is just fileName.
            string path = Path.Combine(directoryPath, fileName);
            // FileMode.Create truncates an existing file to zero length. FileShare.None makes the
            // open fail while another handle has the file open.
            await using var fs = new FileStream(
                path,
                FileMode.Create,
                FileAccess.Write,
                FileShare.None,
                bufferSize: 4096,
                FileOptions.Asynchronous);     // 异步选项
            await fs.FlushAsync(ct);  // 只是让 OS 把「空文件头」真正落盘
        }

        /// <summary>
        /// 写入某段的内容, 当文件不存在时会在这段位置创建文件, 并用0对文件中没有写过的部分填充
        /// 如果文件有内容, 此段位置原来的内容会被替换
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="offset"></param>
        /// <param name="buffer"></param>
        public static void WriteAt(string filePath, long offset, byte[] buffer)
        {
            // Wrapping the array as a span lets both overloads share one body. A null array
            // becomes an empty span: nothing is written, but a missing file is still created.
            WriteAt(filePath, offset, buffer.AsSpan());
        }

        public static void WriteAt(string filePath, long offset, ReadOnlySpan<byte> buffer)
        {
            if (offset < 0) throw new ArgumentOutOfRangeException(nameof(offset));

            // OpenOrCreate neither truncates nor appends, so bytes outside [offset, offset +
            // length) keep their values. FileShare.Read admits readers, but a second writer
            // opening the same file meanwhile gets an IOException, so callers must serialize
            // writes to one file.
            using var fs = new FileStream(filePath, FileMode.OpenOrCreate,FileAccess.Write, FileShare.Read);

            // Seeking past the end is allowed and the write then extends the file; a 10-byte file
            // written at offset 100 with 4 bytes becomes 104 bytes long.
            fs.Seek(offset, SeekOrigin.Begin);               // 快速随机定位
            fs.Write(buffer);                                 // 高速顺序写
        }

        /// <summary>
        /// 异步写入某段的内容, 当文件不存在时会在这段位置创建文件, 并用0对文件中没有写过的部分填充
        /// 如果文件有内容, 此段位置原来的内容会被替换
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="offset"></param>
        /// <param name="buffer"></param>
        /// <param name="ct"></param>
        public static async ValueTask WriteAtAsync(string filePath, long offset, byte[] buffer, CancellationToken ct = default)
        {
            // A null array gives an empty ReadOnlyMemory, so the same rules as the span overload
            // apply.
            await WriteAtAsync(filePath, offset, buffer.AsMemory(), ct);
        }

        public static async ValueTask WriteAtAsync(string filePath, long offset, ReadOnlyMemory<byte> buffer, CancellationToken ct = default)
        {
            if (offset < 0) throw new ArgumentOutOfRangeException(nameof(offset));


            // The open mode and sharing are the same as in the synchronous overload, so the
            // one-writer-per-file rule holds here as well.
            await using var fs = new FileStream(
                filePath,
                FileMode.OpenOrCreate,
                FileAccess.Write,
                FileShare.Read,
                bufferSize: 4096,                // 4 KB 只是「OS 缓冲」，不是用户代码缓冲
                FileOptions.Asynchronous);       // 告诉 OS 用异步 I/O

            // Seek only sets the position, synchronously. The write then fills from there and
            // extends the file when offset lies past its end.
            fs.Seek(offset, SeekOrigin.Begin);
            await fs.WriteAsync(buffer, ct);
        }

        /// <summary>
        /// 把内存块一次性顺序追加到文件尾
        /// </summary>
        /// <param name="filePath">目标文件（会自动创建）</param>
        /// <param name="buffer">待写入的数据</param>

        public static void Append(string filePath, byte[] buffer)
        {
            // FileMode.Append creates a missing file, starts at its end and allows write access
            // only. FileShare.Read again makes a concurrent second writer fail.
            using var fs = new FileStream(filePath,
                                  FileMode.Append,
                                  FileAccess.Write,
                                  FileShare.Read);   // 允许其他进程同时读
            fs.Write(buffer);                       // 高速顺序追加
        }

        public static async ValueTask AppendAsync(string filePath, byte[] buffer, CancellationToken ct = default)
        {
            await using var fs = new FileStream(
                filePath,
                FileMode.Append,
                FileAccess.Write,
                FileShare.Read,
                bufferSize: 4096,
                FileOptions.Asynchronous);

            // Cancellation through ct propagates as an exception, because nothing here catches it.
            await fs.WriteAsync(buffer, ct);
        }

        /// <summary>
        /// 把文本顺序追加到文件尾（UTF-8 编码）
        /// </summary>
        /// <param name="filePath">目标文件（会自动创建）</param>
        /// <param name="text">待写入的字符串</param>
        public static void AppendText(string filePath, string text)
        {
            // Encoding.GetBytes emits no byte-order mark, so repeated appends form one continuous
            // UTF-8 text.
            Append(filePath, System.Text.Encoding.UTF8.GetBytes(text));
        }

        public static async ValueTask AppendTextAsync(string filePath, string text, CancellationToken ct = default)
        {
            await AppendAsync(filePath, System.Text.Encoding.UTF8.GetBytes(text), ct);
        }

        /// <summary>
        /// A missing file is skipped. Any exception, such as a locked file or a denied permission,
        /// is swallowed, so a failed delete looks the same to the caller as a success.
        /// </summary>
        public static void DeleteFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);                 // 已存在 → 删
                }
            }
            catch { }
        }

        /// <summary>
        /// Exceptions are swallowed as in DeleteFile. That includes the cancellation raised when ct
        /// is already cancelled, so a cancelled call returns normally and leaves the file in place.
        /// </summary>
        public static async ValueTask DeleteFileAsync(string filePath, CancellationToken ct = default)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    await Task.Run(() =>
                    {
                        File.Delete(filePath);
                    }, ct);
                }
            }
            catch
            {
            }                
        }

        public static void RenameFile(string filePath, string newName)
        {
            // For a bare file name GetDirectoryName yields an empty string, and the target becomes
            // newName relative to the current directory.
            string dir = Path.GetDirectoryName(filePath)!;          // 原目录
            string dest = Path.Combine(dir, newName);               // 目标完整路径
            // overwrite: true replaces an existing file that already has the new name.
            File.Move(filePath, dest, overwrite: true);             // 移动 = 重命名
        }


        /// <summary>
        /// The target is computed as in RenameFile. The move runs on the thread pool, and ct can
        /// only stop it before it starts.
        /// </summary>
        public static async ValueTask RenameFileAsync(string filePath, string newName, CancellationToken ct = default)
        {
            string dir = Path.GetDirectoryName(filePath)!;
            string dest = Path.Combine(dir, newName);

            await Task.Run(() =>
            {
                File.Move(filePath, dest, overwrite: true);
            }, ct);
        }

        /// <summary>
        /// 把任意文件移到指定目录（目录不存在会自动创建）
        /// </summary>
        /// <param name="sourceFile">原文件完整路径</param>
        /// <param name="destDir">目标目录（绝对路径）</param>
        /// <param name="destName">可选：移动后在新目录中的文件名；为空则保持原名</param>
        public static void MoveFileToDirectory(string sourceFile, string destDir, string? destName = null)
        {
            // The directory is created first so that File.Move has a destination. An empty destDir
            // is only logged, and the move then targets the bare file name.
            EnsureDirectory(destDir);

            // Only null falls back to the source file's name; an empty destName is used as given.
            string fileName = destName ?? Path.GetFileName(sourceFile);
            string destPath = Path.Combine(destDir, fileName);

            // overwrite: true 表示同名直接覆盖
            File.Move(sourceFile, destPath, overwrite: true);
        }

        public static async ValueTask MoveFileToDirectoryAsync(string sourceFile, string destDir, string? destName = null, CancellationToken ct = default)
        {
            await EnsureDirectoryAsync(destDir, ct);

            string fileName = destName ?? Path.GetFileName(sourceFile);
            string destPath = Path.Combine(destDir, fileName);

            await Task.Run(() =>
            {
                File.Move(sourceFile, destPath, overwrite: true);
            }, ct);
        }

        /// <summary>
        /// 读取指定位置与长度的文件内容
        /// </summary>
        /// <param name="filePath">文件完整路径</param>
        /// <param name="offset">起始字节位置（0 基）</param>
        /// <param name="length">想读多少字节</param>
        /// <returns>实际读取到的字节数组；如果文件不存在或长度为0、偏移越界则返回空数组</returns>
        public static byte[] ReadAt(string filePath, long offset, int length)
        {
            // 1. 基础校验
            if (!File.Exists(filePath) || length <= 0 || offset < 0)
                return Array.Empty<byte>();

            // 2. 打开文件（共享读）
            using var fs = new FileStream(filePath,
                                          FileMode.Open,
                                          FileAccess.Read,
                                          FileShare.Read);

            // 3. 可读范围校验
            if (offset >= fs.Length)
                return Array.Empty<byte>();

            // The read is clamped to the bytes left after offset: a 100-byte file read at offset
            // 90 for 20 bytes gives realLen 10. The cast cannot overflow, because the minimum is
            // at most length, which is an int.
            int realLen = (int)Math.Min(length, fs.Length - offset);
            byte[] buffer = new byte[realLen];

            // 4. 定位并读取（可能一次读不完，循环读）
            fs.Seek(offset, SeekOrigin.Begin);
            int bytesRead = 0;
            // Read may return fewer bytes than asked, so the loop repeats until realLen is filled
            // or a zero read marks the end. The array returned is always realLen long, and if the
            // file shrank in the meantime its unread tail stays zero.
            while (bytesRead < realLen)
            {
                int read = fs.Read(buffer, bytesRead, realLen - bytesRead);
                if (read == 0) break;
                bytesRead += read;
            }

            return buffer;          // 如果文件比预期短，可能少于 realLen
        }

        /// <summary>
        /// Same contract as ReadAt, but over an asynchronous stream. Cancellation through ct is not
        /// caught and surfaces as an exception.
        /// </summary>
        public static async ValueTask<byte[]> ReadAtAsync(string filePath, long offset, int length, CancellationToken ct = default)
        {
            if (!File.Exists(filePath) || length <= 0 || offset < 0)
                return Array.Empty<byte>();

            await using var fs = new FileStream(
                filePath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                bufferSize: 4096,
                FileOptions.Asynchronous);

            // An offset at or beyond the end returns an empty array, the same as a missing file.
            if (offset >= fs.Length)
                return Array.Empty<byte>();

            int realLen = (int)Math.Min(length, fs.Length - offset);
            byte[] buffer = new byte[realLen];

            fs.Seek(offset, SeekOrigin.Begin);
            int bytesRead = 0;
            while (bytesRead < realLen)
            {
                int read = await fs.ReadAsync(buffer.AsMemory(bytesRead, realLen - bytesRead), ct);
                if (read == 0) break;
                bytesRead += read;
            }

            return buffer;
        }

        /// <summary>
        /// 计算指定文件的 MD5
        /// </summary>
        /// <param name="filePath">文件完整路径</param>
        /// <returns>32 位小写十六进制字符串；失败时返回 String.Empty</returns>
        public static string GetFileMd5(string filePath)
        {
            // Only a missing file gives an empty string. Open or read failures, such as a file
            // locked by a writer, propagate as exceptions.
            if (!File.Exists(filePath))
                return string.Empty;

            using var md5 = System.Security.Cryptography.MD5.Create();
            using var fs = File.OpenRead(filePath);
            byte[] hash = md5.ComputeHash(fs);
            // ToHexString produces uppercase digits, so the 16-byte hash is lowered to 32
            // lowercase hex characters.
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        public static async ValueTask<string> GetFileMd5Async(string filePath, CancellationToken ct = default)
        {
            if (!File.Exists(filePath))
                return string.Empty;

            await using var fs = new FileStream(
                filePath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                bufferSize: 4096,
                FileOptions.Asynchronous);

            using var md5 = System.Security.Cryptography.MD5.Create();
            // The result has the same format as GetFileMd5, and cancellation is raised as an
            // exception rather than turned into an empty result.
            byte[] hash = await md5.ComputeHashAsync(fs, ct);
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>
        /// 计算任意字节数组的 MD5
        /// </summary>
        /// <param name="buffer">待计算 MD5 的字节数组</param>
        /// <returns>32 位小写十六进制字符串；失败时返回 String.Empty</returns>
        public static string GetBytesMd5(byte[] buffer)
        {
            // Null and empty input both return an empty string instead of a hash, so callers
            // comparing hashes cannot tell either case apart from a missing file.
            if (buffer == null || buffer.Length == 0)
                return string.Empty;

            using var md5 = System.Security.Cryptography.MD5.Create();
            byte[] hash = md5.ComputeHash(buffer);
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>
        /// CRC32 静态校验工具（IEEE 802.3 标准）
        /// </summary>

        private static uint[] InitializeDefaultTable()
        {
            // Builds the reflected CRC-32 lookup table. Entry i is byte i run through eight shift
            // steps, least significant bit first, with the polynomial XORed in whenever the bit
            // shifted out is 1.
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint crc = i;
                for (int j = 8; j > 0; j--)
                {
                    if ((crc & 1) == 1)
                        crc = (crc >> 1) ^ 0xEDB88320;
                    else
                        crc >>= 1;
                }
                table[i] = crc;
            }
            return table;
        }

        // 计算字节数组的 CRC32 值
        public static uint ComputeChecksum(byte[] bytes)
        {
            // The register starts as all ones and is inverted at the end. Each byte picks its
            // table entry from the low 8 register bits XOR the byte. An empty array gives 0, and a
            // null array throws.
            uint crc = 0xFFFFFFFF;
            for (int j = 0; j < bytes.Length; j++)
            {
                byte index = (byte)(((crc) & 0xFF) ^ bytes[j]);
                crc = (crc >> 8) ^ DefaultTable[index];
            }
            return ~crc;
        }

        // 计算文件的 CRC32 值
        public static string ComputeChecksumFromFile(string filePath)
        {
            // A missing file returns an empty string rather than a checksum.
            if (!File.Exists(filePath))
            {
                return "";
            }

            using (var fs = File.OpenRead(filePath))
            {
                byte[] buffer = new byte[4096];
                uint crc = 0xFFFFFFFF;

                int bytesRead;
                // The file is processed in 4096-byte chunks with the same update step as
                // ComputeChecksum, so the value equals ComputeChecksum over the whole content.
                while ((bytesRead = fs.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < bytesRead; i++)
                    {
                        byte index = (byte)(((crc) & 0xFF) ^ buffer[i]);
                        crc = (crc >> 8) ^ DefaultTable[index];
                    }
                }

                var checksum = ~crc;
                // X8 gives eight uppercase hex digits with leading zeros; 0x1A2B becomes
                // "00001A2B". This differs from the lowercase MD5 strings.
                return checksum.ToString("X8"); // 返回十六进制字符串
            }
        }
        /// <summary>
        /// 打印传输服务的信息
        /// </summary>
        /// <param name="content"></param>

        public static void LogInfo(string content)
        {
            LogUtil.LogInfo("Trans info :: " + content);
        }

        public static void LogError(string content)
        {
            LogUtil.LogError("Trans error :: " + content);
        }

        /// <summary>
        /// 打印传输服务的信息--开启测试日志时输出
        /// </summary>
        /// <param name="content"></param>
        public static void LogTest(string content)
        {
            // The flag is read on every call, so switching it affects the next message.
            if (WellaNoSystem.Instance.UseTransTestLog)
            {
                LogUtil.LogInfo("Trans test :: " + content);
            }            
        }

        /// <summary>
        /// 返回文件路径的Base64, 用于构造唯一ID
        /// </summary>
        /// <param name="mFilePath"></param>
        /// <returns></returns>
        public static string GetBase64String(string mFilePath)
        {
            // The text is encoded as UTF-8 and then as standard Base64, so the result can contain
            // '+', '/' and '='. GetFromBase64String reverses it exactly.
            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(mFilePath));
        }

        /// <summary>
        /// 将Base64字符串恢复为原始字符串
        /// </summary>
        /// <param name="base64Str"></param>
        /// <returns></returns>
        public static string GetFromBase64String(string base64Str)
        {
            // Throws FormatException when the input is not valid Base64.
            byte[] bytes = Convert.FromBase64String(base64Str);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// 将文件大小（字节）转换为人类可读格式
        /// </summary>
        /// <param name="length">字节数</param>
        /// <returns>例如 "1.23 MB"、"850 KB"、"42 B"</returns>
        public static string ToReadableSize(long length)
        {
            // Values below 1024, negative ones included, print as whole bytes.
            if (length < 1024) return $"{length} B";

            double kb = length;
            string[] unit = { "B", "KB", "MB", "GB", "TB", "PB" };
            int i = 0;
            // Divides until the value is below 1024 or the last unit is reached. 1536 gives 1.5
            // with i = 1, printed "1.5 KB", and 1048576 prints "1 MB" because 0.## drops trailing
            // zeros. Beyond PB the number simply grows.
            while (kb >= 1024 && i < unit.Length - 1)
            {
                kb /= 1024.0;
                i++;
            }
            return $"{kb:0.##} {unit[i]}";
        }


        /// <summary>
        /// 计算传输速度（MB/秒，保留两位小数）
        /// </summary>
        /// <param name="bytesTransferred">已传输字节数</param>
        /// <param name="milliseconds">耗时（毫秒）</param>
        public static (string speed, double mBps) CalculateSpeed(long bytesTransferred, double milliseconds)
        {
            if (milliseconds <= 0)
                return ("", 0);                     // 避免除以 0

            double seconds = milliseconds / 1000.0;      // 转秒
            // Example: 5,242,880 bytes in 2000 ms is 2,621,440 B/s, which the first branch shows
            // as "2.50 MB/s".
            double bytesPerSecond = bytesTransferred / seconds;

            // 根据大小选择合适单位
            if (bytesPerSecond >= 1_048_576)           // 1 MB = 1 048 576
            {
                double mb = bytesPerSecond / 1_048_576.0;
                // The second tuple item is bytes per second in every branch, whatever unit the
                // text uses.
                return ($"{mb:F2} MB/s", bytesPerSecond);
            }
            if (bytesPerSecond >= 1024)                // 1 KB = 1024
            {
                double kb = bytesPerSecond / 1024.0;
                return ($"{kb:F2} KB/s", bytesPerSecond);
            }
            // 小于 1 KB 则按字节显示
            return ($"{bytesPerSecond:F2} B/s", bytesPerSecond);
        }

        public static string FormatAsHHMMSS(int totalSeconds)
        {
            if (totalSeconds < 0) return "00:00:00";

            // Hours do not wrap at 24: 3725 gives "01:02:05" and 90000 gives "25:00:00". D2 only
            // pads, so three-digit hours print in full.
            int hours = totalSeconds / 3600;
            int remainder = totalSeconds % 3600;
            int minutes = remainder / 60;
            int seconds = remainder % 60;

            return $"{hours:D2}:{minutes:D2}:{seconds:D2}";
        }




        /// <summary>
        /// 将剩余秒数转换为自然语言描述的时间间隔（如 "2 hours, 30 minutes, 15 seconds"）。
        /// </summary>
        /// <param name="totalSeconds">剩余的总秒数</param>
        /// <returns>格式化后的时间间隔字符串</returns>
        public static string CalculateRemainingTime(int totalSeconds)
        {
            // Units with a zero value are left out: 3661 gives "1 hour, 1 minute, 1 second" and
            // 7200 gives "2 hours". For negative input % keeps the sign, so no part is positive
            // and the result is "0 seconds".
            int hours = totalSeconds / 3600;
            int remainingAfterHours = totalSeconds % 3600;
            int minutes = remainingAfterHours / 60;
            int seconds = remainingAfterHours % 60;

            var parts = new List<string>();
            if (hours > 0)
                parts.Add($"{hours} hour{GetPluralSuffix(hours)}");
            if (minutes > 0)
                parts.Add($"{minutes} minute{GetPluralSuffix(minutes)}");
            if (seconds > 0)
                parts.Add($"{seconds} second{GetPluralSuffix(seconds)}");

            // 若时间间隔为零，则返回 "0 seconds"
            return parts.Count == 0 ? "0 seconds" : string.Join(", ", parts);
        }

        /// <summary>
        /// 根据数量返回英文复数后缀。
        /// </summary>
        private static string GetPluralSuffix(int value) => value == 1 ? "" : "s";


        /// <summary>
        /// 创建指定大小的测试文件（稀疏文件，不占实际磁盘空间）
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="gigabytes">文件大小（GB）</param>
        public static bool CreateFile(string filePath, double gigabytes)
        {
            // FileMode.Create truncates an existing file; 2.5 GB gives 2,684,354,560 bytes. With
            // 0, or any size under one byte, the position becomes -1 and the exception it throws
            // ends in the last catch, which returns false.
            try
            {
                // 计算目标大小（字节）
                long targetSize = (long)(gigabytes * 1024 * 1024 * 1024);

                // 使用稀疏文件方式创建（不实际占用磁盘空间）
                using (var stream = new FileStream(
                    filePath,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None,
                    4096,
                    FileOptions.WriteThrough))
                {
                    // 设置文件大小（等效于truncate命令）
                    stream.SetLength(targetSize);

                    // 定位到最后写入1字节确保文件大小生效
                    stream.Position = targetSize - 1;
                    // The write of the final byte goes through FileOptions.WriteThrough, which
                    // asks the OS to carry it to the device before returning.
                    stream.WriteByte(0); // 写入空字节
                }

                // Success and errors are reported only on the console, not through LogUtil, and
                // the caller sees just the bool.
                Console.WriteLine($"文件创建成功：{filePath}");
                Console.WriteLine($"文件大小：{gigabytes} GB ({targetSize} 字节)");
                return true;
            }
            catch (IOException ex)
            {
                Console.WriteLine($"IO错误：{ex.Message}");
            }
            catch (UnauthorizedAccessException ex)
            {
                Console.WriteLine($"权限不足：{ex.Message}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"创建失败：{ex.Message}");
            }

            return false;
        }
        /// <summary>
        /// 格式化传输速度为易读格式
        /// </summary>
        /// <param name="bytesPerSecond"></param>
        /// <returns></returns>
        public static string FormatSpeed(double bytesPerSecond)
        {
            // 1536 gives "1.50 KB/s" and 3,145,728 gives "3.00 MB/s". Values below 1024 round to
            // whole bytes. The largest unit here is MB.
            if (bytesPerSecond < 1024)
                return $"{bytesPerSecond:0} B/s";

            if (bytesPerSecond < 1024 * 1024)
                return $"{bytesPerSecond / 1024:0.00} KB/s";

            return $"{bytesPerSecond / 1024 / 1024:0.00} MB/s";
        }
        /// <summary>
        /// 格式化总进度大小（保留两位小数）
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string FormatSize(double bytes)
        {
            double mb = 1024.0 * 1024;
            double gb = mb * 1024;
            double kb = 1024.0;
            // The thresholds are the same as in FormatSpeed but go up to GB: 1,610,612,736 bytes
            // gives "1.50 GB".
            if (bytes < kb)
            {
                string formatted = bytes.ToString("0");
                return formatted + " B";
            }
            else if (bytes < mb) 
            {
                return (bytes / kb).ToString("0.00") + " KB";
            }

            if (bytes < gb)
            {
                return (bytes / mb).ToString("0.00") + " MB";
            }

            return (bytes / gb).ToString("0.00") + " GB";
        }

        /// <summary>
        /// 将目录路径与文件相对路径拼接为完整路径。
        /// 
        /// 使用场景举例：
        /// - 用户选择了一个目录，比如 "D:\UploadsTest"（传入 remoteFolderPath）
        /// - 列表中包含子项文件路径，如 "file1.txt" 或 "two/file3.com"
        /// - 该方法将它们拼接为如下完整路径：
        ///     - "D:\UploadsTest\file1.txt"
        ///     - "D:\UploadsTest\two\file3.com"
        /// 
        /// 它会自动根据 `remoteFolderPath` 的分隔符风格（反斜杠或斜杠）来格式化 `relativeFile`，
        /// 从而确保最终拼接路径风格一致、适用于上传和列举操作。
        /// </summary>
        /// <param name="remoteFolderPath">远程目录的完整路径，例如 "D:\UploadsTest"</param>
        /// <param name="relativeFile">相对文件或子目录路径，例如 "folder/file.txt"</param>
        /// <returns>格式化并拼接后的完整路径</returns>
        public static string CombinePaths(string remoteFolderPath, string relativeFile)
        {
            // 判断 remoteFolderPath 使用的是 Windows 风格还是 Unix 风格的路径分隔符
            char separator = remoteFolderPath.Contains('\\') ? '\\' : '/';

            // 将 relativeFile 路径转换为统一风格的分隔符
            string formatted = relativeFile.Replace('/', separator).Replace('\\', separator);

            // 拼接路径，中间插入一个分隔符
            return remoteFolderPath + separator + formatted;
        }




        /// <summary>
        /// 返回给定文件路径的父目录路径。
        /// 支持 Windows(\) 和 Unix(/) 风格路径。
        /// 
        /// 示例：
        ///   GetParentDirectory("D:\\folder\\file.txt") → "D:\folder"
        ///   GetParentDirectory("C:\\file.dat")         → "C:"
        ///   GetParentDirectory("D:\\folder\\")         → "D:\folder"
        ///   GetParentDirectory("/usr/local/bin")       → "/usr/local"
        ///   GetParentDirectory("/")                    → "" (已是根目录)
        /// </summary>
        public static string GetParentDirectory(string filePath)
        {
            // The cut is at the last slash or backslash of either kind, so mixed separators work.
            // "/usr" returns an empty string, the same as "/", and "C:\file.dat" returns "C:".
            if (string.IsNullOrEmpty(filePath)) return string.Empty;

            // 查找最后一个路径分隔符（/ 或 \）
            int lastSeparator = filePath.LastIndexOfAny(new[] { '/', '\\' });

            // 没有分隔符，说明路径本身就是“相对路径”或只有文件名
            if (lastSeparator == -1)
                return string.Empty; // 无父目录

            // 返回分隔符之前的部分作为父目录
            return filePath.Substring(0, lastSeparator);
        }


        /// <summary>
        /// 根据输入路径自动检测并返回正确的路径分隔符
        /// </summary>
        /// <param name="remoteFolderPath">原始路径（可能为空）</param>
        /// <returns>检测到的路径分隔符</returns>
        public static char GetSeparatorFromPath(string remoteFolderPath)
        {
            if (string.IsNullOrEmpty(remoteFolderPath))
                return Path.DirectorySeparatorChar; // 返回系统默认分隔符

            // 检测路径特征
            bool hasBackslash = remoteFolderPath.Contains('\\');
            // A path with only one kind of separator is decided at once; the checks below handle
            // paths with both kinds or with neither.
            bool hasForwardSlash = remoteFolderPath.Contains('/');

            // 优先级规则：
            // 1. 仅有 \
            if (hasBackslash && !hasForwardSlash)
            {
                return '\\';
            }

            // 2. 仅有 /
            if (hasForwardSlash && !hasBackslash)
            {
                return '/';
            }

            // 3. 混合或无分隔符的情况（如根路径 "C:"）
            if (remoteFolderPath.Contains(':'))
            {
                // 提取可能的路径前缀（如 "C:"）
                int colonPos = remoteFolderPath.IndexOf(':');
                // colonPos < 2 means the first colon is at index 0 or 1, as in "C:" or the mixed
                // "C:\a/b", which are treated as Windows paths. A colon further in falls through
                // to the next checks.
                if (colonPos < 2) // 如C: "C:"、1:、a:等长度为2的情况
                    return '\\'; // 常见Windows路径
            }

            // 4. 特殊前缀检测
            if (remoteFolderPath.StartsWith("/"))
                return '/';

            // 5. 默认返回系统分隔符
            return Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// 获取文件或目录的名称（最后一段），兼容 Windows 与 UNIX 路径格式。
        /// 例如：
        /// "C:\\folder\\file.txt"   → "file.txt"
        /// "/usr/bin/dotnet"        → "dotnet"
        /// "dir1/dir2/"             → "dir2"
        /// "a.txt"                  → "a.txt"
        /// </summary>
        /// <param name="path">原始路径字符串（可含反斜杠或斜杠）</param>
        /// <returns>路径末尾的文件名或目录名（可能为空字符串）</returns>
        public static string GetFileName(string path)
        {
            // Null or empty input is returned unchanged, so null stays null.
            if (string.IsNullOrEmpty(path)) return path;

            // Only the detected separator is trimmed and split on. In the mixed "C:\a/b.txt" the
            // separator is a backslash, so the last segment is "a/b.txt".
            char separator = GetSeparatorFromPath(path);
            // 去掉末尾分隔符
            string trimmed = path.TrimEnd(separator);
            // A path made only of separators, such as "/", trims to nothing and gives an empty
            // name.
            if (string.IsNullOrEmpty(trimmed)) return string.Empty;

            int lastSepPos = trimmed.LastIndexOf(separator);
            if (lastSepPos == -1) return trimmed;              // 无分隔符
            return trimmed.Substring(lastSepPos + 1);         // 取最后一段
        }

        /// <summary>
        /// 自动识别并提取根路径和层级关系
        /// </summary>
        public static string GetRelativePath(string sourcePath, string targetPath)
        {
            // Null or empty input on either side gives an empty string, not ".".
            if (string.IsNullOrEmpty(sourcePath))
                return "";
            if (string.IsNullOrEmpty(targetPath))
                return "";

            // 检测主分隔符
            char separator = GetSeparatorFromPath(sourcePath);
            
            //路径规范化+分割层级
            var (normSource, sourceRoot, sourceLevels) = NormalizePathWithRoot(sourcePath, separator);
            // The separator comes from sourcePath alone and is applied to both paths, so a target
            // written in the other style is converted. Components are compared case-sensitively.
            var (normTarget, targetRoot, targetLevels) = NormalizePathWithRoot(targetPath, separator);

            // 比较根路径
            if (!string.Equals(sourceRoot, targetRoot, StringComparison.Ordinal))
            {
                // Paths with different roots have no relative form. "C:\a" against "D:\b" returns
                // the normalized target "D:\b".
                return CombineRootAndComponents(targetRoot, targetLevels, separator);
            }

            // 查找共同前缀
            int commonPrefixLength = 0;
            // Source "C:\a\b" and target "C:\a\c\d" share one component, so one ".." is added, the
            // rest of the target follows, and the result is "..\c\d". Identical paths leave no
            // parts and return ".".
            while (commonPrefixLength < sourceLevels.Count &&
                   commonPrefixLength < targetLevels.Count &&
                   string.Equals(sourceLevels[commonPrefixLength], targetLevels[commonPrefixLength], StringComparison.Ordinal))
            {
                commonPrefixLength++;
            }

            // 计算上级目录数量
            int upLevels = sourceLevels.Count - commonPrefixLength;

            // 构建相对路径部分
            var relativeParts = new List<string>();
            for (int i = 0; i < upLevels; i++)
            {
                relativeParts.Add("..");
            }
            relativeParts.AddRange(targetLevels.Skip(commonPrefixLength));

            // 处理空结果
            if (relativeParts.Count == 0)
                return ".";

            return string.Join(separator.ToString(), relativeParts);
        }

        /// <summary>
        /// 规范化路径并分割组件
        /// </summary>
        /// <returns>
        /// (规范化后的完整路径, 根路径, 路径组件列表)
        /// </returns>
        private static (string Normalized, string Root, List<string> Components)
            NormalizePathWithRoot(string path, char separator)
        {
            // 标准化路径分隔符
            char invalidSeparator = separator == '\\' ? '/' : '\\';
            // The other separator style is converted so that splitting needs only one character.
            // The returned Normalized string keeps "." and ".." as written; only Components are
            // resolved.
            string normalized = path.Replace(invalidSeparator, separator);

            // 提取根路径
            string root = ExtractRoot(normalized, separator);
            // The root and any trailing separators are removed before splitting.
            // "/usr/./lib/../bin/" with root "/" leaves "usr/./lib/../bin".
            string remaining = normalized.StartsWith(root)
                ? normalized.Substring(root.Length).TrimEnd(separator)
                : normalized.TrimEnd(separator);

            // 分割路径组件
            var components = new List<string>();
            if (!string.IsNullOrEmpty(remaining))
            {
                string[] parts = remaining.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                foreach (string part in parts)
                {
                    if (part == ".") continue;
                    // "." is skipped and ".." drops the previous component, so the example gives
                    // [usr, bin]. A ".." with nothing to drop is ignored, so a path cannot climb
                    // above its root.
                    if (part == "..")
                    {
                        if (components.Count > 0) components.RemoveAt(components.Count - 1);
                    }
                    else
                    {
                        components.Add(part);
                    }
                }
            }

            return (
                normalized,
                root,
                components
            );
        }

        /// <summary>
        /// 找出路径的根
        /// Windows: C:\
        /// Linux: /
        /// </summary>
        private static string ExtractRoot(string path, char separator)
        {
            // 检测盘符格式（如 C:\）
            if (path.Length >= 3 && path[1] == ':' && path[2] == separator)
            {
                // A drive followed by the chosen separator gives a three-character root, so with
                // '/' the path "C:/x" gives "C:/". Any character at index 0 counts as the drive.
                return path.Substring(0, 3); // "C:\"
            }

            // 检测不带分隔符的盘符（如 C:）
            if (path.Length >= 2 && path[1] == ':')
            {
                // "C:x" gives the root "C:", which CombineRootAndComponents later joins without a
                // separator, rebuilding "C:x".
                return path.Substring(0, 2); // "C:"
            }

            // 检测UNIX根
            if (path.StartsWith(separator.ToString()))
            {
                return separator.ToString(); // "/"
            }

            // Relative paths have an empty root, so two relative paths go straight to the
            // component comparison.
            return string.Empty; // 无明确根路径
        }

        /// <summary>
        /// 重组路径
        /// </summary>
        /// <param name="root"></param>
        /// <param name="components"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        private static string CombineRootAndComponents(string root, List<string> components, char separator)
        {
            // Without a root the components are joined on their own, or "." is returned when there
            // are none.
            if (string.IsNullOrEmpty(root))
            {
                return components.Count > 0
                    ? string.Join(separator.ToString(), components)
                    : ".";
            }

            if (components.Count == 0)
                return root;

            // The root is prepended as is. Roots that end in a separator, such as "C:\" and "/",
            // give "C:\a\b" and "/a/b".
            return root + string.Join(separator.ToString(), components);
        }

        /// <summary>
        /// 判断两个路径在末尾去掉斜杠（/ 或 \）后是否一致。
        /// <list type="bullet">
        /// <item><description>忽略末尾的 "/" 或 "\"，以及多余的分隔符。</description></item>
        /// <item><description>默认使用 OrdinalIgnoreCase，适合大小写不敏感的文件系统。</description></item>
        /// </list>
        /// </summary>
        /// <param name="path1">第一个待比较的路径字符串。</param>
        /// <param name="path2">第二个待比较的路径字符串。</param>
        /// <returns>若两条路径在去掉斜杠后相等则返回 true，否则返回 false。</returns>
        public static bool ArePathsEqual(string path1, string path2)
        {
            // 1. 快速处理空字符串边界情况
            if (string.IsNullOrEmpty(path1) && string.IsNullOrEmpty(path2)) return true;
            // One empty and one non-empty path are unequal. "/" and "\" both trim to empty
            // strings, though, and compare equal below.
            if (string.IsNullOrEmpty(path1) || string.IsNullOrEmpty(path2)) return false;

            // 2. 去掉末尾的多余斜杠（包括重复斜杠）
            string trimmed1 = TrimTrailingSeparators(path1);
            // Only trailing separators are removed. Repeated separators inside a path stay, so
            // "a//b" and "a/b" are not equal.
            string trimmed2 = TrimTrailingSeparators(path2);

            // 3. 统一转换为相同分隔符后再比较
            string normalized1 = trimmed1.Replace('/', '\\');
            // Both styles map to backslash, and the case-insensitive compare then makes "C:/Data/"
            // equal to "c:\data".
            string normalized2 = trimmed2.Replace('/', '\\');

            // 4. 使用 OrdinalIgnoreCase 进行大小写不敏感的字符串比较
            return string.Equals(normalized1, normalized2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 移除路径末尾多余的斜杠（包括重复斜杠）
        /// </summary>
        /// <param name="path">原始路径字符串</param>
        /// <returns></returns>
        private static string TrimTrailingSeparators(string path)
        {
            if (string.IsNullOrEmpty(path)) return path;

            // Walks back over any mix of '/' and '\'; a path made only of separators becomes
            // empty.
            int end = path.Length - 1;
            while (end >= 0 && (path[end] == '/' || path[end] == '\\')) end--;

            return end >= 0 ? path.Substring(0, end + 1) : string.Empty;
        }

        /// <summary>
        /// Static field initializers run before any static member reads this table, so its place at
        /// the end of the class has no effect. It is never written after initialization, and both
        /// checksum methods read it without locking.
        /// </summary>
        private static readonly uint[] DefaultTable = InitializeDefaultTable();
        private static bool TransTest = true;
    }
}
