/*
 * Binds a SeparatorControl, which here only tracks its Loaded state and registers with the
 * JavaScript helper after the first render.
 */
using System.Threading.Tasks;
using Metis.Domain.Common.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using SharedUI.Helpers;

namespace SharedUI.Shared.Methods.Controls
{
    public partial class MMSeparatorControl : MMBaseControl
    {
        private SeparatorControl Control { get; set; }
        
        public DotNetObjectReference<MMSeparatorControl> RefControl;

        protected override async Task OnInitializedAsync()
        {
            base.OnInitializedAsync();
            Control = (SeparatorControl)Parameters?.Control;
            // A separator that observes another control stays unloaded until LoadControlValueAsync
            // runs.
            Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
        }

        protected override async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
        {
            await base.LoadControlValueAsync(triggerValue, isSearch);
            Control.Loaded = true;
        }
        
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Registers under the base control's ClientId and prefix.
                RefControl = DotNetObjectReference.Create(this);
                await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
                base.OnAfterRenderAsync(firstRender);
            }
        }

    }
}
