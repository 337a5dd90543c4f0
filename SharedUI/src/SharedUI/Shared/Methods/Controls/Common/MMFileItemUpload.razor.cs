/*
 * Represents one file entry in a list and reports user actions to the parent: removing or
 * selecting the entry invokes the matching callback with this entry's Index, so the parent decides
 * which item to change.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Metis.Domain.Common;
using SharedUI.Localization;

namespace SharedUI.Shared.Methods.Controls.Common
{
    public partial class MMFileItemUpload : ComponentBase
    {
        [Parameter] public int Index { get; set; }
        [Parameter] public FileValueInfo File { get; set; }
        [Parameter] public string Description { get; set; }
        [Parameter] public EventCallback<int> OnRemoveFile { get; set; }
        [Parameter] public EventCallback<int> OnSelectFile { get; set; }
        [Parameter] public bool IsReadOnly { get; set; } = false;
        [Inject] private IStringLocalizer<Resources> Localizer { get; set; } = null;

        /// <summary>
        /// This only defers to the base implementation; no setup happens here.
        /// </summary>
        protected override System.Threading.Tasks.Task OnInitializedAsync()
        {
            return base.OnInitializedAsync();
        }

        private async Task RemoveFile()
        {
            await OnRemoveFile.InvokeAsync(Index);
        }

        private async Task SelectFile()
        {
            await OnSelectFile.InvokeAsync(Index);
        }
    }
}
