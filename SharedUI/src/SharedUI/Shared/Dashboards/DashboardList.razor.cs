/*
 * Shows the dashboards and reports that match the parent's criteria as a grid of cards, and each
 * card opens its item in a new tab. LoadAsync serializes DashboardCriteria into the query string
 * of api/dashboard and stores the returned list. It then writes the page item count and the total
 * into both the injected app state and the criteria object. BuildRenderTree picks one of three
 * views: a loading placeholder while showLoader is set, one MMCardGeneric per dashboard, or a
 * no-information message when the list is null or empty. Loading runs on initialization and again
 * each time parameters are set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SharedUI.Helpers;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.Utilities;
using Syncfusion.Blazor.Buttons;
using System.Net.Http.Json;
using Syncfusion.Blazor.Grids;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using Metis.WebUI.Shared.Dashboard;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Metis.WebUI.Shared.Common;
using Metis.WebUI.Shared.Settings;

namespace SharedUI.Shared.Dashboards
{
    public class DashboardList : ComponentBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether [show loader].
        /// </summary>
        /// <value><c>true</c> if [show loader]; otherwise, <c>false</c>.</value>
        private bool showLoader = true;
        /// <summary>
        /// The additional parameters of the current card.
        /// </summary>
        private IDictionary<string, object> _parameters;
        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        [Inject] MMAppState? State { get; set; }
        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>The model.</value>
        public DashboardVM Model { get; set; } = new DashboardVM();
        /// <summary>
        /// Holds the Dashboards list from the last response. It can become null when the response
        /// or its list is null, so BuildRenderTree checks for null before drawing cards.
        /// </summary>
        private List<DashboardDto> _dashboardDtos = new List<DashboardDto>();
        /// <summary>
        /// Gets or sets the criteria dto.
        /// </summary>
        /// <value>The criteria dto.</value>
        [Parameter][EditorRequired] public NodesCriteriaDto? DashboardCriteria { get; set; } = null;
        /// <summary>
        /// Gets or sets the HTTP client.
        /// </summary>
        /// <value>The HTTP client.</value>
        [Inject] HttpClient? HttpClient { get; set; }

        /// <summary>
        /// Gets or sets the localizer.
        /// </summary>
        /// <value>The localizer.</value>
        [Inject] Microsoft.Extensions.Localization.IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null;
        /// <summary>
        /// Gets or sets the navigation manager.
        /// </summary>
        /// <value>The navigation manager.</value>
        [Inject] NavigationManager Navigation { get; set; }
        /// <summary>
        /// Builds the render tree.
        /// </summary>
        /// <param name="builder">The builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The outer column wraps a single row. Every branch below adds its content inside that
            // row, and the two CloseElement calls at the end close both.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");
            if (showLoader)
            {
                builder.OpenComponent<MMSmallCardLoading>(4);
                builder.CloseComponent();
            }
            else if (_dashboardDtos != null && _dashboardDtos.Count > 0)
            {
                // Zero-based counter, used only to build the one-based position in each card's
                // aria-label.
                int index = 0;
                foreach (var dashboard in _dashboardDtos)
                {
                    // For example, a report named Sales that is the first of three items gets the
                    // label "Sales type report item 1 of 3, open in a new tab".
                    string label = $"{dashboard.Name} type {dashboard.Type} item {index + 1} of {_dashboardDtos.Count}, open in a new tab";
                    // Each card gets a new dictionary, so each MMCardGeneric keeps its own
                    // attributes even though the field is overwritten on the next pass.
                    _parameters = new Dictionary<string, object>();
                    _parameters.Add("aria-label", label);
                    _parameters.Add("role", "presentation");
                    _parameters.Add("style", "height:18rem");
                    // The lambda captures the loop variable dashboard. foreach gives a fresh
                    // variable on each pass, so each card body renders its own item when
                    // MMCardGeneric invokes the fragment later.
                    RenderFragment cardBody = body =>
                    {
                        body.OpenElement(11, "div");
                        body.AddAttribute(12, "class", "row");
                        body.OpenElement(13, "div");
                        body.AddAttribute(14, "class", "col-6");
                        body.OpenElement(15, "div");
                        body.AddAttribute(16, "class", "d-flex");
                        body.AddAttribute(17, "aria-hidden", "true");
                        body.OpenElement(18, "div");
                        body.AddAttribute(19, "class", "mm-icon-dashboard-card-container");
                        // The icon check ignores case. "Dashboard" or "DASHBOARD" gets the
                        // material dashboard icon, "report" in any case gets the chart icon, and
                        // any other type leaves the icon container empty.
                        if (dashboard.Type.ToLower().Equals("dashboard"))
                        {
                            body.OpenElement(20, "i");
                            body.AddAttribute(21, "class", "material-symbols-outlined mm-icon-dashboard-card");
                            body.AddContent(22, "dashboard");
                            body.CloseElement();
                        }
                        else if (dashboard.Type.ToLower().Equals("report"))
                        {
                            body.AddMarkupContent(23, "<i class=\"mm-icon-dashboard-card fa-solid fa-chart-simple fa-2xl\"></i>");
                        }
                        // These four closes end the icon container, the d-flex wrapper, the col-6
                        // column and the first row, in that order.
                        body.CloseElement();
                        body.CloseElement();
                        body.CloseElement();
                        body.CloseElement();
                        body.OpenElement(25, "div");
                        body.AddAttribute(26, "class", "row");
                        body.AddAttribute(27, "style", "font-weight:bold;height:3rem");
                        body.OpenElement(28, "div");
                        body.AddAttribute(29, "class", "col-12");
                        body.AddAttribute(30, "aria-label", dashboard.Name);
                        body.AddContent(31, dashboard.Name);
                        body.CloseElement();
                        body.CloseElement();
                        // The description row is hidden from screen readers, since the card's
                        // aria-label already names the item.
                        body.OpenElement(33, "div");
                        body.AddAttribute(34, "class", "row");
                        body.AddAttribute(35, "aria-hidden", "true");
                        body.AddAttribute(36, "style", "height:2rem;");
                        body.OpenElement(37, "span");
                        body.AddContent(38, dashboard.Description);
                        body.CloseElement();
                        body.CloseElement();
                    };
                    builder.OpenComponent<MMCardGeneric>(5);
                    builder.AddAttribute(6, "CardContainerCssClass", "col-md-6 mm-card-dashboard");
                    builder.AddAttribute(7, "AdditionalParameters", _parameters);
                    // Link returns an empty string for types other than the exact lowercase values
                    // it checks, so such cards get no target path.
                    builder.AddAttribute(8, "Link", Link(dashboard));
                    builder.AddAttribute(9, "OpenLinkInNewTab", true);
                    builder.AddAttribute(10, "CardBody", cardBody);
                    builder.CloseComponent();
                    index++;
                }
            }
            else
            {
                // Shown when loading has finished and the list is null or empty.
                builder.OpenComponent<NoInformationMessage>(39);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        /// <summary>
        /// Called when parameters are set.
        /// </summary>
        /// <returns>Task.</returns>
        protected override async Task OnParametersSetAsync()
        {
            

            // The flag is set before the await, so the render Blazor performs while the request is
            // pending shows the placeholder. It is cleared only after LoadAsync returns.
            showLoader = true;
            await LoadAsync();
            showLoader = false;
        }
        /// <summary>
        /// Called when [initialized asynchronous].
        /// </summary>
        /// <returns>Task.</returns>
        protected override async Task OnInitializedAsync()
        {
            // Runs once before the first OnParametersSetAsync, which loads again. This call does
            // not touch showLoader, which starts as true.
            await LoadAsync();
        }
        /// <summary>
        /// Loads the asynchronous.
        /// </summary>
        /// <exception cref="Microsoft.AspNetCore.Components.WebAssembly.Authentication.AccessTokenNotAvailableException">exception.Redirect();</exception>
        private async Task LoadAsync()
        {
            try
            {
                // A null criteria serializes as the JSON text null, which is still escaped and
                // sent.
                string? query = JsonConvert.SerializeObject(DashboardCriteria);
                // EscapeDataString percent-encodes braces, quotes and other reserved characters,
                // so the JSON arrives as a single query value.
                string uri = "api/dashboard/?criteria=" + Uri.EscapeDataString(query);
                Model = await HttpClient?.GetFromJsonAsync<DashboardVM>(uri);
                _dashboardDtos = Model?.Dashboards;
                // The counts go to both the shared state and the criteria parameter. Components
                // that read either one then see the size of the current page and the overall
                // total.
                State.DashboardCriteria.CurrentPageItems = _dashboardDtos.Count;
                State.DashboardCriteria.TotalItems = Model.TotalItems;
                DashboardCriteria.CurrentPageItems = _dashboardDtos.Count;
                DashboardCriteria.TotalItems = Model.TotalItems;
                State.StateChanged();
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Only a missing access token is handled here: Redirect sends the user to sign in.
                // Other exceptions propagate to the caller.
                exception.Redirect();
            }
        }
        /// <summary>
        /// Builds the link of the specified dashboard or report.
        /// </summary>
        /// <param name="DashboardDto">The dashboard dto.</param>
        /// <returns>The link, or an empty string for other types.</returns>
        private string Link(DashboardDto DashboardDto)
        {
            // The comparison is exact and case-sensitive. Type "dashboard" with key 7 gives
            // "/dashboards/dashboard/7", "report" gives the matching report path, and any other
            // value leaves the empty string.
            string link = "";
            if (DashboardDto.Type.Equals("dashboard"))
                link = "/dashboards/dashboard/" + DashboardDto.Key;
            else if (DashboardDto.Type.Equals("report"))
                link = "/dashboards/report/" + DashboardDto.Key;

            return link;

        }
    }
}
