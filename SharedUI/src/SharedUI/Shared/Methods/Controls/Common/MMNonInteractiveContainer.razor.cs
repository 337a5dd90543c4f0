/*
 * Wraps a non-interactive control and its content, and re-renders whenever the injected shared app
 * state raises ChangeState.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Metis.Domain.Common.Controls;
using SharedUI.Helpers;
using SharedUI.Localization;

namespace SharedUI.Shared.Methods.Controls.Common
{
    public partial class MMNonInteractiveContainer : ComponentBase, IDisposable
    {
        [Parameter] public NoInteractiveControl Control { get; set; }
        [Parameter] public RenderFragment MethodControl { get; set; }
        [Parameter] public bool IsLoading { get; set; } = false;
        [Parameter] public bool ShowName { get; set; } = true;
        [Inject] private IStringLocalizer<Resources> Localizer { get; set; } = null;
        [Inject] private MMAppState State { get; set; }
        protected override void OnInitialized()
        {
            // Subscribing StateHasChanged ties this component's rendering to every change
            // notification from the shared state.
            State.ChangeState += StateHasChanged;
        }
        public void Dispose()
        {
            // Unsubscribing stops the shared state from calling back into this component once it
            // is disposed.
            State.ChangeState -= StateHasChanged;
        }
    }
}
