/*
 * Holds a color and a list of past searches for a history-results component and turns a search
 * category and phrase into a relative link to the search results page.
 */
using Metis.WebUI.Shared.SearchGlobal;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;
using System.Collections.Generic;
using System.Web;

namespace SharedUI.Shared.SearchGlobal
{
    public partial class ResultsCardsHistory
    {
        [Inject]
        NavigationManager NavigationManager { get; set; } = null!;

        [Inject]
        IStringLocalizer<Resources> Localizer { get; set; } = null!;

        [Parameter]
        public string Color { get; set; }

        [Parameter]
        public List<NodeSearchHistoryDto> NodesSearch { get; set; } = new List<NodeSearchHistoryDto>();

        private string BuildSearchResultsUrl(string searchCategory, string searchPhrase)
        {
            // UrlEncode escapes characters such as '/' and spaces, e.g. phrase "a/b c" becomes
            // "a%2fb+c", so each value stays inside its own path segment.
            string searchCategoryEncoded = HttpUtility.UrlEncode(searchCategory);
            string searchPhraseEncoded = HttpUtility.UrlEncode(searchPhrase);
            string searchResultsUrl = "searchresults/category/" + searchCategoryEncoded + "/terms/" + searchPhraseEncoded;
            return searchResultsUrl;
        }
    }
}
