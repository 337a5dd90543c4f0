using System;
using System.Collections;
using System.Globalization;

namespace TALRORO.DriveMapping.MainUI.Search
{
    /// <summary>
    /// Orders two FileItem rows by one column: texts without regard to case, sizes by the bytes
    /// their text ("12.5 KB") stands for, dates by time.
    /// </summary>
    public class SearchDataComparer : IComparer
    {
        private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB", "TB", "PB" };
        private readonly CompareBy _compareBy;

        public SearchDataComparer(CompareBy compareBy)
        {
            _compareBy = compareBy;
        }

        public int Compare(object x, object y)
        {
            FileItem a = x as FileItem;
            FileItem b = y as FileItem;
            if (a == null || b == null)
            {
                return a == null ? (b == null ? 0 : -1) : 1;
            }
            switch (_compareBy)
            {
                case CompareBy.InFolder:
                    return string.Compare(a.InFolder, b.InFolder, StringComparison.OrdinalIgnoreCase);
                case CompareBy.Size:
                    return ParseSize(a.Size).CompareTo(ParseSize(b.Size));
                case CompareBy.Type:
                    return string.Compare(a.Type, b.Type, StringComparison.OrdinalIgnoreCase);
                case CompareBy.DateModified:
                    return a.DateModified.CompareTo(b.DateModified);
                case CompareBy.DateCreated:
                    return a.DateCreated.CompareTo(b.DateCreated);
                default:
                    return string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Bytes of a size text such as "900 B" or "1.5 MB"; an empty or unreadable text counts
        /// as 0.
        /// </summary>
        private static double ParseSize(string size)
        {
            if (string.IsNullOrWhiteSpace(size))
            {
                return 0;
            }
            string[] parts = size.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                return 0;
            }
            if (parts.Length > 1)
            {
                int index = Array.FindIndex(SizeUnits, u => string.Equals(u, parts[1], StringComparison.OrdinalIgnoreCase));
                if (index > 0)
                {
                    value *= Math.Pow(1024, index);
                }
            }
            return value;
        }
    }
}
