/*
 * The My Items page. It builds the section breadcrumb on initialization and always renders a page
 * title. For authorized users it then shows the MYITEMS page-info header above the Items component
 * inside a row div, and unauthorized users get RedirectToLogin instead. All item loading happens
 * inside the Items component, because this page passes it no parameters.
 */
using AnyClone;
using Blazored.LocalStorage;
using Blazored.Toast.Services;
using Metis.WebUI.Shared.Common.Models;
using Metis.WebUI.Shared.Methods;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.SignalR.Client;
using SharedUI.DataServices.Catalog;
using SharedUI.DataServices.Nodes;
using SharedUI.DTO.Client;
using SharedUI.DTO.Nodes;
using SharedUI.Helpers;
using SharedUI.Brabenia;
using SharedUI.Shared;
using SharedUI.Shared.Common.Utilities;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace SharedUI.Pages.MyItems
{
    [Microsoft.AspNetCore.Components.Route("/myitems")]
    public class MyItems : MPageManager
    {

        protected override async Task OnInitializedAsync()
        {
            await BuildSectionBreadcrum();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle sits outside AuthorizeView, so the browser title is set whether or not the
            // user is signed in.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, nameof(PageTitle.ChildContent), (RenderFragment)(title => title.AddContent(2, "My Items")));
            builder.CloseComponent();
            builder.OpenComponent<AuthorizeView>(3);
            builder.AddAttribute(4, nameof(AuthorizeView.Authorized), (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenElement(5, "main");
                content.OpenComponent<MMPageInfo>(6);
                content.AddAttribute(7, "PageName", "MYITEMS");
                content.CloseComponent();
                content.OpenElement(8, "div");
                content.AddAttribute(9, "class", "row");
                content.OpenComponent<SharedUI.Shared.MyItems.Items>(10);
                content.CloseComponent();
                // Frames close in reverse order of opening: the Items component first, then the
                // row div here, then main on the next line. Getting this order wrong would break
                // the render tree.
                content.CloseElement();
                content.CloseElement();
            }));
            builder.AddAttribute(11, nameof(AuthorizeView.NotAuthorized), (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenComponent<RedirectToLogin>(12);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
