/*
 * Resets the shared search criteria from the route's search phrase and category whenever
 * parameters are set, then announces the change through the injected state. The component
 * subscribes its re-render to the state's change event at initialization and removes that
 * subscription in Dispose.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Metis.WebUI.Shared.Common;
using SharedUI.Helpers;
using SharedUI.Localization;

namespace SharedUI.Shared.SearchGlobal
{
    public partial class SearchByParameterLayout
    {
        NodesCriteriaDto NodesCriteria { get; set; } = new NodesCriteriaDto();

        [Inject]
        private MMAppState State { get; set; }

        [Inject]
        IStringLocalizer<Resources> Localizer { get; set; } = null!;

        [Parameter]
        public string SearchParameter { get; set; }
        [Parameter]
        public string SearchCategory { get; set; }

        protected override Task OnInitializedAsync()
        {
            State.ChangeState += StateHasChanged;
            return base.OnInitializedAsync();
        }

        protected override void OnParametersSet()
        {
            // Runs on every parameter change, so a new phrase or category restarts at page 1 with
            // zeroed counts and NewFilter set.
            State.SearchCriteria.Page = 1;
            State.SearchCriteria.SearchToken = SearchParameter;
            State.SearchCriteria.FilterBy = SearchCategory;
            State.SearchCriteria.CurrentPageItems = 0;
            State.SearchCriteria.TotalItems = 0;
            State.SearchCriteria.NewFilter = true;
            State.StateChanged();
        }

        private void SetCriteriaHandler(NodesCriteriaDto criteriaInfo)
        {

        }

        private void PagerHandler(PagerDto pagerInfo)
        {

        }

        public void Dispose()
        {
            // Removes the handler added in OnInitializedAsync so the shared state stops holding
            // and re-rendering this component.
            State.ChangeState -= StateHasChanged;
        }
    }
}
