/*
 * Renders the dashboard search toolbar, a collapsible navbar that holds a NodeFilter set up for
 * dashboard searches. On initialization it writes default sort and filter values into the
 * CompleteFilter object it received, then reports that object through SetSearchCriteria. Each
 * later filter change from NodeFilter copies the search token and filter into the same object,
 * marks it as a new filter and reports it again. CompleteFilter is changed in place, so a parent
 * that passes in a shared object sees every change without copying.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Metis.WebUI.Shared.Nodes;
using Metis.WebUI.Shared.Common;
using SharedUI.Helpers;
using SharedUI.Shared.Common;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Syncfusion.Blazor;
using Metis.WebUI.Shared.Settings;

namespace SharedUI.Shared.Dashboards
{
    public class DashboardToolbar : ComponentBase
    {
        /// <summary>
        /// Starts false, so the tools container renders expanded. Each click on the toggler flips
        /// the value.
        /// </summary>
        bool IsCollapse = false;

        /// <summary>
        /// Receives the same CompleteFilter instance, once after the defaults are set and again
        /// after each filter change.
        /// </summary>
        [Parameter] public EventCallback<NodesCriteriaDto> SetSearchCriteria { get; set; }
        /// <summary>
        /// Gets or sets the dashboard criteria.
        /// </summary>
        /// <value>The dashboard criteria.</value>
        [Parameter] public NodesCriteriaDto? CompleteFilter { get; set; } = new NodesCriteriaDto();

        /// <summary>
        /// Gets or sets the localizer.
        /// </summary>
        /// <value>The localizer.</value>
        [Inject] Microsoft.Extensions.Localization.IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null;
        /// <summary>
        /// Builds the render tree.
        /// </summary>
        /// <param name="builder">The builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            string titleSearch = Localizer["SearchDashboardReport"];
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "class", "navbar navbar-expand-lg");
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "navbar-toggler");
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "data-toggle", "collapse");
            builder.AddAttribute(6, "data-target", "#dashboard-tools-container");
            builder.AddAttribute(7, "aria-controls", "dashboard-tools-container");
            builder.AddAttribute(8, "aria-expanded", "false");
            builder.AddAttribute(9, "aria-label", "Toggle navigation");
            // Clicks run OnCollapse through an EventCallback. The callback also re-renders this
            // component, so the container class follows the new IsCollapse value.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCollapse));
            builder.AddMarkupContent(11, "<i class=\"fa-solid fa-bars\"></i>");
            builder.CloseElement();
            builder.OpenElement(13, "div");
            // Gives "collapse navbar-collapse" when collapsed and " navbar-collapse" otherwise.
            builder.AddAttribute(14, "class", (IsCollapse ? "collapse" : "") + " navbar-collapse");
            builder.AddAttribute(15, "id", "dashboard-tools-container");
            builder.OpenElement(16, "ul");
            builder.AddAttribute(17, "class", "navbar-nav mr-auto mt-2 mt-lg-0");
            builder.OpenElement(18, "li");
            builder.OpenComponent<NodeFilter>(19);
            // NodeFilter reports its criteria here, and only its search token and filter value are
            // taken over.
            builder.AddAttribute(20, "Filtering", EventCallback.Factory.Create<NodesCriteriaDto>(this, OnFilteringHandler));
            builder.AddAttribute(21, "FilterByCategory", false);
            builder.AddAttribute(22, "TitleSearch", titleSearch);
            builder.AddAttribute(23, "EnableSearch", true);
            builder.AddAttribute(24, "FilterByDashboard", true);
            builder.AddAttribute(25, "Section", "Dashboard");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        /// <summary>
        /// Toggles the collapsed state of the toolbar.
        /// </summary>
        private void OnCollapse()
        {
            IsCollapse = !IsCollapse;
        }
        protected override async Task OnInitializedAsync()
        {
            // The defaults order by last update, newest first, across all items. They overwrite
            // whatever the parent set before the first report.
            CompleteFilter.OrderBy.Column = "Last Update";
            CompleteFilter.OrderBy.Direction = "desc";
            CompleteFilter.FilterBy = "All Items";

            // Awaited, so the parent handles the defaults before initialization completes.
            await SetSearchCriteria.InvokeAsync(CompleteFilter);

        }
        /// <summary>
        /// Called when [filtering handler].
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        private void OnFilteringHandler(NodesCriteriaDto criteria)
        {
            CompleteFilter.SearchToken = criteria.SearchToken;
            CompleteFilter.FilterBy = criteria.FilterBy;
            // Flags the criteria as coming from a filter change. The defaults sent at
            // initialization leave this flag as it was.
            CompleteFilter.NewFilter = true;
            // This call is not awaited, so the handler returns before the parent has processed the
            // criteria.
            SetSearchCriteria.InvokeAsync(CompleteFilter);
        }


    }
}
