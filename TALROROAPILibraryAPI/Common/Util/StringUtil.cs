using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace TALRORO.Common.Util
{
    /// <summary>
    /// Conversions of the text that the API replies and the settings hold: numbers, dates (the API
    /// sends times in UTC), paths, sizes, and the encodings of proxy commands and messages.
    /// A text that does not parse gives the default.
    /// </summary>
    public static class StringUtil
    {
        /// <summary>The API's full UTC time format.</summary>
        public const string UTCFullFormat = "yyyy-MM-dd HH:mm:ss";

        public static int StrToInt(string value, int defaultValue = 0)
        {
            return int.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : defaultValue;
        }

        /// <summary>A control's Tag and the like: its text as a number.</summary>
        public static int StrToInt(object value, int defaultValue = 0)
        {
            return StrToInt(value?.ToString(), defaultValue);
        }

        public static long StrToLong(string value, long defaultValue = 0)
        {
            return long.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long result) ? result : defaultValue;
        }

        public static double StrToDouble(string value, double defaultValue = 0)
        {
            return double.TryParse(value?.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double result) ? result : defaultValue;
        }

        /// <summary>"true"/"false" in any case, or a number (non-zero is true).</summary>
        public static bool StrToBool(string value, bool defaultValue = false)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return defaultValue;
            }
            value = value.Trim();
            if (bool.TryParse(value, out bool result))
            {
                return result;
            }
            if (long.TryParse(value, out long number))
            {
                return number != 0;
            }
            return defaultValue;
        }

        /// <summary>A date as the server writes it; the kind is left unspecified (the server's times are UTC). DateTime.MinValue when it does not parse.</summary>
        public static DateTime StrToDate(string value)
        {
            if (!string.IsNullOrWhiteSpace(value)
                && (DateTime.TryParse(value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result)
                    || DateTime.TryParse(value.Trim(), CultureInfo.CurrentCulture, DateTimeStyles.None, out result)))
            {
                return result;
            }
            return DateTime.MinValue;
        }

        /// <summary>A local time as the API's UTC text.</summary>
        public static string DateToUTCStringFull(DateTime date)
        {
            return date.ToUniversalTime().ToString(UTCFullFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>The API's UTC text as a local time; DateTime.MinValue when it does not parse.</summary>
        public static DateTime UTCStringFullToDate(string value)
        {
            if (!string.IsNullOrWhiteSpace(value)
                && DateTime.TryParse(value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime result))
            {
                return DateTime.SpecifyKind(result, DateTimeKind.Utc).ToLocalTime();
            }
            return DateTime.MinValue;
        }

        /// <summary>The parts of value between the separators; an empty value gives an empty array.</summary>
        public static string[] StrToStrArray(this string value, string separator)
        {
            if (string.IsNullOrEmpty(value))
            {
                return new string[0];
            }
            return value.Split(new[] { separator }, StringSplitOptions.None);
        }

        public static string[] StrToStrArray(this string value, char separator)
        {
            return StrToStrArray(value, separator.ToString());
        }

        /// <summary>A cloud path with forward slashes, one leading slash and no trailing one.</summary>
        public static string FormatPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return "/";
            }
            path = path.Trim().Replace('\\', '/');
            if (!path.StartsWith("/"))
            {
                path = "/" + path;
            }
            if (path.Length > 1 && path.EndsWith("/"))
            {
                path = path.TrimEnd('/');
                if (path.Length == 0)
                {
                    path = "/";
                }
            }
            return path;
        }

        /// <summary>A size in unit ("B", "KB", "MB", ...) written in the largest unit that keeps it at 1 or more, e.g. "1.5 MB".</summary>
        public static string FormatSize(double size, string unit = "B")
        {
            string[] units = { "B", "KB", "MB", "GB", "TB", "PB" };
            int index = Math.Max(0, Array.FindIndex(units, u => string.Equals(u, unit, StringComparison.OrdinalIgnoreCase)));
            while (Math.Abs(size) >= 1024 && index < units.Length - 1)
            {
                size /= 1024;
                index++;
            }
            return (index == 0 ? size.ToString("0", CultureInfo.InvariantCulture) : size.ToString("0.##", CultureInfo.InvariantCulture)) + " " + units[index];
        }

        /// <summary>Seconds as hh:mm:ss.</summary>
        public static string FormatedTime(long seconds)
        {
            if (seconds < 0)
            {
                seconds = 0;
            }
            TimeSpan span = TimeSpan.FromSeconds(seconds);
            return string.Format("{0:00}:{1:00}:{2:00}", (long)span.TotalHours, span.Minutes, span.Seconds);
        }

        /// <summary>value cut to at most length characters, "..." marking the cut.</summary>
        public static string SubString(string value, int length)
        {
            if (string.IsNullOrEmpty(value) || value.Length <= length)
            {
                return value ?? string.Empty;
            }
            return value.Substring(0, length) + "...";
        }

        /// <summary>The MD5 of the UTF-8 text as lower-case hex.</summary>
        public static string GetMd5HashString(string value)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(value ?? string.Empty));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>value, written in encoding, as UTF-8 text.</summary>
        public static string StrToUTF8Encoder(string value, Encoding encoding)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            byte[] bytes = Encoding.Convert(encoding, Encoding.UTF8, encoding.GetBytes(value));
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>value escaped for a query string of the API; null gives "".</summary>
        public static string GetAPIEscapeDataString(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : Uri.EscapeDataString(value);
        }

        /// <summary>The body of a command to the local proxy: UTF-8, each byte turned with the key, then Base64.</summary>
        public static string EncryptCustomString(string value)
        {
            return EncryptCustomStringV2(value, CustomKey);
        }

        public static string DecryptCustomString(string value)
        {
            return DecryptCustomStringV2(value, CustomKey);
        }

        /// <summary>As EncryptCustomString with a key of the caller's; the result is safe in a URL.</summary>
        public static string EncryptCustomStringV2(string value, int key)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)(bytes[i] ^ (key + i) & 0xFF);
            }
            return Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_').TrimEnd('=');
        }

        public static string DecryptCustomStringV2(string value, int key)
        {
            string base64 = (value ?? string.Empty).Replace('-', '+').Replace('_', '/');
            base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
            byte[] bytes = Convert.FromBase64String(base64);
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)(bytes[i] ^ (key + i) & 0xFF);
            }
            return Encoding.UTF8.GetString(bytes);
        }

        private const int CustomKey = 0x5A;

        /// <summary>A message text made safe for a JSON or command field (Base64 of UTF-8).</summary>
        public static string EncodeMessage(this string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? string.Empty));
        }

        public static string DecodeMessage(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }

        /// <summary>A wellano share path ("\\user\share\...") as the real path under the shares root.</summary>
        public static string ConvertWellanoShareToRealSharePath(this string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            return path.Replace('/', '\\');
        }

        /// <summary>Two server path parts joined by one backslash.</summary>
        public static string ServerPathCombine(this string path, string child)
        {
            path = (path ?? string.Empty).Replace('/', '\\');
            child = (child ?? string.Empty).Replace('/', '\\').TrimStart('\\');
            if (child.Length == 0)
            {
                return path;
            }
            return path.TrimEnd('\\') + "\\" + child;
        }

        /// <summary>path without its trailing backslashes; the root "\" stays.</summary>
        public static string RemovePathBackslash(this string path)
        {
            if (string.IsNullOrEmpty(path) || path == "\\" || path == "\\\\")
            {
                return path;
            }
            string trimmed = path.TrimEnd('\\');
            return trimmed.Length == 0 ? "\\" : trimmed;
        }
    }
}
