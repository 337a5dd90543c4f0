/*
 * The My Tasks page. On initialization it starts building the section breadcrumb. It renders a
 * localized page title followed, for authorized users, by the MYTASKS page-info header and the
 * Tasks component inside a row div, while unauthorized users get RedirectToLogin. The title text
 * comes from the injected localizer, so it follows the resources for the current UI culture.
 */
using Metis.WebUI.Shared.Common.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;
using SharedUI.Shared;
using SharedUI.Shared.Common.Utilities;

namespace SharedUI.Pages.MyTasks
{
    [Microsoft.AspNetCore.Components.Route("/mytasks")]
    public class MyTasks : MPageManager
    {
        /// <summary>
        /// Looks up strings by key in the Resources set. A key with no entry returns the key
        /// itself, which here is "My Tasks".
        /// </summary>
        [Inject]
        private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = default!;
        protected override async Task OnInitializedAsync()
        {
            BuildSectionBreadcrum();
            
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The localized value is read when the title fragment renders, so a later re-render
            // picks up whatever the resources return at that time.
            builder.AddAttribute(1, nameof(PageTitle.ChildContent), (RenderFragment)(title => title.AddContent(2, Localizer["My Tasks"].Value)));
            builder.CloseComponent();
            builder.OpenComponent<PageTitle>(3);
            builder.AddAttribute(4, nameof(PageTitle.ChildContent), (RenderFragment)(title => title.AddContent(5, Localizer["My Tasks"].Value)));
            builder.CloseComponent();
            builder.OpenComponent<AuthorizeView>(6);
            builder.AddAttribute(7, nameof(AuthorizeView.Authorized), (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenElement(8, "main");
                content.OpenComponent<MMPageInfo>(9);
                content.AddAttribute(10, "PageName", "MYTASKS");
                content.CloseComponent();
                content.OpenElement(11, "div");
                content.AddAttribute(12, "class", "row");
                // Tasks is given no parameters by this page.
                content.OpenComponent<SharedUI.Shared.MyTasks.Tasks>(13);
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
            }));
            builder.AddAttribute(14, nameof(AuthorizeView.NotAuthorized), (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenComponent<RedirectToLogin>(15);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

    }
}
