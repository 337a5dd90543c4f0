/*
 * Re-renders this component whenever the injected shared state raises ChangeState, subscribing to
 * it on initialization and removing that subscription when the component is disposed.
 */
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using SharedUI.Localization;
using SharedUI.Helpers;
using System.Text.Json;
using Microsoft.Extensions.Localization;

namespace SharedUI.Shared.MyItems
{
    public partial class Items : IDisposable
    {
        [Inject] private MMAppState State { get; set; }

        protected override async Task OnInitializedAsync()
        {
            State.ChangeState += StateHasChanged;
            await base.OnInitializedAsync();
        }

        protected override void OnParametersSet()
        {
        }

        private void SetCriteriaHandler(NodesCriteriaDto criteriaInfo)
        {
        }

        private void PagerHandler(PagerDto pagerInfo)
        {
        }

        public void Dispose()
        {
            // Without this removal the state object keeps a reference to the disposed component
            // and goes on calling StateHasChanged on it.
            State.ChangeState -= StateHasChanged;
        }
    }
}
