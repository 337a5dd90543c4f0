using System;
using System.Collections.Generic;
using System.Web;
using System.Text;

namespace TALRORO.DriveMapping.Code.Drive
{
    /// <summary>
    /// Input is trimmed only at the end. Leading spaces survive.
    /// </summary>
    class DriveName
    {
        // 使用 HashSet 提升查询效率，非法字符包括：\/:*?"<>|
        private static readonly HashSet<char> InvalidChars = new HashSet<char> { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        /// <summary>
        /// 检查并处理盘符名称字符串，移除控制字符和非法字符，去除尾部空格并限制长度.
        /// </summary>
        /// <param name="input">用户输入的盘符字符串</param>
        /// <returns>处理后的合法盘符字符串</returns>
        public static string Sanitize(string input)
        {
            // Null and empty input both give an empty string, never null.
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            // 预分配 StringBuilder 容量，避免动态扩容
            StringBuilder sb = new StringBuilder(input.Length);

            // 遍历每个字符，排除控制字符和非法字符
            foreach (char c in input)
            {
                // Tabs, newlines and other control characters are dropped along with the path
                // separators and wildcards.
                if (!char.IsControl(c) && !InvalidChars.Contains(c))
                {
                    sb.Append(c);
                }
            }
            
            string result = sb.ToString();

            // 移除尾部的空格
            result = result.TrimEnd(' ');

            // 限制最大长度为32
            if (result.Length > 32)
                result = result.Substring(0, 32).TrimEnd(' ');
            // Can be empty when every character was removed. For example, input ":\\" returns an
            // empty string.
            return result;
        }
    }
}
