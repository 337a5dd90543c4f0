using System;
using System.Net;
using System.Text;
using TALRORO.Common.Util;

namespace TALRORO.APILibrary.MOD
{
    /// <summary>One hit of a cloud search.</summary>
    public class SearchResultInfo
    {
        public long ObjID { get; set; }
        public string ObjName { get; set; }
        public string ObjPath { get; set; }
        public long ObjSize { get; set; }
        public int SubFileCount { get; set; }
        public int SubFolderCount { get; set; }
        public DateTime ModifyTime { get; set; }
        public DateTime CreateTime { get; set; }
        public long ShareID { get; set; }
        public double FPermissionID { get; set; }
        public bool IsFolder { get; set; }
        /// <summary>The number of hits of the whole search.</summary>
        public int ITotal { get; set; }
    }

    /// <summary>What to search for: name, full-text keywords, folder, time and size bounds, page.</summary>
    public class SearchConditionInfo
    {
        public string SearchFolderPath { get; set; } = "";
        public string SearchName { get; set; } = "";
        public string StrSearchContext { get; set; } = "";
        public bool IsFilterTime { get; set; }
        public DateTime ModifyTimeStart { get; set; }
        public DateTime ModifyTimeEnd { get; set; }
        public long MinSize { get; set; }
        public long MaxSize { get; set; }
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 100;
        public bool IsFilterSize { get; set; }
        public bool IsIncludeSubFolders { get; set; } = true;
        /// <summary>Search the cloud (through the API) rather than the mapped drive (through the proxy).</summary>
        public bool IsCloudSearch { get; set; }

        /// <summary>The condition as the body of a proxy search: one "&lt;p&gt;KEY=value&lt;/p&gt;" line each, times in the API's UTC format.</summary>
        public string ToHtmlBody()
        {
            StringBuilder sb = new StringBuilder();
            Append(sb, "SEARCHFOLDERPATH", SearchFolderPath);
            Append(sb, "SEARCHNAME", SearchName);
            Append(sb, "SEARCHCONTEXT", StrSearchContext);
            Append(sb, "ISINCLUDESUBFOLDERS", IsIncludeSubFolders.ToString());
            Append(sb, "ISFILTERTIME", IsFilterTime.ToString());
            if (IsFilterTime)
            {
                Append(sb, "MODIFYTIMESTART", StringUtil.DateToUTCStringFull(ModifyTimeStart));
                Append(sb, "MODIFYTIMEEND", StringUtil.DateToUTCStringFull(ModifyTimeEnd));
            }
            Append(sb, "ISFILTERSIZE", IsFilterSize.ToString());
            if (IsFilterSize)
            {
                Append(sb, "MINSIZE", MinSize.ToString());
                Append(sb, "MAXSIZE", MaxSize.ToString());
            }
            Append(sb, "PAGE", Page.ToString());
            Append(sb, "PAGESIZE", PageSize.ToString());
            return sb.ToString();
        }

        private static void Append(StringBuilder sb, string key, string value)
        {
            sb.Append("<p>").Append(key).Append('=').Append(WebUtility.HtmlEncode(value ?? "")).AppendLine("</p>");
        }
    }
}
