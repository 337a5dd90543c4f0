using System;

namespace TALRORO.Common.Util
{
    /// <summary>Escaping of API query values.</summary>
    public static class UriUtil
    {
        /// <summary>value escaped for a query string; null gives "". Long values are escaped piecewise (Uri.EscapeDataString has a length limit on older runtimes).</summary>
        public static string EscapeDataString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            const int chunk = 32000;
            if (value.Length <= chunk)
            {
                return Uri.EscapeDataString(value);
            }
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < value.Length; i += chunk)
            {
                sb.Append(Uri.EscapeDataString(value.Substring(i, Math.Min(chunk, value.Length - i))));
            }
            return sb.ToString();
        }
    }
}
