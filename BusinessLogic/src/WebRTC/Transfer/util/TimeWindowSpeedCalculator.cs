/*
 * Estimates transfer speed from timestamped byte-count samples in a concurrent queue. Each add and
 * each read first drops samples older than the window (10 s by default) and trims the queue to
 * 1000 samples. Speed is the bytes of the remaining samples divided by the time between the oldest
 * and newest.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using BusinessLogic.WebRTC.Transfer.data;

namespace BusinessLogic.WebRTC.Transfer.util
{
    public class TimeWindowSpeedCalculator //时间窗口速度计算器 - 固定粒度（如10秒）
    {
        private readonly ConcurrentQueue<TransSample> _samples;
        private readonly int _timeGapMs; // 窗口大小（毫秒）
        private readonly int _maxSampleCount;
        /// <summary>
        /// Copied into _maxSampleCount by the constructor; this is the cap on queue size.
        /// </summary>
        private readonly int maxSampleCount = 1000; // 最大保留样本数

        /// <param name="timeWindowSeconds">时间窗口（秒）</param>
        public TimeWindowSpeedCalculator(int timeWindowSeconds = 10)
        {
            _samples = new ConcurrentQueue<TransSample>();
            _timeGapMs = timeWindowSeconds * 1000;
            _maxSampleCount = maxSampleCount;
        }

        public void AddSample(long bytesReceived)
        {

            // Negative counts are ignored; zero is queued and still counts toward the time span.
            if (bytesReceived < 0) return;

            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            _samples.Enqueue(new TransSample
            {
                BytesLength = bytesReceived,
                Timestamp = now
            });

            CleanupSamples(now);
        }

        /// <summary>
        /// 清理过期采样点
        /// </summary>
        private void CleanupSamples(long currentTimeMs)
        {
            //  移除超出时间窗口的旧采样点
            while (_samples.TryPeek(out var oldest) &&
                   (currentTimeMs - oldest.Timestamp) > _timeGapMs)
            {
                // Samples are enqueued with the current time, so the head is normally the oldest
                // and the loop stops at the first one inside the window.
                _samples.TryDequeue(out _);
            }

            // 限制最大样本数（防止内存无限增长）
            while (_samples.Count > _maxSampleCount)
            {
                _samples.TryDequeue(out _);
            }
        }

        /// <summary>
        /// 获取当前速度（字节/秒）
        /// </summary>
        public double GetSpeed()
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            CleanupSamples(now);

            var samples = _samples.ToArray();
            // One sample has no time span, so 0 is returned.
            if (samples.Length < 2)
                return 0;

            // 按时间排序
            var sorted = samples.OrderBy(s => s.Timestamp).ToArray();

            var firstSample = sorted.First();
            var lastSample = sorted.Last();

            // Spans under 500 ms return 0, which keeps a burst of close samples from giving a huge
            // rate.
            var timeDiffMs = lastSample.Timestamp - firstSample.Timestamp;

            // 时间跨度太短时不计算速度
            if (timeDiffMs < 500)
                return 0;

            // The first sample's bytes count too; for example 1000 B at 0 ms, 2000 B at 1000 ms
            // and 1000 B at 2000 ms give 4000 / 2.0 = 2000 B/s.
            var totalBytes = sorted.Sum(s => s.BytesLength);
            return totalBytes / (timeDiffMs / 1000.0);
        }


        /// <summary>
        /// 清空样本
        /// </summary>
        public void Clear()
        {
            while (_samples.TryDequeue(out _)) { }
        }

        /// <summary>
        /// 获取当前样本数
        /// </summary>
        public int SampleCount => _samples.Count;

    }
}
