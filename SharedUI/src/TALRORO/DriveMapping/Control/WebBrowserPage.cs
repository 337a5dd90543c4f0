/*
 * Browser window that loads a page in a NativeWebView and reports a pass or fail result through
 * the transferResult delegate. The page signals the outcome by posting a web message, and
 * NotifyFromBrowser turns that message into _result, invokes the delegate and closes the window.
 * The cancel button closes the window and reports _result as it stands. A loading indicator is
 * shown while each navigation runs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using TALRORO.DriveMapping.Code;
using TALRORO.DriveMapping.Code.Delegate;
using System;

namespace TALRORO.DriveMapping.Control
{
    public partial class WebBrowserPage : BrowserWindowBase
    {
        /// <summary>
        /// Callback supplied by the caller; when it is null, no result is delivered.
        /// </summary>
        public TransferDelegate transferResult;
        public WindowsPhoneDataEntities.MOD.FuncResult<bool> _result;
        private NativeWebView _browser;
        public WebBrowserPage()
        {
            this.InitializeComponent();
            _ = this.FindControl<Button>("btnCancel")
                ?? throw new InvalidOperationException("btnCancel not found.");


            this._browser = this.FindControl<NativeWebView>("browser")
                 ?? throw new InvalidOperationException("btnCancel not found.");
            // The user agent is the shared API user agent with " Avalonia based" appended.
            this._browser.UserAgent = TALRORO.Common.APIUtil.APIConfigBase.UserAgent + " Avalonia based";
            _result = new WindowsPhoneDataEntities.MOD.FuncResult<bool>();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public void NativeWebView_NavigationStarted(object sender, WebViewNavigationStartingEventArgs args)
        {
            this.ShowLoading("Openning Two-factor authentication page...");
        }

        private void WebView_NavigationCompleted(object sender, WebViewNavigationCompletedEventArgs args)
        {
            this.HideLoading();
        }

        private void BrowserWindowBase_Loaded(object sender, EventArgs e)
        {

            this.SetEventHandler();

          
            // Navigation happens only for a non-blank _url; a string that is not an absolute URI
            // makes the Uri constructor throw here.
            if (!String.IsNullOrWhiteSpace(this._url))
            {
                this._browser.Navigate(new Uri(this._url));
            }
        }

        private void WindowBase_Closed(object sender, EventArgs e)
        {

        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes first and then reports; _result keeps its constructed values unless a message
            // has already set them.
            Close();
            if (transferResult != null)
                transferResult(_result);
        }

        private void NativeWebView_OnWebMessageReceived(object sender, WebMessageReceivedEventArgs e)
        {
            string data = e.Body;

            NotifyFromBrowser(data);
        }

        internal void NotifyFromBrowser(string jsscript)
        {
            if (String.IsNullOrWhiteSpace(jsscript)) return;

            string[] messages = TALRORO.Common.Util.StringUtil.StrToStrArray(jsscript, '|');

            // Success needs exactly two parts whose first equals "PassedTFactAuthentication"
            // ignoring case, e.g. "PassedTFactAuthentication|ok". Any other text, such as one with
            // three parts, is a failure that keeps the whole message as Description.
            if (messages.Length == 2 && String.Compare(messages[0], "PassedTFactAuthentication", true) == 0)
            {
                _result.Result = true;
                _result.Description = "";
            }
            else
            {
                _result.Result = false;
                _result.Description = jsscript;
            }

            if (transferResult != null)
                transferResult(_result);
            Close();
        }
    }
}
