/*
 * Drives the search results toolbar: it pushes the parent's initial ordering into the search
 * criteria on start and forwards each column order change back through SetSearchCriteria.
 * CriteriaDto is modified in place before each callback, so the parent receives the same instance
 * it supplied. It also toggles a collapsed state and re-renders on MMAppState changes until
 * disposed.
 */
using Microsoft.AspNetCore.Components;
using Metis.WebUI.Shared.Common;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;
using SharedUI.Helpers;

namespace SharedUI.Shared.SearchGlobal
{
    public  partial class ToolBarSearchResults:ComponentBase, IDisposable
    {
        [Inject] private MMAppState  State { get; set; }  
        [Parameter] public NodesCriteriaDto CriteriaDto { get; set; }
        [Parameter] public  EventCallback<NodesCriteriaDto> SetSearchCriteria{ get; set; } 
        [Parameter] public  string OrderByColumn{ get; set; } 
        [Parameter] public  string OrderByDirection{ get; set; } 
        /// <summary>
        /// Flipped by OnCollapse; starts expanded.
        /// </summary>
        private bool IsCollapse = false;
        private void OnCollapse()
        {
            IsCollapse = !IsCollapse;
        }
   
        public NodesCriteriaDto CompleteFilter { get; set; } = new NodesCriteriaDto();
        [Inject] private IStringLocalizer<Resources> Localizer { get; set; }
        protected async override Task OnInitializedAsync() 
        {            
            State.ChangeState += StateHasChanged;
            // Seeds the criteria with the initial column and direction before the first callback;
            // CriteriaDto and its OrderBy must be non-null here.
            CriteriaDto.OrderBy.Column = OrderByColumn;
            CriteriaDto.OrderBy.Direction = OrderByDirection;
            await SetSearchCriteria.InvokeAsync(CriteriaDto);
        }

        private async Task OnOrderByHandlerAsync(OrderBy orderByInfo)
        {
            CriteriaDto.OrderBy.Column = orderByInfo.Column;
            CriteriaDto.OrderBy.Direction = orderByInfo.Direction;
            // Marks the criteria as coming from a column order change; the initial callback in
            // OnInitializedAsync does not set this flag.
            CriteriaDto.NewOrder = true;
            await SetSearchCriteria.InvokeAsync(CriteriaDto);
        }
        public void Dispose()
        {
            State.ChangeState -= StateHasChanged;
        }
    }
}
