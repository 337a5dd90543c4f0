/*
 * Renders a collapsible navbar that holds a task filter and an ordering control, and keeps one
 * shared search-criteria object in step with both. On start it subscribes to the shared state's
 * change event so outside changes re-render it. It then sets the default sort to "Last Update"
 * descending and hands the criteria to the parent through SetSearchCriteria. The filter and order
 * handlers change that same CriteriaDto in place, flag what changed, and pass it back up. Dispose
 * removes the subscription.
 */
using System;
using System.Threading.Tasks;
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedUI.Shared.Common;

namespace SharedUI.Shared.MyTasks
{
    public class TasksTools : ComponentBase, IDisposable
    {
        [Inject]
        private SharedUI.Helpers.MMAppState State { get; set; } = null;

        [Inject]
        private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; }=null;

        [Parameter]
        public NodesCriteriaDto CriteriaDto { get; set; }
        [Parameter]
        public EventCallback<NodesCriteriaDto> SetSearchCriteria { get; set; }
        [Parameter]
        public string OrderByColumn { get; set; }
        [Parameter]
        public string OrderByDirection { get; set; }

        /// <summary>
        /// False leaves off the "collapse" class, so the tools container renders expanded until the
        /// toggle button is clicked.
        /// </summary>
        private bool IsCollapse = false;

        private void OnCollapse()
        {
            IsCollapse = !IsCollapse;
        }
        protected override async Task OnInitializedAsync()
        {
            // Paired with the unsubscribe in Dispose; otherwise the state event keeps a delegate
            // to this component after it is removed.
            State.ChangeState += StateHasChanged;
            // CriteriaDto and its OrderBy must already be set by the parent, since both are
            // written here without null checks.
            CriteriaDto.OrderBy.Column = "Last Update";
            CriteriaDto.OrderBy.Direction = "desc";
            await SetSearchCriteria.InvokeAsync(CriteriaDto);
        }

        private void OnOrderByHandler(OrderBy orderByInfo)
        {
            CriteriaDto.OrderBy.Column = orderByInfo.Column;
            CriteriaDto.OrderBy.Direction = orderByInfo.Direction;
            // Unlike filtering, ordering keeps the current page.
            CriteriaDto.NewOrder = true;
            SetSearchCriteria.InvokeAsync(CriteriaDto);
        }
        private void OnFilteringHandler(NodesCriteriaDto criteria)
        {
            // A new filter changes the result set, so paging restarts at page 1; an old page
            // number could fall beyond the filtered results.
            CriteriaDto.Page = 1;
            CriteriaDto.SearchToken = criteria.SearchToken;
            CriteriaDto.FilterBy = criteria.FilterBy;
            CriteriaDto.NewFilter = true;
            SetSearchCriteria.InvokeAsync(CriteriaDto);
        }
        public void Dispose()
        {
            State.ChangeState -= StateHasChanged;
        }

        /// <summary>
        /// The sequence numbers are fixed constants so the renderer can match elements between
        /// renders; keep them stable and unique when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            const string containerId = "mytasks-tools-container";

            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "class", "navbar navbar-expand-lg");

            // toggle button for small screens
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "navbar-toggler");
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "data-toggle", "collapse");
            builder.AddAttribute(6, "data-target", "#" + containerId);
            builder.AddAttribute(7, "aria-controls", containerId);
            builder.AddAttribute(8, "aria-expanded", "false");
            builder.AddAttribute(9, "aria-label", "Toggle navigation");
            // Each click flips IsCollapse. Because the callback is created with this component as
            // receiver, the component re-renders afterwards and the container class is rebuilt.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCollapse));
            builder.AddMarkupContent(11, "<i class=\"fa-solid fa-bars\"></i>");
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n\r\n    ");

            // collapsible tools container
            string collapseClass = IsCollapse ? "collapse" : "";
            builder.OpenElement(13, "div");
            // With IsCollapse true this yields "collapse navbar-collapse"; with false it yields "
            // navbar-collapse".
            builder.AddAttribute(14, "class", collapseClass + " navbar-collapse");
            builder.AddAttribute(15, "id", containerId);

            builder.OpenElement(16, "ul");
            builder.AddAttribute(17, "class", "navbar-nav mr-auto mt-2 mt-lg-0");
            builder.OpenElement(18, "li");
            builder.OpenComponent<NodeFilter>(19);
            builder.AddAttribute(20, "Filtering", EventCallback.Factory.Create<NodesCriteriaDto>(this, OnFilteringHandler));
            builder.AddAttribute(21, "FilterByCategory", true);
            builder.AddAttribute(22, "TitleSearch", (string)Localizer["SearchTasks"]);
            builder.AddAttribute(23, "EnableSearch", true);
            builder.AddAttribute(24, "Section", "MyTask");
            builder.CloseComponent();
            // Closes the li, then the ul.
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(25, "\r\n\r\n        ");

            builder.OpenElement(26, "div");
            builder.OpenComponent<NodesOrder>(27);
            builder.AddAttribute(28, "Ordering", EventCallback.Factory.Create<OrderBy>(this, OnOrderByHandler));
            builder.AddAttribute(29, "View", "MyTasks");
            builder.CloseComponent();
            builder.CloseElement();

            // Closes the tools container div, then the nav, so the ordering div sits inside the
            // collapsible container.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
