/*
 * Shows the database explorer. On initialization it builds the section breadcrumb, fetches a
 * NodesByTypesVM from api/exploredatabase and copies its node-type list and color into properties.
 * BuildRenderTree passes those properties to a NodesList component. Authorized users see that list
 * under a page-info header named EXPLORER, and everyone else gets RedirectToLogin. The fetch runs
 * only after the breadcrumb build completes, and a missing access token sends the browser off to
 * sign in.
 */
using Metis.WebUI.Shared.ExploreDatabase;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using SharedUI.Helpers;
using SharedUI.Shared;
using SharedUI.Shared.Common.Utilities;
using System.Net.Http.Json;

namespace SharedUI.Pages.ExploreDatabase
{
    [Route("/explorer/types")]
    public class ExplorerDatabase : MPageManager
    {
        [Inject] public HttpClient Http { get; set; } = default!;
        [Inject] public MMAppState State { get; set; }
        public ExploreSystemInfoVM Model { get; set; } = new ExploreSystemInfoVM();
        public List<NodeTypeDto> TypeNode { get; set; } = new List<NodeTypeDto>();
        public string Color { get; set; } = "";
        /// <summary>
        /// Replaced by the server response. It becomes null when the response body is JSON null,
        /// which is why the two copies below use ?. and can leave TypeNode and Color null.
        /// </summary>
        public NodesByTypesVM Nodes { get; set; } = new NodesByTypesVM();
        protected override async Task OnInitializedAsync()
        {
            try
            {
                
                await BuildSectionBreadcrum();

                var url = "api/exploredatabase";

                Nodes = await Http.GetFromJsonAsync<NodesByTypesVM>(url); 
                TypeNode = Nodes?.Nodes;
                Color = Nodes?.Color; 
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Redirect navigates to the identity provider to obtain a token. If the exception
                // was thrown before the fetch finished, TypeNode and Color keep their empty
                // initial values.
                exception.Redirect();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The integer arguments are fixed sequence numbers per call site, which Blazor's diff
            // uses to match frames between renders. They must stay unique and in increasing order
            // within this method.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, nameof(PageTitle.ChildContent), (RenderFragment)(title => title.AddContent(2, "Explore Database")));
            builder.CloseComponent();
            builder.OpenComponent<AuthorizeView>(3);
            builder.AddAttribute(4, nameof(AuthorizeView.Authorized), (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenElement(5, "main");
                content.OpenComponent<MMPageInfo>(6);
                content.AddAttribute(7, "PageName", "EXPLORER");
                content.CloseComponent();
                content.OpenElement(8, "div");
                content.AddAttribute(9, "class", "row");
                content.OpenComponent<SharedUI.Shared.ExploreDatabase.NodesList>(10);
                // Before the fetch completes, NodesList receives the initial empty list and empty
                // color. It is rendered again with the server data once OnInitializedAsync
                // finishes.
                content.AddAttribute(11, "TypesNode", TypeNode);
                content.AddAttribute(12, "Color", Color);
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
            }));
            builder.AddAttribute(13, nameof(AuthorizeView.NotAuthorized), (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenComponent<RedirectToLogin>(14);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

    }
}
