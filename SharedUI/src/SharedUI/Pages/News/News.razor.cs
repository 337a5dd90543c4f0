/*
 * Renders the signed-in page at /news. Inside an AuthorizeView, signed-in users see a main element
 * holding only the MMPageInfo header keyed NEWS, and everyone else gets the RedirectToLogin
 * component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using SharedUI.Helpers;
using SharedUI.Shared.Common.Utilities;

namespace SharedUI.Pages.News
{
    [Route("/news")]
    public class News:ComponentBase
    {
        [Inject] private MMAppState State { get; set; }

        protected override void OnAfterRender(bool firstRender)
        {
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            // Both branches ignore the AuthenticationState and choose a render method by sign-in
            // status alone.
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderNews));
            builder.AddAttribute(2, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => RenderRedirectToLogin));
            builder.CloseComponent();
        }

        private void RenderNews(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "main");
            // The fixed key NEWS is all MMPageInfo receives; the page renders no other content.
            builder.OpenComponent<MMPageInfo>(1);
            builder.AddAttribute(2, "PageName", "NEWS");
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
