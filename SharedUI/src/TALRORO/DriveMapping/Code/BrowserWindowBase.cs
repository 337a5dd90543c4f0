using System;

namespace TALRORO.DriveMapping.Code
{
    /// <summary>
    /// Window that shows one web page given by SetLoadingURL. The page reports back by posting a
    /// message (invokeCSharpAction), which the derived window reads from WebMessageReceived.
    /// </summary>
    public class BrowserWindowBase : WindowBase
    {
        /// <summary>
        /// The page to open once the window is shown; empty keeps the Source of the markup.
        /// </summary>
        protected string _url = string.Empty;

        public void SetLoadingURL(string url)
        {
            _url = url ?? string.Empty;
        }

        /// <summary>
        /// Called once the window is shown: a loading overlay left by an unfinished navigation
        /// goes away with the window.
        /// </summary>
        protected void SetEventHandler()
        {
            this.Closed -= BrowserWindowBase_Closed;
            this.Closed += BrowserWindowBase_Closed;
        }

        private void BrowserWindowBase_Closed(object sender, EventArgs e)
        {
            HideLoading();
        }
    }
}
