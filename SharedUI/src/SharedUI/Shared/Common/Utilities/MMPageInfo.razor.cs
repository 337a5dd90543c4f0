/*
 * Loads page information for PageName from the server and renders it as the document title, a
 * focusable h1, a lead paragraph and a hidden screen reader alert. OnInitializedAsync awaits
 * LoadAsync, which sets Model to the fetched data. When the response is null, LoadAsync instead
 * builds Model from the parameters and the shared state's current context. When the request does
 * not complete at once, Blazor renders before the await finishes, so that first render uses the
 * empty initial InfoPageVm. After each render the header id goes to a JavaScript focus helper.
 */
using System;
using System.Net.Http;
using Metis.WebUI.Shared.Common.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;
using System.Net.Http.Json;
using static SharedUI.Shared.Methods.Controls.MMControlLoading;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace SharedUI.Shared.Common.Utilities
{
    public class MMPageInfo : ComponentBase, IDisposable
    {
        private const string ScopeId = "b-v9c20ztln4";

        [Inject]
        private HttpClient HttpClient { get; set; }

        /// <summary>
        /// Get or set the model for the information page
        /// </summary>
        public InfoPageVm Model { get; set; } = new InfoPageVm();

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; }

        [Inject]
        private SharedUI.Helpers.MMAppState State { get; set; }

        [Parameter]
        public string PageName { get; set; }

        [Parameter]
        public string Description { get; set; }

        [Inject]
        private IJSRuntime JS { get; set; }

        /// <summary>
        /// Indicate if the initial focus alert should be displayed
        /// </summary>
        public bool showInitialAlert { get; set; } = false;

        /// <summary>
        /// Renders the page title, the header, the description and the screen reader alert
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Model == null) return;

            // Example: Name "Users" and alias "Portal" give "Users - Portal"; an empty Name leaves
            // only the alias.
            string title = !string.IsNullOrEmpty(Model?.Name)
                ? Model?.Name + " - " + State?.SystemInfo?.Alias
                : State?.SystemInfo?.Alias;
            // Must match the id built in OnAfterRenderAsync, or the focus call will not find the
            // header.
            string headerId = "id-" + (!string.IsNullOrEmpty(Model?.SectionKey) ? Model?.SectionKey : "pageTitle");

            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(content => content.AddContent(2, title)));
            builder.CloseComponent();

            builder.AddMarkupContent(3, "\r\n    ");
            builder.OpenElement(4, "h1");
            // A tabindex of -1 lets script focus the heading without adding it to the tab order.
            builder.AddAttribute(5, "tabindex", "-1");
            builder.AddAttribute(6, "id", headerId);
            builder.AddAttribute(7, ScopeId);
            builder.AddContent(8, Model?.Title == null ? "?" : (string)Localizer[Model?.Title]);
            builder.CloseElement();

            builder.AddMarkupContent(9, "\r\n    ");
            builder.OpenElement(10, "p");
            builder.AddAttribute(11, "class", "lead");
            builder.AddAttribute(12, ScopeId);
            // Cast to MarkupString, so HTML in the description is inserted as markup rather than
            // shown as text.
            builder.AddContent(13, (MarkupString)Model?.Description);
            builder.CloseElement();

            // Hidden by zero opacity but announced assertively through its label; showInitialAlert
            // is cleared during rendering, so that trigger produces the alert for one render only.
            if (!string.IsNullOrEmpty(Model?.Title) || showInitialAlert)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "role", "alert");
                builder.AddAttribute(16, "aria-live", "assertive");
                builder.AddAttribute(17, "aria-busy", "false");
                builder.AddAttribute(18, "style", "opacity:0;");
                builder.AddAttribute(19, "aria-label", Model?.Title + ". " + Model?.Description);
                builder.AddAttribute(20, ScopeId);
                builder.CloseElement();
                showInitialAlert = false;
            }
        }

        /// <summary>
        /// on initialized
        /// </summary>
        /// <returns>Task</returns>
        protected override async Task OnInitializedAsync()
        {
           await LoadAsync();
        }
        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            //Set the focus on the header for accessibility compliance
            string sectionKey = "id-" + (!string.IsNullOrEmpty(Model?.SectionKey) ? Model?.SectionKey : "pageTitle");
            // Runs after every render, not only the first, and the returned task is not awaited.
            JS?.InvokeVoidAsync("generics.focusHeader", sectionKey);

            return base.OnAfterRenderAsync(firstRender);
        }
        private async Task LoadAsync()
        {
            try
            {
                // Any failure other than a missing access token propagates, and in that case Model
                // keeps its previous value.
                Model = await HttpClient.GetFromJsonAsync<InfoPageVm>( "api/pageinfo/"+PageName);

                //In some cases the resource description file has not been prepared for this informational page yet. 
                //In that case an instance is formed with the page name and other information from the application state.
                if(Model==null)
                {
                    Model= new InfoPageVm()
                                {
                                    Name = $"{ PageName?? "?" }",
                                    Xpath= this.State?.CurrentContext?.XPath,
                                    Identity= this.State?.CurrentContext?.Identity,
                                    SectionKey= this.State?.CurrentContext?.SectionKey,
                                    Description= Description
                    };
                }
                // Applied to both the fetched model and the fallback model.
                Model.Url = NavigationManager?.Uri.ToString();
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Redirect sends the browser to the sign-in flow configured for WebAssembly
                // authentication.
                exception.Redirect();
            }
        }
        /// <summary>
        /// Remove the event from the context
        /// But calling a Dispose
        /// </summary>
        public void Dispose()
        {
            // Returns early when State was not injected; otherwise detaches StateHasChanged from
            // ChangeState.
            if (State == null) return;
            State.ChangeState -= StateHasChanged;
        }
    }
}
