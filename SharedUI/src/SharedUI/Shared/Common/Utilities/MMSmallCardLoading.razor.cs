/*
 * Code-behind for a small card loading placeholder; it only injects a localizer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;

namespace SharedUI.Shared.Common.Utilities
{
    public partial class MMSmallCardLoading : ComponentBase
    {
        [Inject]
        IStringLocalizer<Resources> Localizer { get; set; }
    }

}
