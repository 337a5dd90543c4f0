/*
 * Renders a toolbar with a collapse toggle, a NodeFilter and a NodesOrder child, and turns their
 * events into updates of the shared CriteriaDto object. Each handler writes the changed fields
 * into CriteriaDto in place, sets a flag that marks what changed, and hands the same instance to
 * the parent through SetSearchCriteria. On initialization the OrderByColumn and OrderByDirection
 * parameters are copied into CriteriaDto.OrderBy and the parent is notified once. The component
 * re-renders whenever MMAppState raises ChangeState; Dispose removes that subscription.
 */
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Common;
using System;
using System.Threading.Tasks;

namespace SharedUI.Shared.ExploreDatabase
{
    public class MMToolBarNodes : ComponentBase, IDisposable
    {
        [Inject]
        IStringLocalizer<Resources> Localizer { get; set; } = null;

        [Inject]
        MMAppState State { get; set; }

        [Parameter]
        public NodesCriteriaDto CriteriaDto { get; set; }

        public NodesCriteriaDto CompleteFilter { get; set; } = new();

        [Parameter]
        public EventCallback<NodesCriteriaDto> SetSearchCriteria { get; set; }

        [Parameter]
        public string OrderByColumn { get; set; }

        [Parameter]
        public string OrderByDirection { get; set; }

        private bool IsCollapse = false;

        private void OnCollapse()
        {
            IsCollapse = !IsCollapse;
        }
        protected override async Task OnInitializedAsync()
        {
            // Any State.StateChanged call re-renders this toolbar; Dispose removes the handler so
            // the state object stops calling into a disposed component.
            State.ChangeState += StateHasChanged;
            // CriteriaDto and its OrderBy must already be non-null here. The object is changed in
            // place, so every holder of the same instance sees the initial order.
            CriteriaDto.OrderBy.Column = OrderByColumn;
            CriteriaDto.OrderBy.Direction = OrderByDirection;

            // Awaited, so initialization finishes only after the parent has handled the initial
            // criteria.
            await SetSearchCriteria.InvokeAsync(CriteriaDto);
        }
        private void OnOrderByHandler(OrderBy orderByInfo)
        {
            // Copies the fields instead of replacing OrderBy, so the parent's criteria object and
            // its OrderBy instance stay the same references.
            CriteriaDto.OrderBy.Column = orderByInfo.Column;
            CriteriaDto.OrderBy.Direction = orderByInfo.Direction;
            // NewOrder tells the receiver that this update came from a change of order.
            CriteriaDto.NewOrder = true;
            // The returned task is not awaited, so this handler returns before the parent's
            // callback has finished.
            SetSearchCriteria.InvokeAsync(CriteriaDto);
        }

        void OnFilteringHandler(NodesCriteriaDto criteria)
        {
            // Only Page and SearchToken are taken from the filter's criteria; its other fields are
            // ignored.
            CriteriaDto.Page = criteria.Page;
            CriteriaDto.SearchToken = criteria.SearchToken;
            // NewFilter marks this update as a filter change, as NewOrder does for ordering.
            CriteriaDto.NewFilter = true;
            SetSearchCriteria.InvokeAsync(CriteriaDto);
        }
        public void Dispose()
        {
            State.ChangeState -= StateHasChanged;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed constants so Blazor's diffing can match elements between
            // renders; they must not be computed at run time.
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "class", "navbar navbar-expand-lg");

            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "navbar-toggler");
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "data-toggle", "collapse");
            builder.AddAttribute(6, "data-target", "#nodes-tools-container");
            builder.AddAttribute(7, "aria-controls", "nodes-tools-container");
            builder.AddAttribute(8, "aria-expanded", "false");
            builder.AddAttribute(9, "aria-label", "Toggle navigation");
            // The callback is created with this component as receiver, so Blazor re-renders the
            // toolbar after the click and the new IsCollapse value is applied.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCollapse));
            builder.AddMarkupContent(11, "<i class=\"fa-solid fa-bars\"></i>");
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n\r\n    ");

            builder.OpenElement(13, "div");
            // With IsCollapse true the class is "collapse navbar-collapse"; with false it is "
            // navbar-collapse". The first click after load therefore adds "collapse".
            builder.AddAttribute(14, "class", (IsCollapse ? "collapse" : "") + " navbar-collapse");
            builder.AddAttribute(15, "id", "nodes-tools-container");

            builder.OpenElement(16, "ul");
            builder.AddAttribute(17, "class", "navbar-nav mr-auto mt-2 mt-lg-0");
            builder.OpenElement(18, "li");
            builder.OpenComponent<NodeFilter>(19);
            builder.AddAttribute(20, "Filtering", EventCallback.Factory.Create<NodesCriteriaDto>(this, OnFilteringHandler));
            builder.AddAttribute(21, "FilterByCategory", false);
            builder.AddAttribute(22, "FilterByDashboard", false);
            builder.AddAttribute(23, "TitleSearch", (string)Localizer["SearchItems"]);
            builder.AddAttribute(24, "EnableSearch", true);
            builder.AddAttribute(25, "Section", "ExploreDatabase");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(26, "\r\n\r\n        ");

            builder.OpenElement(27, "div");
            // The ordering control reports an OrderBy whose column and direction are copied into
            // CriteriaDto by OnOrderByHandler.
            builder.OpenComponent<NodesOrder>(28);
            builder.AddAttribute(29, "Ordering", EventCallback.Factory.Create<OrderBy>(this, OnOrderByHandler));
            builder.AddAttribute(30, "View", "Explorer");
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
