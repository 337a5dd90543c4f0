/*
 * Issues increasing long values and free one-byte ids. The long counter starts at the whole
 * seconds elapsed since a fixed UTC epoch and is incremented under a lock. That lock is static, so
 * all instances share it while each keeps its own counter and last id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BusinessLogic.WebRTC.Transfer.util
{
    /// <summary>
    /// 用于生成全局唯一的长整型值
    /// </summary>
    public class UniqueValueGenerator
    {
        // 私有字段，用于保存当前值
        private long currentValue;
        private static readonly object lockObject = new object();


        private byte _lastAssignedId = 0;

        /// <summary>
        /// 构造方法，以纪元以来的秒数初始化当前值
        /// </summary>
        public UniqueValueGenerator()
        {
            // 1. 约定一个固定“纪元”时间（UTC）
            DateTime epoch = new DateTime(1988, 4, 27, 0, 0, 0, DateTimeKind.Utc);

            // 2. 把当前 UTC 时间与纪元相减，得到 TimeSpan
            TimeSpan diff = DateTime.UtcNow - epoch;

            // 3. 转成秒数
            currentValue = (long)diff.TotalSeconds;
        }

        /// <summary>
        /// 获取一个能够确保全局唯一的长整型值
        /// </summary>
        /// <returns>全局唯一的长整型值</returns>
        public long GetUniqueValue()
        {
            lock (lockObject)
            { // 加锁保证线程安全
                currentValue++; // 每次调用递增
                return currentValue; // 返回更新后的值
            }
        }

        public byte GetNextUniqueValue(byte[] existingIds)
        {
            lock (lockObject)
            {
                var set = new HashSet<byte>(existingIds);

                // Searches upward from the last id plus 1 and wraps around: last 5 with existing
                // {6, 7} gives 8, and after 255 the start wraps to 0, leaving the second loop
                // empty. When all 256 values are taken it returns 0, which is also a valid id.
                byte start = (byte)(_lastAssignedId + 1);
                for (int i = start; i <= byte.MaxValue; i++)
                {
                    if (!set.Contains((byte)i))
                    {
                        _lastAssignedId = (byte)i;
                        return (byte)i;
                    }
                }

                for (byte i = 0; i < start; i++)
                {
                    if (!set.Contains(i))
                    {
                        _lastAssignedId = i;
                        return i;
                    }
                }

                return 0;
            }
        }
    }
}
