/*
 * Loads global search results for a phrase, category and criteria object from an HTTP API and lets
 * the user open one result. OnParametersSetAsync compares CurrentPage with the criteria's page and
 * its NewFilter/NewOrder flags to decide whether GetSearchResults should run. GetSearchResults
 * sets busy flags on the criteria parameter, calls the API, stores the returned nodes and counts,
 * and ResetSearchProcess clears those flags again. Clicking or pressing Enter on a node stores it
 * in app state and navigates to its detail route.
 */
using Metis.WebUI.Shared.Common;
using Metis.WebUI.Shared.ExploreDatabase;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using System.Net.Http.Json;
using System.Text.RegularExpressions;

namespace SharedUI.Shared.SearchGlobal;

public partial class SearchResultsList : ComponentBase
{
    #region Fields

    public List<MNodeDto> Results;
    private IDictionary<string, object>? _additionalParameters;
    private const string _coCharactersInvalids = "!#$%&'()*+-;<=>@^_`{|}~";
    /// <summary>
    /// Becomes true after the first successful search and is never set back to false here.
    /// </summary>
    public bool _showInitialAlert = false;

    /// <summary>
    /// The instance of the application state service.
    /// </summary>
    [Inject] private MMAppState State { get; set; } = null!;

    /// <summary>
    /// The instance of the navigation manager to use.
    /// </summary>
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// The instance of the JavaScript runtime to use.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject]
    public HttpClient Http { get; set; } = null!;

    #endregion

    #region Properties
    [Parameter]
    public string? Phrase { get; set; }

    [Parameter]
    public string? Category { get; set; }
    public NodesVM Nodes { get; set; } = new NodesVM();

    [Parameter]
    [EditorRequired]
    public NodesCriteriaDto? SearchCriteria { get; set; }

    /// <summary>
    /// Page of the last finished search. It starts at 0 while OnInitializedAsync sets the criteria
    /// page to 1, so the first parameter set always differs and runs a search.
    /// </summary>
    private int CurrentPage { get; set; } = 0;
    [Inject]
    private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null!;

    #endregion
    #region Methods

    protected override async Task OnInitializedAsync()
    {
        if (SearchCriteria != null) SearchCriteria.Page = 1;

        State.StateChanged();


    }

    protected override async Task OnParametersSetAsync()
    {

        // Trimmed length is checked, so " a " counts as one character and clears the results
        // without a request.
        var isInvalidPhrase = string.IsNullOrEmpty(Phrase) || Phrase.Trim().Length < 2;

        if (!isInvalidPhrase)
        {

            // On the same page only a new filter or sort order causes a request. Any other
            // parameter update keeps the current results.
            if (CurrentPage == SearchCriteria!.Page)
            {
                if (SearchCriteria.NewFilter || SearchCriteria.NewOrder)
                {
                    if (SearchCriteria.NewFilter)
                    {
                        Results = null!;
                        // CurrentPage already equals the criteria page in this branch, so only the
                        // cleared Results has an effect.
                        CurrentPage = SearchCriteria.Page;
                    }
                    await GetSearchResults();
                }
            }
            else
            {
                await GetSearchResults();
            }


        }
        else
        {
            Results = new List<MNodeDto>();
        }

    }

    private async Task GetSearchResults()
    {

        // LoadingFlag stays true until ResetSearchProcess runs, so a parameter update during a
        // request does not send a second one.
        if (!SearchCriteria!.LoadingFlag)
        {
            try
            {
                SearchCriteria.isLoadingSearch = true;
                //Flag to prevent request twice
                SearchCriteria.LoadingFlag = true;
                SearchCriteria.Processing = true;
                State.StateChanged();
                var criteria = SearchCriteria;

                // With no search token the list is emptied and the page is set to 1 without
                // calling the API.
                if (string.IsNullOrEmpty(SearchCriteria.SearchToken))
                {
                    Nodes = new NodesVM();
                    Nodes.Types = new List<MNodeDto>();
                    CurrentPage = 1;
                    Results = Nodes.Types;
                    ResetSearchProcess();
                    return;
                }

                var phraseEncoded = System.Net.WebUtility.UrlEncode(Phrase);
                // The whole criteria object is serialized with Newtonsoft JSON and URL-encoded
                // into the query string. Category is inserted as is, without encoding.
                var criteriaEncoded = System.Net.WebUtility.UrlEncode(Newtonsoft.Json.JsonConvert.SerializeObject(SearchCriteria));

                Nodes = await this.Http.GetFromJsonAsync<NodesVM>($"api/searchglobal/getsearchresults?phrase={phraseEncoded}&category={Category}&criteria={criteriaEncoded}");
                Results = Nodes.Types;
                // Page and counts are written back to the criteria so the parent sees the totals
                // for paging.
                CurrentPage = SearchCriteria.Page;
                SearchCriteria.CurrentPageItems = Results.Count;
                SearchCriteria.TotalItems = Nodes.TotalItems;
                ResetSearchProcess();
                State.StateChanged();
                this._showInitialAlert = true;
            }
            catch (Microsoft.AspNetCore.Components.WebAssembly.Authentication.AccessTokenNotAvailableException exception)
            {
                // Sends the user to sign in when no access token can be obtained.
                exception.Redirect();
            }
            catch (Exception)
            {
                // A failed search counts as done for this page, so the state change below does
                // not start it again at once.
                CurrentPage = SearchCriteria.Page;
                ResetSearchProcess();
                State.StateChanged();
            }
        }
    }

    private void ResetSearchProcess()
    {
        SearchCriteria!.NewFilter = false;
        SearchCriteria.NewOrder = false;
        //Flag to next click force to request a new search
        SearchCriteria.LoadingFlag = false;
        SearchCriteria.isLoadingSearch = false;
        SearchCriteria.Processing = false;
    }

    private void SelectNode(MNodeDto node)
    {
        State?.SetCurrentNode(node);
        var type = node.TypeKey;
        // UrlEncode returns null for a null phrase, so the route gets an empty segment instead.
        var phrase = System.Net.WebUtility.UrlEncode(Phrase) ?? "";

        Navigation.NavigateTo($"/searchresults/category/{this.Category}/terms/{phrase}/types/{type}/{node.Oid}");

    }

    [Obsolete]
    private void EnsureValidPhrase()
    {
        var phraseClean = Regex.Replace(SearchCriteria!.SearchToken!, _coCharactersInvalids, string.Empty);
        SearchCriteria.SearchToken = phraseClean;
        Phrase = phraseClean;


    }

    protected void SetFocus(string idElement)
    {
        // The JS call is not awaited, so focus may be set after this method returns.
        this.JS?.InvokeVoidAsync("generics.focusHeader", idElement);
    }

    public void Enter(KeyboardEventArgs e, MNodeDto node)
    {
        // Both the main Enter key and the keypad Enter key open the node.
        if (e.Code == "Enter" || e.Code == "NumpadEnter")
        {
            SelectNode(node);
        }


    }
    #endregion
}
