/*
 * Applies ordering and filter changes to a shared criteria object and hands it back to the parent
 * through SetSearchCriteria. On initialization it applies the order column and direction given as
 * parameters. Ordering changes raise NewOrder and filtering changes raise NewFilter, which the
 * item list reads to decide whether to refetch.
 */
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using SharedUI.Localization;
using SharedUI.Helpers;
using Microsoft.Extensions.Localization;

namespace SharedUI.Shared.MyItems
{
    public partial class ItemsTools : IDisposable
    {
        [Inject] private MMAppState State { get; set; }

        [Parameter] public NodesCriteriaDto CriteriaDto { get; set; }
        [Parameter] public EventCallback<NodesCriteriaDto> SetSearchCriteria { get; set; }
        [Parameter] public string OrderByColumn { get; set; }
        [Parameter] public string OrderByDirection { get; set; }


        /// <summary>
        /// Only toggled by OnCollapse; it is view state of this component alone.
        /// </summary>
        private bool IsCollapse = false;

        private void OnCollapse()
        {
            IsCollapse = !IsCollapse;
        }

        protected override async Task OnInitializedAsync()
        {
            State.ChangeState += StateHasChanged;
            CriteriaDto.OrderBy.Column = @OrderByColumn;
            CriteriaDto.OrderBy.Direction = OrderByDirection;
            SetSearchCriteria.InvokeAsync(CriteriaDto);
        }

        private void OnOrderByHandler(OrderBy orderByInfo)
        {
            CriteriaDto.OrderBy.Column = orderByInfo.Column;
            CriteriaDto.OrderBy.Direction = orderByInfo.Direction;
            CriteriaDto.NewOrder = true;
            SetSearchCriteria.InvokeAsync(CriteriaDto);
        }

        private void OnFilteringHandler(NodesCriteriaDto criteria)
        {
            // The incoming page is copied as well; NewFilter still forces a fetch when that page
            // equals the one already loaded.
            CriteriaDto.Page = criteria.Page;
            CriteriaDto.SearchToken = criteria.SearchToken;

            CriteriaDto.NewFilter = true;
            SetSearchCriteria.InvokeAsync(CriteriaDto);
        }

        public void Dispose()
        {
            // Removes the handler added on initialization so the state no longer re-renders this
            // disposed component.
            State.ChangeState -= StateHasChanged;
        }
    }
}
