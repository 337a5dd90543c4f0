/*
 * Shows an embedded Power BI report for the dashboard whose display key comes from the route, and
 * only to authorized users. GetDashboard loads the dashboard record by key and sets IsValidReport.
 * It runs once during initialization and again after the first render. After that second load,
 * ShowReport requests embed data for the record's ReportId and passes it to the imported
 * interop.js module, which fills the embed-container element. The render reads the shared fields
 * DashboardDto and _embeddedReportVM to choose between a loader, a localized message and the
 * container.
 */
using Blazor.AdminLte;
using Blazored.Toast.Services;
using Metis.Domain.Common.PBI;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Pages.Workflows;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.Utilities;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using Metis.WebUI.Shared.Dashboard;

namespace SharedUI.Pages.Views
{
	[Route("/dashboards/dashboard/{Key}")]
	[Layout(typeof(ReportLayout))]
	public class DashboardView: ComponentBase
	{
		[Inject] MMAppState State { get; set; }
		[Inject] NavigationManager NavigationManager { get; set; }
		[Inject] HttpClient HttpClient { get; set; }
		[Inject] IStringLocalizer<Resources> Localizer { get; set; }
		[Inject] IJSRuntime JSRuntime { get; set; }
		[Parameter] public string Key { get; set; }
		/// <summary>
		/// Stays null until ShowReport's request completes. The render treats null as still loading
		/// and a non-empty Error as failure.
		/// </summary>
		public EmbeddedReportViewModel _embeddedReportVM { get; set; } = null;
		/// <summary>
		/// Set only by GetDashboard, and true only when the loaded record has a non-empty ReportId.
		/// </summary>
		private bool IsValidReport = false;
		/// <summary>
		/// Used as the localizer key for the message shown when the embed data carries an Error.
		/// </summary>
		private readonly string _msgNoExists = "The dashboard selected does not exist";
		ElementReference PowerBIElement;
		/// <summary>
		/// Set on each ShowReport run by importing the SharedUI library's interop.js.
		/// </summary>
		private IJSObjectReference? _jsEmbeddedModule;
		/// <summary>
		/// Null before the first load, and also when Key is empty. After any GetDashboard call that
		/// gets past the empty-Key check, it is non-null.
		/// </summary>
		DashboardDto DashboardDto { get; set; }

		protected override async Task OnInitializedAsync()
		{
			// Blazor renders once while this fetch is pending, with DashboardDto still null, and
			// again when it completes.
			await GetDashboard();

			await base.OnInitializedAsync();
		}

		/// <summary>
		/// An empty Key sends no request and marks the report invalid. A null response body gives
		/// an empty DashboardDto, so ReportId is empty and the report counts as invalid. A failed
		/// request or an exception leaves DashboardDto as it was, or empty when there was none.
		/// </summary>
		private async Task GetDashboard()
		{
			if (string.IsNullOrEmpty(this.Key))
			{
				IsValidReport = false;
				return;
			} 
			try
			{
				// Key goes in as the displaykey query value. The relative path resolves against
				// the HttpClient's BaseAddress.
				var response = await HttpClient.GetAsync("api/dashboard/viewbydk?displaykey="+Key);
				
				if (response != null)
				{
					if (response.IsSuccessStatusCode)
					{
						var responseBody = await response.Content.ReadAsStringAsync();
						this.DashboardDto = JsonConvert.DeserializeObject<DashboardDto>(responseBody) ?? new DashboardDto();
						// With no ReportId and a non-empty Key, the render shows the "does not
						// exist or cannot be displayed" message.
						IsValidReport = !string.IsNullOrEmpty(this.DashboardDto.ReportId);
					}
					else
						IsValidReport = false;
				}
				else IsValidReport = false;
			}
			catch (Exception e)
			{
				// The exception is only written to the console and not rethrown, so the page goes
				// on to render one of its message branches.
				Console.WriteLine("Exception: " + e.Message);
				IsValidReport = false;
			}
			// Keeps DashboardDto non-null on every path past the empty-Key check, which the render
			// and ShowReport rely on.
			this.DashboardDto ??= new DashboardDto();
		}

		protected override async Task OnAfterRenderAsync(bool firstRender) 
		{
			if (firstRender) 
			{
				// This fetch runs after the page is in the DOM, so embed-container exists when
				// ShowReport embeds into it.
				await GetDashboard();
				// Null only when Key is empty, because GetDashboard then returns before assigning
				// it; in that case nothing is embedded.
				if (this.DashboardDto != null)
					ShowReport();
			}

			await base.OnAfterRenderAsync(firstRender);
		}

		/// <summary>
		/// Fills _embeddedReportVM from api/powerbi/report. On success it holds the deserialized
		/// body; on a failed status or an exception it holds an object with only Error set.
		/// </summary>
		private async Task GetEmbeddedVM()
		{
			try
			{
				// Also runs when ReportId is empty, since ShowReport is called whenever
				// DashboardDto is non-null.
				var response = await HttpClient.GetAsync("api/powerbi/report?reportId="+this.DashboardDto.ReportId);
				
				if (response != null)
				{
					if (response.IsSuccessStatusCode)
					{
						var responseBody = await response.Content.ReadAsStringAsync();
						
						this._embeddedReportVM = JsonConvert.DeserializeObject<EmbeddedReportViewModel>(responseBody);
						
						if (this._embeddedReportVM == null)
							this._embeddedReportVM = null;
					}
					else
						this._embeddedReportVM = new EmbeddedReportViewModel { Error = response.ReasonPhrase ?? response.StatusCode.ToString() };
				}
			}
			catch (Exception e)
			{
				// An Error object rather than null, so the render leaves the loader for the
				// message and ShowReport skips embedding.
				_embeddedReportVM = new EmbeddedReportViewModel { Error = e.Message };
				Console.WriteLine("Exception in embedded dashboard: " + e.Message);
			}
		}

		

		/// <summary>
		/// Runs without being awaited by the lifecycle, so no re-render follows it automatically.
		/// The StateHasChanged at the end replaces the loader after embedding, or with the error.
		/// </summary>
		private async void ShowReport()
		{
			
			
			
			// Must complete first, because the embed calls below read ReportId, EmbedUrl and
			// AccessToken from _embeddedReportVM.
			await GetEmbeddedVM();
			// The _content/SharedUI path points at the static web assets of the SharedUI library.
			_jsEmbeddedModule = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/SharedUI/interop.js");
			
			if (this._embeddedReportVM != null && string.IsNullOrEmpty(this._embeddedReportVM.Error))
			{
				bool activatedlFilter = false;
				// Filtering needs both Table and Column. For example, Table "Sales" with an empty
				// Column takes the unfiltered embedReport call.
				if (!string.IsNullOrEmpty(this.DashboardDto?.Table) && !string.IsNullOrEmpty(this.DashboardDto?.Column))
				{
					activatedlFilter = true;
				}
				if (_jsEmbeddedModule != null && activatedlFilter) {
					// The filtered variant also passes the embed model's Oid, along with Table,
					// Column and the filter-pane flag.
					await _jsEmbeddedModule.InvokeVoidAsync("embedReportFilters","embed-container", this._embeddedReportVM?.ReportId.ToString(),
						this._embeddedReportVM?.EmbedUrl,this._embeddedReportVM?.AccessToken, this._embeddedReportVM?.Oid,
						this.DashboardDto?.Table, this.DashboardDto?.Column, this.DashboardDto?.FilterPaneEnabled);
				}
				if (_jsEmbeddedModule != null && !activatedlFilter)
				{
					await _jsEmbeddedModule.InvokeVoidAsync("embedReport","embed-container",this._embeddedReportVM?.ReportId.ToString(),
						this._embeddedReportVM?.EmbedUrl,this._embeddedReportVM?.AccessToken, this.DashboardDto?.FilterPaneEnabled);
				}
			}
			this.StateHasChanged();
		}

		/// <summary>
		/// Wrapped in AuthorizeView, so unauthenticated users get RedirectToLogin and none of the
		/// dashboard content.
		/// </summary>
		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
		{
			__builder.OpenComponent<Microsoft.AspNetCore.Components.Authorization.AuthorizeView>(0);
			__builder.AddAttribute(1, "Authorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder2) => {
				__builder2.OpenElement(2, "main");
				// IsValidReport can be true only with a non-empty Key, so in effect this tests
				// Key; an empty Key shows the not-exists message.
				if (!string.IsNullOrEmpty(this.Key) || IsValidReport)
				{
					// Null during the render Blazor makes while OnInitializedAsync is still
					// awaiting the fetch, so the loader shows.
					if (this.DashboardDto != null)
					{
						if (!string.IsNullOrEmpty(this.DashboardDto.Name))
						{
							__builder2.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(3);
							__builder2.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
								__builder3.AddContent(5, this.DashboardDto.Name);
							}
							));
							__builder2.CloseComponent();
						}
						if (!string.IsNullOrEmpty(this.DashboardDto.ReportId))
						{
							// The loader stays until ShowReport's request completes. After that,
							// either the error message or nothing precedes the container.
							if (this._embeddedReportVM == null)
							{
								__builder2.OpenComponent<SharedUI.Shared.Common.MMLoaderGeneric>(6);
								__builder2.CloseComponent();
							}
							else if (!string.IsNullOrEmpty(this._embeddedReportVM?.Error))
							{
								__builder2.OpenElement(7, "div");
								__builder2.OpenComponent<SharedUI.Shared.Common.NoInformationMessage>(8);
								__builder2.AddAttribute(9, "Type", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("info"));
								__builder2.AddAttribute(10, "Message", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.Localizer[_msgNoExists]));
								__builder2.CloseComponent();
								__builder2.CloseElement();
							}
							// Rendered in every ReportId case, including loading and error, so the
							// element with this id is present when the JS embed calls target it.
							__builder2.AddMarkupContent(11, "<div id=\"embed-container\" style=\"width:100%;height:1135px;\"></div>");
						}
						else
						{
							__builder2.OpenElement(12, "div");
							__builder2.OpenComponent<SharedUI.Shared.Common.NoInformationMessage>(13);
							__builder2.AddAttribute(14, "Type", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("info"));
							__builder2.AddAttribute(15, "Message", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.Localizer["The specified dashboard does not exist or cannot be displayed"]));
							__builder2.CloseComponent();
							__builder2.CloseElement();
						}
					}
					else
					{
						__builder2.OpenComponent<SharedUI.Shared.Common.MMLoaderGeneric>(16);
						__builder2.CloseComponent();
					}
				}
				else
				{
					__builder2.OpenElement(17, "div");
					__builder2.OpenComponent<SharedUI.Shared.Common.NoInformationMessage>(18);
					__builder2.AddAttribute(19, "Type", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("info"));
					__builder2.AddAttribute(20, "Message", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.Localizer["The specified dashboard does not exist or cannot be displayed"]));
					__builder2.CloseComponent();
					__builder2.CloseElement();
				}
				__builder2.CloseElement();
			}
			));
			__builder.AddAttribute(21, "NotAuthorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder2) => {
				__builder2.OpenComponent<SharedUI.Shared.RedirectToLogin>(22);
				__builder2.CloseComponent();
			}
			));
			__builder.CloseComponent();
		}
	}
}
