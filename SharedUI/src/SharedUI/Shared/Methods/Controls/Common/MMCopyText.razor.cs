/*
 * Copies TextToCopy to the browser clipboard through a JavaScript helper, then shows a localized
 * success toast.
 */
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Localization;

namespace SharedUI.Shared.Methods.Controls.Common
{
    public partial class MMCopyText : ComponentBase
    {
        [Parameter] public string AriaLabel { get; set; }
        [Parameter] public string TitleButton { get; set; }
        [Parameter] public string ClientId { get; set; }
        [Parameter] public string TextToCopy { get; set; }
        [Inject] private IStringLocalizer<Resources> Localizer { get; set; } = null;
        [Inject] private IToastService toastService { get; set; } = null;
        [Inject] private IJSRuntime JS { get; set; } = null;

        private async Task CopyText()
        {
            // The copy is awaited first, so the toast appears only after the JS call returns; if
            // that call throws, no toast is shown.
            await JS.InvokeVoidAsync("generics.copyClipboard", TextToCopy);
            toastService.ShowSuccess($"{Localizer["The value has been copied to the clipboard"]}");

        }
    }
}
