/*
 * Shows the user's global search history at /searchresults. OnInitializedAsync starts the
 * inherited breadcrumb setup, raises showLoader, fetches a NodesSearchHistoryVM from
 * api/searchglobal, copies its SearchHistory into NodesSearch and then lowers the flag. The render
 * tree sets a localized page title for every visitor, then uses AuthorizeView to show either the
 * results area or RedirectToLogin. While showLoader is true the results area holds a loading card;
 * once it is false, ResultsCardsHistory receives NodesSearch and Color.
 */
using Metis.WebUI.Shared.SearchGlobal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedUI.Helpers;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using SharedUI.Localization;
using SharedUI.Shared.SearchGlobal;
using SharedUI.Shared.Common.Utilities;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
namespace SharedUI.Pages.SearchGlobal
{
    [Route("/searchresults")]
public class SearchResults : MPageManager
{
        [Inject] private MMAppState State { get; set; }
        [Inject] IStringLocalizer<Resources> Localizer { get; set; } = null;
        [Inject] public HttpClient Http { get; set; } = null;

        public List<NodeSearchHistoryDto> NodesSearch { get; set; } = new List<NodeSearchHistoryDto>();

        public string Color { get; set; } = "";
        public NodesSearchHistoryVM Nodes { get; set; } = new ();

        /// <summary>
        /// RenderResults reads this flag to choose between the loading card and the history cards.
        /// Blazor renders once while the fetch is awaited, and that render sees it as true.
        /// </summary>
        bool showLoader = false;
        protected override async Task OnInitializedAsync()
        {
            try
            {
                BuildSectionBreadcrum();
                showLoader = true;
                Nodes = await Http.GetFromJsonAsync<NodesSearchHistoryVM>($"api/searchglobal");
                // The null-conditional operator means a null response body leaves NodesSearch null
                // instead of throwing here.
                NodesSearch = Nodes?.SearchHistory;

                // Lowered only after the list is stored, so the render that follows
                // OnInitializedAsync shows the cards with their data.
                showLoader = false;
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Only a missing access token is caught; Redirect starts the sign-in navigation to
                // get one.
                exception.Redirect();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle sits outside AuthorizeView, so the title is set whether or not the user is
            // signed in.
            builder.OpenComponent<PageTitle>(0);
            // LocalizedString converts implicitly to string, which gives the translated text for
            // the Search Results key.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, (string)Localizer["Search Results"])));
            builder.CloseComponent();

            builder.OpenComponent<AuthorizeView>(2);
            builder.AddAttribute(3, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderResults));
            builder.AddAttribute(4, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => RenderRedirectToLogin));
            builder.CloseComponent();
        }

        private void RenderResults(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "main");
            builder.OpenComponent<MMPageInfo>(1);
            builder.AddAttribute(2, "PageName", "SEARCH");
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row");
            if (showLoader)
            {
                builder.OpenComponent<MMSmallCardLoading>(5);
                builder.CloseComponent();
            }
            else
            {
                // Color keeps its initial value unless something assigns it, and it is passed
                // through unchanged together with NodesSearch.
                builder.OpenComponent<ResultsCardsHistory>(6);
                builder.AddAttribute(7, "NodesSearch", NodesSearch);
                builder.AddAttribute(8, "Color", Color);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderRedirectToLogin(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SharedUI.Shared.RedirectToLogin>(0);
            builder.CloseComponent();
        }
    }
}
