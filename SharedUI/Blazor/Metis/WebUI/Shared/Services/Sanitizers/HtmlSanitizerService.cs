using Ganss.Xss;

namespace Metis.WebUI.Shared.Services.Sanitizers
{
    /// <summary>
    /// Cleans HTML that the server hands back before it is shown (done by the HtmlSanitizer package).
    /// </summary>
    public class HtmlSanitizerService
    {
        private readonly HtmlSanitizer _sanitizer = new HtmlSanitizer();

        /// <param name="baseUrl">Base against which relative URLs are checked; empty keeps them relative.</param>
        public string Sanitize(string html, string baseUrl)
        {
            return html == null ? null : _sanitizer.Sanitize(html, baseUrl ?? "");
        }
    }
}
