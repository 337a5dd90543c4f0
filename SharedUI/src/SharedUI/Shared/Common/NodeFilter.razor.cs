/*
 * Builds search and filter criteria for a node list and reports each change to the parent through
 * the Filtering callback. On startup it loads category or report-type titles from the API into
 * datasource, the option list offered for filtering. The selection, search, clear and
 * nested-filter handlers all edit the one shared Criteria, restart it at page 1 and raise
 * Filtering. The value a handler does not edit is read back from the app-state criteria matching
 * Section.
 */
using Metis.WebUI.Shared.Categories;
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using SharedUI.Helpers;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;


using Metis.WebUI.Shared.Dashboard;

namespace SharedUI.Shared.Common
{
    public partial class NodeFilter: ComponentBase
    {
        [Inject] private HttpClient Http { get; set; } = null!;
        [Inject]MMAppState State { get; set; } = null! ;
        [Parameter] public EventCallback<NodesCriteriaDto> Filtering { get; set; } 
        [Parameter] public string Section { get; set; } = string.Empty;

        [Parameter] public bool FilterByCategory { get; set; }

        [Parameter] public bool FilterByDashboard { get; set; }

        [Parameter] public bool EnableSearch { get; set; }

        [Parameter] public string TitleSearch { get; set; }
        public string LabelFilter { get; set; }

        protected override async Task OnInitializedAsync()
        {
            LabelFilter = "FilterBy";
            // When both flags are set, report types load second and replace the category options
            // in datasource.
            if (FilterByCategory)
            {
               await Load();
            }
            if (FilterByDashboard)
            {
                await LoadTypesReports();
            }
        }

        private CategoryVM CategoryVm { get; set; } = new CategoryVM();

        private DashboardsReportsVM _dashboardsReportsVM { get; set; } = new DashboardsReportsVM();
        
        NodesCriteriaDto Criteria { get; set; } = new NodesCriteriaDto();
        /// <summary>
        /// Title-to-title map of filter options; null until a load succeeds.
        /// </summary>
        IDictionary<string, string>? datasource { get; set; } = null;
        [Inject] private IStringLocalizer<Resources> Localizer { get; set; } = null!;
        
        private async Task Load()
        {
            try
            {
                CategoryVm = await Http.GetFromJsonAsync<CategoryVM>("api/Category");

                if (CategoryVm.Categories != null)
                {
                    // ToDictionary throws on duplicate or null titles, and only token errors are
                    // caught, so such an exception leaves Load.
                    datasource = CategoryVm.Categories.ToDictionary(g => g.Title, g => g.Title);

                    // Preselects the first option only when no filter was chosen yet, then
                    // announces it so the parent's first query is already filtered.
                    if (string.IsNullOrEmpty(Criteria.FilterBy) && datasource.Count > 0) Criteria.FilterBy = datasource.ElementAt(0).Value;
                    Filtering.InvokeAsync(Criteria);
                }
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Redirect sends the user to sign in when no access token can be obtained.
                exception.Redirect();
            }
        }

        private async Task LoadTypesReports()
        {
            try
            {
                _dashboardsReportsVM = await Http.GetFromJsonAsync<DashboardsReportsVM>("api/TypeReport");

                if (_dashboardsReportsVM.TypeReportDtos != null )
                {
                    datasource = _dashboardsReportsVM.TypeReportDtos.ToDictionary(g => g.Title, g => g.Title);
                }
            }
            catch (AccessTokenNotAvailableException exception)
            {
                exception.Redirect();
            }
        }

        private void elementCollector(string _element)
        {
            // A new filter changes the result set, so paging restarts at 1; the search token is
            // kept from the section's stored criteria.
            Criteria.Page = 1;
            Criteria.FilterBy = _element;

            Criteria.SearchToken = GetSearchToken();

            Filtering.InvokeAsync(Criteria);
        }

        private void clickfind(string _searchToken)
        {
            Criteria.Page = 1;
            // Typed text is cleaned, while the filter comes from the stored criteria for this
            // section.
            Criteria.SearchToken = SearchTokenFormated(_searchToken);

            Criteria.FilterBy = GetFilterBy();

            Filtering.InvokeAsync(Criteria);
        }

        private void clickclear(string _searchToken)
        {
            Criteria.Page = 1;
            // Unlike clickfind, the token is passed on without cleaning.
            Criteria.SearchToken = _searchToken;

            Filtering.InvokeAsync(Criteria);
        }

        private void FilterHandler(NodesCriteriaDto criteria)
        {
            // Only the incoming search token is copied; the incoming filter and page are ignored.
            Criteria.Page = 1;
            Criteria.SearchToken = criteria.SearchToken;

            Filtering.InvokeAsync(Criteria);
        }

        private string GetFilterBy()
        {
            // Section picks which app-state criteria to read: MyTask, ExploreDatabase or
            // Dashboard; any other value yields an empty string.
            if (Section == "MyTask")
                return State.TasksCriteria.FilterBy;
            else if (Section == "ExploreDatabase")
                return State.NodesCriteria.FilterBy;
            else if (Section == "Dashboard")
                return State.DashboardCriteria.FilterBy;
            else
                return string.Empty;
        }
        
        private string GetSearchToken()
        {
            if (Section == "MyTask")
                return State.TasksCriteria.SearchToken;
            else if (Section == "ExploreDatabase")
                return State.NodesCriteria.SearchToken;
            else if (Section == "Dashboard")
                return State.DashboardCriteria.SearchToken;
            else
                return string.Empty;
        }
        /// <summary>
        /// Regex character class of punctuation to strip; inside it ",-." is a range covering
        /// comma, hyphen and period.
        /// </summary>
        private const string _coCharactersInvalids = "[!\"#$%&'()*+,-.:;<=>¿?@^_`{|}~]"; 
        private string SearchTokenFormated(string searchToken)
        {
            // For "  hello, world! " trimming gives "hello, world!" and the replacements drop ","
            // and "!", leaving "hello world".
            var search = searchToken.Trim();

            //Replace characters invalids
            search = Regex.Replace(search, _coCharactersInvalids, string.Empty);
            search = search.Replace(",","");

            return search;
        }
    }
}
