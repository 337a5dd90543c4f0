/*
 * Wraps a modal whose header, body and footer markup come from the parent. Showing and hiding work
 * by clicking the open or close element whose id is built from ModalId, with Visible kept in step
 * and a rerender after each click.
 */
using Microsoft.AspNetCore.Components;
using SharedUI.Helpers;
using System.Net.Http.Json;

namespace SharedUI.Shared.Common.Utilities
{
    public partial class GenericModal : ComponentBase
    {     
        [Parameter]
        public RenderFragment ModalHeader { get; set; }
        [Parameter]
        public RenderFragment ModalBody { get; set; }
        [Parameter]
        public RenderFragment ModalFooter { get; set; }      
        [Parameter]
        public string ModalId { get; set; }      
        [Parameter]
        public string ModalSize { get; set; } = "modal-lg";
        public bool Visible { get; set; } = false;

        public async Task Hide()
        {
            Visible = false;
            // For ModalId "edit" the selector is "#edit-close-modal", so the markup must contain
            // an element with that id.
            await JSRuntime.ElementClick("#" + ModalId + "-close-modal");
            StateHasChanged();
        }
        public async Task Show()
        {
            Visible = true;
            await JSRuntime.ElementClick("#" + ModalId + "-open-modal");
            StateHasChanged();
        }
        /// <summary>
        /// Combines Show and Hide in one call chosen by the flag. Visible is set before the click
        /// and the rerender, so the rerender sees the new value.
        /// </summary>
        public async Task IsVisible(bool visible )
        {
            Visible = visible;
            if (Visible)
            {
                await JSRuntime.ElementClick("#" + ModalId + "-open-modal");
            }
            else
            {
                await JSRuntime.ElementClick("#" + ModalId + "-close-modal");
            }
            StateHasChanged();
        }
    }
}
