/*
 * Rerenders whenever the shared MMAppState raises ChangeState. The component subscribes on
 * initialization and removes its handler on disposal, so the state stops calling it afterwards.
 */
using Microsoft.AspNetCore.Components;
using SharedUI.Helpers;
using System;

namespace SharedUI.Shared.Common.Utilities.State
{
    public partial class MMState : ComponentBase, IDisposable
    {
        [Inject]
        MMAppState State { get; set; }

        public void Dispose()
        {
            State.ChangeState -= StateHasChanged;
        }

        protected override void OnInitialized()
        {
            State.ChangeState += StateHasChanged;
        }
    }
}
