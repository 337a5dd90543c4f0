/*
 * Lays out the dashboards page as a card: the toolbar in the header, the dashboard list in the
 * body and a paginator in the footer. All three receive the same State.DashboardCriteria object,
 * so changes the toolbar makes in place reach the list and the paginator. When the toolbar reports
 * criteria through SetCriteriaHandler, this component re-renders. It then passes the criteria
 * object to DashboardList again, and DashboardList reloads in OnParametersSetAsync.
 */
using Microsoft.Extensions.Localization;
using Metis.WebUI.Shared.Common;
using SharedUI.Helpers;
using SharedUI.Shared.Common.Utilities;
using Syncfusion.Blazor.Buttons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Net.Http.Json;
using Metis.WebUI.Shared.Nodes;
using Metis.WebUI.Shared.Dashboard;
using Metis.WebUI.Shared.Settings;

namespace SharedUI.Shared.Dashboards
{
    public class Dashboards : ComponentBase
    {
        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        [Inject] MMAppState State { get; set; }
        private List<DashboardDto> _selectedDashboards { get; set; } = new List<DashboardDto>();
        /// <summary>
        /// Builds the render tree.
        /// </summary>
        /// <param name="builder">The builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container-fluid");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-header p-0");
            builder.OpenComponent<DashboardToolbar>(6);
            builder.AddAttribute(7, "SetSearchCriteria", EventCallback.Factory.Create<NodesCriteriaDto>(this, SetCriteriaHandler));
            // Passes the shared criteria object itself, which the toolbar fills with its defaults
            // and filter values.
            builder.AddAttribute(8, "CompleteFilter", State.DashboardCriteria);
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "card-body table-responsive p-3");
            builder.OpenComponent<DashboardList>(12);
            // This is the same instance the toolbar holds, so DashboardList queries with whatever
            // the toolbar last wrote.
            builder.AddAttribute(13, "DashboardCriteria", State.DashboardCriteria);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "card-footer clearfix p-0");
            builder.OpenComponent<MMPaginator>(17);
            builder.AddAttribute(18, "SelectPage", EventCallback.Factory.Create<PagerDto>(this, PagerHandler));
            builder.AddAttribute(19, "ItemsCount", 6);
            // The paginator also reads the shared criteria, including the page item count and
            // total that DashboardList writes after each load.
            builder.AddAttribute(20, "CriteriaDto", State.DashboardCriteria);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        private void SetCriteriaHandler(NodesCriteriaDto criteriaInfo)
        {
            // When the toolbar was given State.DashboardCriteria, the incoming object is that same
            // instance, so this assignment leaves the value unchanged. The handler's effect is the
            // re-render that the EventCallback triggers afterwards.
            State.DashboardCriteria.FilterBy = criteriaInfo.FilterBy;
        }
        /// <summary>
        /// Pagers the handler.
        /// </summary>
        /// <param name="pagerInfo">The pager information.</param>
        private void PagerHandler(PagerDto pagerInfo)
        {
        }
        private void GetSelectedDashboard(List<DashboardDto> dashboards)
        {
            _selectedDashboards = dashboards;
        }
    }
}
