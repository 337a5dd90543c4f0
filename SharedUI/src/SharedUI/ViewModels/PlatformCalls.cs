using System;
using Avalonia.Controls;

namespace SharedUI.ViewModel
{
    /// <summary>The macOS way of talking to a WebView page: run a script, and receive the page's messages.</summary>
    public static class PlatformCalls
    {
        public static void ExecuteJavaScript(NativeWebView webView, string script)
        {
            webView.InvokeScript(script);
        }

        /// <summary>Hands each message the page posts to callback.</summary>
        public static void PlatformCoreCallbackEx(NativeWebView webView, Action<string> callback, string type)
        {
            webView.WebMessageReceived += (s, e) => callback(e.Body);
        }
    }
}
