using System;
using System.Collections.Generic;
using TALRORO.APILibrary.MOD;

namespace WebDAVProxyCore.Command.ClientCommandHelper
{
    /// <summary>
    /// The search window's results of earlier searches, one list per search condition (folder, name,
    /// content, filters, sub-folders, cloud or local), kept for the window's life.
    /// </summary>
    public class HistorySearchResult
    {
        /// <summary>When the shown results were last refreshed.</summary>
        public DateTime lastRefreshTime = DateTime.Now;

        private readonly Dictionary<string, List<SearchResultInfo>> _results = new Dictionary<string, List<SearchResultInfo>>();

        public void Update(SearchConditionInfo condition, List<SearchResultInfo> results)
        {
            _results[GetKey(condition)] = results ?? new List<SearchResultInfo>();
        }

        /// <summary>The results of an earlier search with the same condition; null when there was none.</summary>
        public List<SearchResultInfo> GetResultList(SearchConditionInfo condition)
        {
            return _results.TryGetValue(GetKey(condition), out List<SearchResultInfo> results) ? results : null;
        }

        /// <summary>Whether any earlier search was made in the folder cloudPath (compared without case).</summary>
        public bool IsMatchPath(string cloudPath)
        {
            string prefix = (cloudPath ?? string.Empty).ToLowerInvariant() + "|";
            foreach (string key in _results.Keys)
            {
                if (key.StartsWith(prefix, StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }

        private static string GetKey(SearchConditionInfo c)
        {
            // The folder comes first, so IsMatchPath can match it as the key's prefix.
            return string.Join("|", (c.SearchFolderPath ?? string.Empty).ToLowerInvariant(), c.SearchName, c.StrSearchContext,
                c.IsFilterTime ? c.ModifyTimeStart.Ticks + "-" + c.ModifyTimeEnd.Ticks : "",
                c.IsFilterSize ? c.MinSize + "-" + c.MaxSize : "",
                c.IsIncludeSubFolders, c.IsCloudSearch);
        }
    }
}
