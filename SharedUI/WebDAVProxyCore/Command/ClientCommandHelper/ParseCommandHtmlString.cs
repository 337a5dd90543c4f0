using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace WebDAVProxyCore.Command.ClientCommandHelper
{
    /// <summary>
    /// Reads the values of a command's or reply's HTML text, written one a line as
    /// "&gt;KEY=value&lt;" (e.g. "&lt;p&gt;RETURN_TOTAL=2&lt;/p&gt;", values HTML-encoded). Only keys
    /// that start with the prefix are kept. A list numbers its entries as in the API replies:
    /// entry 0 is KEY, entry i is KEY_i.
    /// </summary>
    public class ParseCommandHtmlString
    {
        private readonly string _prefix;
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ParseCommandHtmlString(string prefix)
        {
            _prefix = prefix ?? string.Empty;
        }

        public void ParseHtmlString(string html)
        {
            _values.Clear();
            if (string.IsNullOrEmpty(html))
            {
                return;
            }
            Regex reg = new Regex(">\\s*(" + Regex.Escape(_prefix) + "\\w*)\\s*=([^<\\r\\n]*)<", RegexOptions.IgnoreCase);
            foreach (Match m in reg.Matches(html))
            {
                _values[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value.Trim());
            }
        }

        /// <summary>The value of entry index of key; "" when the text has none.</summary>
        public string GetValue(string key, int index)
        {
            string name = index == 0 ? key : key + "_" + index;
            return _values.TryGetValue(name, out string value) ? value : string.Empty;
        }
    }
}
