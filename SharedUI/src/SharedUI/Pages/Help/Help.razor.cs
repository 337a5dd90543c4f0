/*
 * Finds the help portal node. On initialization it asks api/node/bytypeandkey for the node whose
 * type and key are both HELP_PORTAL, and if one with a positive Oid comes back it navigates to
 * /help/{Oid}. Until then, or when no such node exists, authorized users see only the HELP
 * page-info header and others get RedirectToLogin.
 */
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using SharedUI.Shared;
using SharedUI.Shared.Common.Utilities;
using System.Net.Http.Json;

namespace SharedUI.Pages.Help
{
    [Route("/help")]
    public class Help : MPageManager
    {
        [Inject] public HttpClient Http { get; set; } = default!;
        [Inject] NavigationManager Navigation { get; set; }
        private MNodeDto Model { get; set; } = new MNodeDto();

        protected override async Task OnInitializedAsync()
        {
            try
            {
                var url = "api/node/bytypeandkey?type=HELP_PORTAL&key=HELP_PORTAL";
                Model = await Http.GetFromJsonAsync<MNodeDto>(url);
                // A null response or an Oid of 0 or less means there is no portal node, so the
                // page stays where it is. For example, an Oid of 42 navigates to /help/42.
                if (Model != null && Model.Oid > 0)
                {
                    // forceLoad false keeps this an in-app navigation without a page reload, and
                    // replace false adds a history entry instead of replacing /help.
                    Navigation.NavigateTo($"/help/{Model.Oid}", false, false);
                }
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Sends the user to the identity provider to get a token, so no navigation to the
                // portal node happens in this case.
                exception.Redirect();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, nameof(AuthorizeView.Authorized), (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenElement(2, "main");
                content.OpenComponent<MMPageInfo>(3);
                content.AddAttribute(4, "PageName", "HELP");
                content.CloseComponent();
                content.CloseElement();
            }));
            builder.AddAttribute(5, nameof(AuthorizeView.NotAuthorized), (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenComponent<RedirectToLogin>(6);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
       
    }
}
