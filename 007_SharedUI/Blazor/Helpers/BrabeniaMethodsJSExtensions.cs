using Microsoft.JSInterop;

namespace SharedUI.Helpers
{
    /// <summary>
    /// Calls of the library's script (wwwroot/mm.js, object mmJs).
    /// </summary>
    public static class BrabeniaMethodsJSExtensions
    {
        /// <summary>
        /// Clicks the first element that matches the CSS selector (opens or closes a Bootstrap modal).
        /// </summary>
        public static ValueTask ElementClick(this IJSRuntime js, string selector)
        {
            return js.InvokeVoidAsync("mmJs.elementClick", selector);
        }
    }
}
