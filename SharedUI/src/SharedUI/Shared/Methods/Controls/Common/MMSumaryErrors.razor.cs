/*
 * Shows one entry of a validation error summary. A click or an Enter key press asks a JavaScript
 * function to focus the related field, passing the given id along with Key. An empty message falls
 * back to a localized default.
 */
namespace SharedUI.Shared.Methods.Controls.Common
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Localization;
    using Microsoft.JSInterop;
    using SharedUI.Localization;
    using System;

    public partial class MMSumaryErrors : ComponentBase
    {
        [Parameter] public string Id { get; set; }
        [Parameter] public string Key { get; set; }
        [Parameter] public string Name { get; set; }
        [Parameter] public string ErrorMessage { get; set; }
        [Inject] private IStringLocalizer<Resources> Localizer { get; set; } = null;
        [Inject] private IJSRuntime JsRuntime { get; set; } = null;

        private void OnClickError(string oid)
        {
            try
            {
                // The returned task is discarded, so the method does not wait for focusing, and
                // the catch sees only exceptions thrown while starting the call; a null JsRuntime
                // skips the call.
                _ = JsRuntime?.InvokeVoidAsync("focusSummaryErrorElement", oid, Key);
            }
            catch (Exception) { }
        }

        public void Enter(KeyboardEventArgs e, string oid)
        {
            // Only the main and numpad Enter keys trigger focusing; any other key is ignored.
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                try
                {
                    _ = JsRuntime?.InvokeVoidAsync("focusSummaryErrorElement", oid, Key);
                }
                catch (Exception) { }
            }
        }

        private string ErrorMsg()
        {
            // Null, empty or whitespace-only messages fall back to the localized "is required"
            // text.
            if (string.IsNullOrEmpty(ErrorMessage) || string.IsNullOrWhiteSpace(ErrorMessage))
            {
                return Localizer["is required"];
            }
            return ErrorMessage;
        }
    }
}
