/*
 * Passes sort choices to the parent: each ordering received is kept in _orderByInfo and forwarded
 * unchanged through the Ordering callback.
 */
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;

namespace SharedUI.Shared.Common
{
    public partial class NodesOrder: ComponentBase
    {
        [Inject] private IStringLocalizer<Resources> Localizer { get; set; } = null!;
        [Parameter]public EventCallback<OrderBy> Ordering { get; set; }
        [Parameter]public string View { get; set; }
        /// <summary>
        /// Holds the latest ordering received; starts as a default OrderBy.
        /// </summary>
        OrderBy _orderByInfo = new();
        private void OnOrderByHandler(OrderBy orderByInfo)
        {
            _orderByInfo = orderByInfo;
            Ordering.InvokeAsync(orderByInfo);
        }
        
    }
}
