/*
 * Embeds a report in an iframe for a dashboard display key taken from the route.
 * OnInitializedAsync fetches the report service base URL, looks up the dashboard by display key,
 * defaults NodeId and CoNodes to 1 and obtains a one-time key; ShowLoading covers the renders that
 * happen during these awaits. GetReport also sets IsValidReport, and RenderReport shows the iframe
 * only when the display key, that flag and the one-time key are all present; otherwise it shows an
 * information message. After each render with a loaded dashboard, breadcrumb items are added to
 * the shared state.
 */
using Metis.WebUI.Shared.Dashboard;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Metis.WebUI.Shared.Authorization;
using Metis.Domain.Common;
using SharedUI.Helpers;
using Microsoft.JSInterop;
using Metis.WebUI.Shared.Common.Models.Security;
using Metis.WebUI.Shared.Common.Models;
using System.Security.Claims;
using SharedUI.Shared.Common;
using Microsoft.AspNetCore.Components.Web;
using SharedUI.Localization;
using Metis.WebUI.Shared.Common.Dto;
using System.Net.Http;
using Metis.WebUI.Shared.TopBar;
using SharedUI.Models;
using System.Collections.Generic;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Components.Authorization;
namespace SharedUI.Pages.Views
{
    /// <summary>
    /// The three routes let NodeId and CoNodes be omitted; missing values are filled with 1 in
    /// OnInitializedAsync.
    /// </summary>
    [Layout(typeof(ReportLayout))]
    [Route("/dashboards/report/{DisplayKey}")]
    [Route("/dashboards/report/{DisplayKey}/{NodeId}")]
    [Route("/dashboards/report/{DisplayKey}/{NodeId}/{CoNodes}")]
public class ReportsView:ComponentBase
{
        private string _reportPathInput;
        [Inject] IStringLocalizer<Resources> Localizer { get; set; } = null;
        [Inject] private MMAppState State { get; set; }

        [Inject] private IJSRuntime JSRuntime { get; set; } = null;

        [Inject] private NavigationManager NavigationManager { get; set; }

        public string OTK { get; set; }
        private string content { get; set; }

        [Parameter]
        public string DisplayKey { get; set; }

        [Parameter]
        public string NodeId { get; set; }
        [Parameter]
        public string CoNodes { get; set; }
        public  string BaseUrlServiceReport { get; set; }
        Dictionary<string, string> _datosQuery = new Dictionary<string, string>();
        readonly List<string> _defaults = new() { "false", "", "0" };

        /// <summary>
        /// Created in OnInitializedAsync from the injected HttpClient, just before GetOTK uses it.
        /// </summary>
        MOneTimeKeyManager MOneTimeKeyManager;
        OneTimeKey OneTimeKey { get;set; }
        [Inject] 
        public HttpClient _httpClient { get; set; }

        private bool ShowLoading = false;
        /// <summary>
        /// True only after a successful lookup that returned a non-empty Url; every other path
        /// through GetReport sets it false.
        /// </summary>
        private bool IsValidReport = false;
        DashboardDto DashboardDto { get; set; }


        protected override async Task OnInitializedAsync()
        {

            // Set before the first await so that the render which occurs while awaiting shows
            // MMLoaderGeneric.
            ShowLoading = true;

            // Get base url 
            BaseUrlServiceReport = await GetBaseUrl();

            // GetReport always returns an instance, so DashboardDto is non-null once this
            // assignment runs.
            DashboardDto = await GetReport();

            if(string.IsNullOrEmpty(CoNodes))
            {
                CoNodes = "1";
            }

            if (string.IsNullOrEmpty(NodeId))
            {
                NodeId = "1";
            }

            MOneTimeKeyManager = new(_httpClient);
            OneTimeKey = await GetOTK();

            ShowLoading = false;
            await base.OnInitializedAsync();
        }

        protected override  Task OnAfterRenderAsync(bool firstRender)
        {

            // DashboardDto is null during renders that happen before GetReport completes, so
            // breadcrumbs are added only after the lookup has run; the check repeats after every
            // later render.
            if (DashboardDto != null)
            {
                State.InitBreadCrumIfApply();
                State?.Breadcrumb.AddItem("Dashboards & Reports", "dashboards", isActive: true);
                // The breadcrumb link is built from DashboardDto.Url, which is empty when the
                // lookup failed.
                State?.Breadcrumb.AddItem($"{DashboardDto.Name ?? ""}", $"dashboards/report/{DashboardDto.Url}");

                State.StateChanged();
            }
            return base.OnAfterRenderAsync(firstRender);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderReport));
            builder.AddAttribute(2, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => RenderRedirectToLogin));
            builder.CloseComponent();
        }

        private void RenderReport(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "main");
            if (ShowLoading)
            {
                builder.OpenComponent<MMLoaderGeneric>(1);
                builder.CloseComponent();
            }
            else if (!string.IsNullOrEmpty(DisplayKey) && IsValidReport && !string.IsNullOrEmpty(OneTimeKey?.Key))
            {
                // The tab title is set only when the dashboard has a name; the iframe is still
                // shown without one.
                if (DashboardDto != null && !string.IsNullOrEmpty(DashboardDto.Name))
                {
                    builder.OpenComponent<PageTitle>(2);
                    builder.AddAttribute(3, "ChildContent", (RenderFragment)(title => title.AddContent(0, DashboardDto.Name)));
                    builder.CloseComponent();
                }

                builder.OpenElement(4, "div");
                builder.OpenElement(5, "iframe");
                builder.AddAttribute(6, "src", GetUrlReport());
                builder.AddAttribute(7, "style", "width: 100%;height:800px");
                builder.AddAttribute(8, "role", "presentation");
                // This branch requires IsValidReport, which GetReport sets true only on the path
                // whose returned object is assigned to DashboardDto, so Name is read from a loaded
                // dashboard.
                builder.AddAttribute(9, "aria-label", $"{Localizer["Report"]} {DashboardDto.Name}");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(10, "div");
                builder.OpenComponent<NoInformationMessage>(11);
                builder.AddAttribute(12, "Type", "info");
                builder.AddAttribute(13, "Message", (string)Localizer["The specified report does not exist or cannot be displayed"]);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private void RenderRedirectToLogin(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SharedUI.Shared.RedirectToLogin>(0);
            builder.CloseComponent();
        }

        public string GetUrlReport()
        {
            // For base B, NodeId 1, CoNodes 1, dashboard key K and one-time key T, this yields
            // B/WebReport.aspx?iNodeId=1&coNodes=1&coViewId=K&otk=T.
            return $"{BaseUrlServiceReport}/WebReport.aspx?iNodeId={NodeId}&coNodes={CoNodes}&coViewId={DashboardDto?.Key}&otk={OneTimeKey?.Key}";
        }

        /// <summary>
        /// Returns an empty DashboardDto on every failure path, so callers never receive null; the
        /// local variable hides the DashboardDto property inside this method.
        /// </summary>
        private async Task<DashboardDto> GetReport()
        {
            DashboardDto DashboardDto = new DashboardDto();


            // Without a display key no request is sent and the report is marked invalid.
            if (string.IsNullOrEmpty(DisplayKey))
            {
                IsValidReport = false;
                return DashboardDto;
            }

            try
            {


                // The display key is appended to the query string exactly as it came from the
                // route.
                HttpResponseMessage response = await _httpClient.GetAsync("api/dashboard/viewbydk?displaykey=" + DisplayKey);
                if (response != null)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();

                        // Newtonsoft returns null for a JSON body of null, and that case is
                        // replaced by an empty instance.
                        DashboardDto = JsonConvert.DeserializeObject<DashboardDto>(responseBody) ?? new DashboardDto();
                        IsValidReport = true;

                        // A dashboard with no Url counts as invalid even though the request
                        // succeeded.
                        if(string.IsNullOrEmpty(DashboardDto.Url)) { IsValidReport = false; }

                        return DashboardDto;
                    }

                    IsValidReport = false;
                    return DashboardDto;

                }
                else {
                    IsValidReport = false;
                    return DashboardDto;
                }
            }
            catch (Exception e)
            {
                // Any exception, including a failed request, is written to the console and becomes
                // an invalid report instead of propagating.
                Console.WriteLine("Exception: " + e.Message);
                IsValidReport = false;
                return DashboardDto;
            }
        }

        private async Task<OneTimeKey> GetOTK()
        {

            // Covers the case where the manager has not been created, returning an empty key
            // instead of calling through it.
            if (MOneTimeKeyManager == null)
            {
                return new OneTimeKey();
            }
            
          return  await MOneTimeKeyManager?.GetOTKAsync();
        }

        /// <summary>
        /// Returns the raw response body, not JSON-parsed, as the URL prefix. A non-success status
        /// yields an empty string, so the iframe src then begins with /WebReport.aspx.
        /// </summary>
        private async Task<string> GetBaseUrl()
        {
            HttpResponseMessage response = await _httpClient.GetAsync("api/fenix/baseurl");

            if (response != null)
            {
                if (response.IsSuccessStatusCode)
                {
                    string responseBody = await response.Content.ReadAsStringAsync();

                    return responseBody;

                }
                

                return "";
            }
            else
            {
                return "";
            }
        }
    }
}
