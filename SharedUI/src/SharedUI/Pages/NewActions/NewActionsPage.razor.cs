/*
 * Renders the signed-in page at /new, which lists the methods returned by api/homemethods. On
 * initialization it awaits the inherited BuildSectionBreadcrum, then fetches a MethodVm into
 * _methods. BuildRenderTree wraps the content in an AuthorizeView: signed-in users get
 * RenderActions and everyone else gets RenderRedirectToLogin. RenderActions hands _methods to
 * NewActionsItems, so the list shows whatever the fetch last stored.
 */
using Metis.WebUI.Shared.Common.Exceptions;
using Metis.WebUI.Shared.Common.Models;
using Metis.WebUI.Shared.Common.Models.Navigation;
using Microsoft.Extensions.Localization;
using System.Net.Http.Json;
using System.Web;
using SharedUI.Repositories;
using SharedUI.Localization;
using SharedUI.Shared.Common.Utilities;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using System.Net.Http;
using SharedUI.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Metis.WebUI.Shared.Home;
namespace SharedUI.Pages.NewActions
{
    [Route("/new")]
public class NewActionsPage : MPageManager
{
    [Inject] private HttpClient Http { get; set; } = null;
    /// <summary>
    /// Starts as an empty MethodVm so that the render which happens while the fetch is still
    /// awaited passes a non-null value to NewActionsItems.
    /// </summary>
    private MethodVm _methods = new MethodVm();
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Awaited before the fetch, so the breadcrumb work finishes before the methods
                // request is sent.
                await BuildSectionBreadcrum();

                _methods = await Http.GetFromJsonAsync<MethodVm>($"api/homemethods");
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Only a missing access token is handled here; Redirect starts the sign-in
                // navigation to obtain one, and _methods keeps its empty instance.
                exception.Redirect();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            // The AuthenticationState argument is ignored; the method group RenderActions is used
            // as the fragment for the authorized branch.
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderActions));
            builder.AddAttribute(2, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => RenderRedirectToLogin));
            builder.CloseComponent();
        }

        private void RenderActions(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "main");
            builder.OpenComponent<MMPageInfo>(1);
            builder.AddAttribute(2, "PageName", "NEW");
            builder.CloseComponent();

            builder.OpenComponent<SharedUI.Shared.LeftSideMenu.NewActionsItems>(3);
            builder.AddAttribute(4, "Methods", _methods);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderRedirectToLogin(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SharedUI.Shared.RedirectToLogin>(0);
            builder.CloseComponent();
        }

    }
}
