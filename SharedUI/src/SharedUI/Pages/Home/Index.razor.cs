/*
 * Home page, served at both / and /home. It builds the section breadcrumb on initialization. For
 * authorized users it renders the HOME page-info header followed by the shortcuts, pickup and
 * metrics welcome blocks, with a horizontal rule between each, and unauthorized users get
 * RedirectToLogin.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using SharedUI.Helpers;
using SharedUI.Shared;
using SharedUI.Shared.Common.Utilities;
using SharedUI.Shared.Welcome;

namespace SharedUI.Pages.Home
{
    [Route("/")]
    [Route("/home")]
    public class Index : MPageManager
    {

        [Inject] MMAppState State { get; set; } = default!;
        protected override async Task OnInitializedAsync()
        {
            await BuildSectionBreadcrum();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, nameof(AuthorizeView.Authorized), (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenElement(2, "main");
                content.OpenComponent<MMPageInfo>(3);
                content.AddAttribute(4, "PageName", "HOME");
                content.CloseComponent();
                content.OpenComponent<WelcomeShortcuts>(5);
                content.CloseComponent();
                // AddMarkupContent inserts the string as HTML rather than escaped text, so the hr
                // renders as a rule between the welcome blocks.
                content.AddMarkupContent(6, "\n<hr>\n");
                content.OpenComponent<WelcomePickup>(7);
                content.CloseComponent();
                content.AddMarkupContent(8, "\n<hr>\n");
                content.OpenComponent<WelcomeMetrics>(9);
                content.CloseComponent();
                content.CloseElement();
            }));
            builder.AddAttribute(10, nameof(AuthorizeView.NotAuthorized), (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenComponent<RedirectToLogin>(11);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

    }
}
