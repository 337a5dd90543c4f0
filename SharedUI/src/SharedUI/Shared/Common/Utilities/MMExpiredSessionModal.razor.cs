/*
 * Code-behind for a session-expired modal that injects a localizer and renders caller-supplied
 * Content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;

namespace SharedUI.Shared.Common.Utilities
{
    public partial class MMExpiredSessionModal : ComponentBase
    {

        [Inject]
        IStringLocalizer<Resources> Localizer { get; set; } = null;
        [Parameter]
        public RenderFragment Content { get; set; }
    }
}
