using System;
using System.Diagnostics;

namespace TALRORO.Common.Util
{
    /// <summary>
    /// Speed and time left of a transfer of a known total size, from the bytes reported as they
    /// arrive.
    /// </summary>
    public class Progress
    {
        private readonly long _total;
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        public Progress(long total)
        {
            _total = total;
        }

        /// <summary>Bytes done so far.</summary>
        public long Done { get; private set; }

        public void Increase(long doneThisTime)
        {
            Done += doneThisTime;
        }

        /// <summary>Bytes per second since the start.</summary>
        private double BytesPerSecond
        {
            get
            {
                double seconds = _watch.Elapsed.TotalSeconds;
                return seconds > 0 ? Done / seconds : 0;
            }
        }

        /// <summary>Seconds left at the speed so far; long.MaxValue while nothing has arrived yet.</summary>
        public long GetRemainingTime()
        {
            double speed = BytesPerSecond;
            if (speed <= 0)
            {
                return long.MaxValue;
            }
            return (long)Math.Ceiling(Math.Max(0, _total - Done) / speed);
        }

        /// <summary>The speed as text, e.g. "1.5 MB/s".</summary>
        public string GetSpeed()
        {
            double speed = BytesPerSecond;
            string[] units = { "B", "KB", "MB", "GB" };
            int unit = 0;
            while (speed >= 1024 && unit < units.Length - 1)
            {
                speed /= 1024;
                unit++;
            }
            return string.Format("{0:0.#} {1}/s", speed, units[unit]);
        }
    }
}
