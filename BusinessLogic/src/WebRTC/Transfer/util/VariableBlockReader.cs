/*
 * Reads a file as a sequence of fixed-size blocks, starting at a resume offset. Each
 * ReadNextBlockAsync call is serialized by a semaphore. It reads up to _blockSize bytes from the
 * current position into a pooled array, copies them into a new Blocks with a running index and the
 * start position, and returns null at end of file, after disposal or on an error. Disposal closes
 * the stream, and DisposeAsync also returns the last held array to the pool.
 */
using BusinessLogic.WebRTC.Transfer.data;
using TALRORO.Common.Util;
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace BusinessLogic.WebRTC.Transfer.util
{
    /// <summary>
    /// 高性能变长读取器 – 异步版（支持断点续传）
    /// </summary>
    public sealed class VariableBlockReader : IAsyncDisposable, IDisposable
    {
        private readonly FileStream _fs;
        readonly static int blockNum = 4;
        /// <summary>
        /// 8192 * 4 - 20 = 32748 bytes per block. A 70,000-byte file read from offset 0 gives
        /// blocks at 0, 32748 and 65496, the last one 4504 bytes long, and then null.
        /// </summary>
        public static readonly int _blockSize = 8192 * blockNum - 20;
        private long _readBytesPerTime;
        private volatile bool _disposed;
        private string _batchNumStr;
        private long _index;
        private short _taskID;

        private readonly SemaphoreSlim _semaphore = new(1, 1);
        private PointBelongType _belongType;

        private byte[] buffer;

        public VariableBlockReader(string filePath, short taskID, long startOffset, long fileLength, PointBelongType belongType)
        {
            _readBytesPerTime = VariableBlockReader._blockSize;
            _fs = new FileStream(
                filePath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                bufferSize: 16384,  // 16 KB
                FileOptions.SequentialScan | FileOptions.Asynchronous);

            // The offset may equal the file length, in which case the first read returns null at
            // once.
            if (startOffset < 0 || startOffset > _fs.Length)
                throw new ArgumentOutOfRangeException(nameof(startOffset));
            _taskID = taskID;

            _fs.Position = startOffset;           // 从断点继续
            _belongType = belongType;
        }

        public static int GetOptimalBufferSize(long fileLength)
        {
            // 简化版：只考虑随机读场景
            if (fileLength < 1024 * 1024)      // < 1MB
                return 4 * 1024;               // 4KB

            // A 5 MB file gets 16 KB; files of 10 MB and up get 64 KB.
            if (fileLength < 10 * 1024 * 1024) // < 10MB
                return 16 * 1024;              // 16KB

            return 64 * 1024;                  // 其他情况
        }

        public async Task<Blocks?> ReadNextBlockAsync(CancellationToken ct = default)
        {
            if (_disposed) return null;
            // The wait is outside the try, so a cancellation here throws to the caller. A
            // cancellation or I/O error during the read is caught below and returns null. The
            // semaphore keeps the position and _index consistent between overlapping callers.
            await _semaphore.WaitAsync(ct).ConfigureAwait(false);

            try
            {                
                if (_fs.Position >= _fs.Length)                
                    return null;           // 剩余为空

                //每次读取固定块大小
                _readBytesPerTime = VariableBlockReader._blockSize;


                long remain = _fs.Length - _fs.Position;
                int len = (int)Math.Min(_readBytesPerTime, remain);
                if (len <= 0) return null;

                long lastPos = _fs.Position;

                // 1. 从「池」借一块稳定内存
                buffer = ArrayPool<byte>.Shared.Rent(len);
                
                // 2. 读文件
                int bytesRead = await _fs.ReadAsync(buffer.AsMemory(0, len), ct).ConfigureAwait(false);
                if (bytesRead == 0) return null;   // 读完
                // Rent may return an array longer than len, so the block is built from the first
                // bytesRead bytes only.
                if (bytesRead < buffer.Length)
                {
                    Array.Resize(ref buffer, bytesRead);   // 真实长度
                }

                // 3. 计算并生成 Blocks
                _index++;

                // _index starts at 0, so the first block gets Index 1.
                var blocks = new Blocks
                {
                    BatchNumStr = _batchNumStr,
                    Index = _index,
                    Checksum = 0,
                    Pos = lastPos,
                    BytesGot = bytesRead,
                    TansTaskID = _taskID,
                    ContentBytes = "",             // 保持为空串（兼容旧接口）
                    bytes = buffer[0..bytesRead].AsSpan().ToArray() // 复制出来！
                };


                return blocks;
            }
            catch (Exception ex)
            {
                LogUtil.LogError("ReadNextBlockAsync-- " + ex.Message);
                return null;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        #region IDisposable & IAsyncDisposable
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _fs?.Dispose();
        }

        public async ValueTask DisposeAsync()
        {
            try
            {
                // Return throws when no block has been read yet and buffer is still null; that
                // exception is ignored.
                ArrayPool<byte>.Shared.Return(buffer, clearArray: false);
            }
            catch (Exception)
            {
            }

            if (_disposed) return;
            _disposed = true;

            if (_fs != null)
                await _fs.DisposeAsync().ConfigureAwait(false);
        }
        #endregion
    }
}
