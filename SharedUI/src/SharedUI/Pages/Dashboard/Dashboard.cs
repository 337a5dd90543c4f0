/*
 * Serves the /dashboards page: initialization builds the breadcrumb trail, and rendering is
 * written by hand around an AuthorizeView. Signed-in users get a page header labelled DASHBOARDS
 * above a row holding the dashboards component. Anyone else gets the login redirect component.
 */
using System.Text.Json;
using AnyClone;
using Metis.WebUI.Shared;
using Metis.WebUI.Shared.Common.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SharedUI.Helpers;
using SharedUI.Repositories;
using SharedUI.Shared.Common.Utilities;

namespace SharedUI.Pages.Dashboard
{
    [Route("/dashboards")]
    public class Dashboard: MPageManager
    {
        protected  override async Task OnInitializedAsync()
        {
             await BuildSectionBreadcrum();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            // Each branch ignores the authentication state and returns a static method as the
            // RenderFragment. Sequence numbers stay unique across the component, including inside
            // these fragments, so the diff can match frames between renders.
            builder.AddAttribute(1, nameof(AuthorizeView.Authorized), (RenderFragment<AuthenticationState>)(_ => RenderAuthorized));
            builder.AddAttribute(9, nameof(AuthorizeView.NotAuthorized), (RenderFragment<AuthenticationState>)(_ => RenderNotAuthorized));
            builder.CloseComponent();
        }

        private static void RenderAuthorized(RenderTreeBuilder builder)
        {
            builder.OpenElement(2, "main");
            builder.OpenComponent<MMPageInfo>(3);
            builder.AddAttribute(4, "PageName", "DASHBOARDS");
            builder.CloseComponent();
            // Whitespace text between the header and the row, as a markup template would emit.
            builder.AddMarkupContent(5, "\r\n            ");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row");
            builder.OpenComponent<SharedUI.Shared.Dashboards.Dashboards>(8);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        private static void RenderNotAuthorized(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SharedUI.Shared.RedirectToLogin>(10);
            builder.CloseComponent();
        }
    }
}
