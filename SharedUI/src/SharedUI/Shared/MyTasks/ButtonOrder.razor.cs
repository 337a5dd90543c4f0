/*
 * Renders a sortable column header button that cycles its arrow icon and direction on each click
 * and reports the column and direction to the parent through SetOrder. A click runs ChangeIcon,
 * which picks the next state from the current icon and the parent's OrderDirection, then Order,
 * which copies Title and Direction into the shared Ordering object and raises the callback. When
 * the parent's ColOrderSelected differs from the column this button last reported, OnParametersSet
 * resets it to the unordered icon.
 */
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;

namespace SharedUI.Shared.MyTasks
{
    public partial class ButtonOrder:ComponentBase
    {
        [Inject] private IStringLocalizer<Resources> Localizer { get; set; }
        protected override void OnInitialized()
        {
            // Every header starts unordered; the icon class and the direction string always change
            // together through OrderAsc, OrderDesc and OrderNone.
            TypeOrder = _noOrder;
            Direction = "none";
            base.OnInitialized();
        }

        [Parameter] public EventCallback<OrderBy> SetOrder { get; set; }
        [Parameter] public string Title { get; set; }
        public string TypeOrder { get; set; }
        public string Direction { get; set; }
        [Parameter] public string ColOrderSelected { get; set; }
        [Parameter] public string OrderDirection { get; set; }
        public OrderBy Ordering { get; set; } = new OrderBy();
        /// <summary>
        /// Font Awesome icon classes; TypeOrder holds one of these three, and ChangeIcon compares
        /// against them to tell the current state.
        /// </summary>
        private readonly string? _decs = "fa-arrow-down";
        private readonly string? _acs =  "fa-arrow-up";
        private readonly string? _noOrder = "fa-arrow-down-up-across-line";
        private void OnClic()
        {
            ChangeIcon();
            Order();
        }
        protected override void OnParametersSet()
        {
            // Ordering.Column is set only by Order, so a header that was never clicked, or whose
            // column is no longer the selected one, falls back to the unordered state.
            if(Ordering.Column != ColOrderSelected)
            {
                TypeOrder = _noOrder;
                Direction = "none";
            }
        }
        private void Order()
        {
            Ordering.Column = Title;
            Ordering.Direction = Direction;
            // The callback is not awaited, so the click handler returns before the parent finishes
            // handling the new order.
            SetOrder.InvokeAsync(Ordering);
        }
        private void ChangeIcon()
        {
            // From unordered, "desc" gives descending and anything else gives ascending; from
            // ascending, "desc" gives none, "asc" gives descending, an empty direction gives
            // descending and any other value leaves the state unchanged; from descending, "desc"
            // gives ascending and anything else gives none.
            if (TypeOrder == _noOrder)
            {
                if (ExistsDirection())
                {
                    if (OrderDirection == "desc")
                    {
                        OrderDesc();
                    }
                    else
                    {
                        OrderAsc();
                    }
                } else
                {
                    OrderAsc();
                }
                
            }
            else if (TypeOrder == _acs)
            {
                if (ExistsDirection())
                {
                    if (OrderDirection == "desc")
                    {
                        OrderNone();
                    }
                    else if (OrderDirection == "asc")
                    {
                        OrderDesc();
                    }
                }
                else
                {
                    OrderDesc();
                }
            }
            else if (TypeOrder == _decs)
            {
                if (ExistsDirection())
                {
                    if (OrderDirection == "desc")
                    {
                        OrderAsc();
                    }
                    else
                    {
                        OrderNone();
                    }
                }
                else
                {
                    OrderNone();
                }
                
            }
        }
        private void OrderAsc()
        {
            TypeOrder = _acs;
            Direction = "asc";
        }
        private void OrderNone()
        {
            TypeOrder = _noOrder;
            Direction = "none";
        }
        private void OrderDesc()
        {
            TypeOrder = _decs;
            Direction = "desc";
        }
        private bool ExistsDirection()
        {
            // True for any non-empty OrderDirection, including values other than "asc" and "desc".
            return string.IsNullOrEmpty(OrderDirection)?false:true;
        }
        
    }
}
