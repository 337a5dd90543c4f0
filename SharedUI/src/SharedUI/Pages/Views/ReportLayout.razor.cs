/*
 * Lays out report pages by wrapping the page body in AuthorizeView. The body renders the same way
 * whether the user is authorized or not, and a localized loading text shows while the
 * authorization check is still running.
 */
using Blazor.AdminLte;
using BlazorMonaco;
using Metis.Domain;
using Metis.Domain.Administration;
using Metis.Domain.Base;
using Metis.Domain.Extensions;
using Metis.WebUI.Shared.Admin;
using Metis.WebUI.Shared.Base;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using SharedUI.Extensions;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Admin.Modals;
using SharedUI.Shared.Admin.Offline;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.Utilities;
using SharedUI.Shared.Menu;
using SharedUI.Shared.Node;
using Syncfusion.Blazor;
using System.Net.Http.Json;

namespace SharedUI.Pages.Views
{
    public class ReportLayout : LayoutComponentBase
    {
        [Inject] IStringLocalizer<Resources> Localizer { get; set; }

		[Inject] MMAppState State { get; set; }
		[Inject] NavBarLeftInjectableMenu navBarLeftInjectableMenu { get; set; }
		[Inject] ILayoutManager layoutManager { get; set; }
		[Inject] IJSRuntime JS { get; set; }
		[Inject] NavigationManager NavigationManager { get; set; }

		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {

        __builder.OpenComponent<Microsoft.AspNetCore.Components.Authorization.AuthorizeView>(0);
        __builder.AddAttribute(1, "Authorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder2) => {
            __builder2.AddContent(2, this.Body);
        }
        ));
        __builder.AddAttribute(3, "Authorizing", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<SharedUI.Shared.Common.MMLoadingText>(4);
            // "Authorizing" is the localizer key, so the text shown is its translation for the
            // current culture.
            __builder2.AddAttribute(5, "Message", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.Localizer["Authorizing"]));
            __builder2.CloseComponent();
        }
        ));
        // The body renders here too, so pages on this layout, such as DashboardView, must use
        // their own AuthorizeView to decide what unauthorized users see.
        __builder.AddAttribute(6, "NotAuthorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder2) => {
            __builder2.AddContent(7, this.Body);
        }
        ));
        __builder.CloseComponent();
    }
}
}
