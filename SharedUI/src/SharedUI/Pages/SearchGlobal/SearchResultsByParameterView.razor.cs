/*
 * Shows search results for one category and search term taken from the route. Each time parameters
 * are set, both route values are URL-decoded and the category is fetched from
 * api/SearchCategories/getcategory. Only then is the page header built, because its description
 * reads Category.Text. The header is stored in InfoPage, and RenderSearch draws nothing inside the
 * main element until InfoPage exists; from then on it shows MMDynamicPageInfo and passes the
 * decoded term and category key to SearchByParameterLayout. Users who are not signed in get
 * RedirectToLogin instead.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Metis.WebUI.Shared.Common;
using Metis.WebUI.Shared.Common.Dto;
using Metis.WebUI.Shared.Common.Models;
using Metis.WebUI.Shared.Common.Models.Navigation;
using Metis.WebUI.Shared.ExploreDatabase;
using SharedUI.Helpers;
using SharedUI.Localization;
using Metis.WebUI.Shared;
using SharedUI.Repositories;
using SharedUI.Shared.Common.Displays;
using SharedUI.Shared.SearchGlobal;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using Metis.WebUI.Shared.TopBar;
using System.Web;
using SharedUI.Shared.Common.Utilities;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
namespace SharedUI.Pages.SearchGlobal
{
    /// <summary>
    /// Both segments are required, so a path missing either one does not match this page.
    /// </summary>
    [Route("/searchresults/category/{SearchCategory}/terms/{SearchParameter}")]
public class SearchResultsByParameterView : MPageManager
{
        #region Parameters
        /// <summary>
        /// Identificador del nodo
        /// </summary>
        [Parameter]
        public int NodeOid { get; set; }

        [Parameter]
        public string SearchParameter { get; set; }

        [Parameter]
        public string SearchCategory { get; set; }


        #endregion

        #region Properties
        /// <summary>
        /// Modelo actualmente seleccionado
        /// </summary>
        public NodesVM Model { get; set; } = new NodesVM();

        /// <summary>
        /// Categoria seleccionada
        /// </summary>
        public SearchCategoryDto Category { get; private set; }

        /// <summary>
        /// Información para cabecera de página
        /// </summary>
        public InfoPageVm InfoPage { get; set; }

        /// <summary>
        /// Sección de la ruta actual
        /// </summary>
        private string _section { get; set; }

        /// <summary>
        /// Diccionario que almacena los parámetros de la query
        /// </summary>
        private Dictionary<string, string> _datosQuery = new Dictionary<string, string>();

        private readonly List<string> _defaults = new List<string> { "false", "", "0" };
        #endregion

        // Inyección de dependencias
        [Inject] IStringLocalizer<Resources> Localizer { get; set; } = null;

        [Inject] private IHttpWrapper Repository { get; set; } = null;
        [Inject] public HttpClient Http { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private MMAppState State { get; set; }
        /// <summary>
        /// Evento que se ejecuta cuando se han actualizado los parámetros
        /// y se recargan la categoría y la cabecera de la búsqueda
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Decoding runs on every parameter set, and the decoded values are written back so
            // that GetCategory, the header and SearchByParameterLayout all see the same strings.
            SearchCategory = HttpUtility.UrlDecode(SearchCategory);
            SearchParameter = HttpUtility.UrlDecode(SearchParameter);
            // Must run before GetSectionSearch: the header description reads Category?.Text, and
            // while Category is still null it would fall back to an empty key.
            await GetCategory();
            // Cargar cabecera de la búsqueda
            await GetSectionSearch();
            // Requests a render so the rebuilt header replaces the previous one.
            StateHasChanged();
        }

        /// <summary>
        /// Cargar página con sección que coincide con la ruta actual
        /// </summary>
        private async Task GetSectionSearch()
        {
            try
            {

                // The inherited breadcrumb call is awaited before the header is built; if it
                // throws the token exception, InfoPage is not reassigned.
                await BuildSearchCategoryBreadcrum();
                // ToBaseRelativePath strips the app base. For the relative path
                // searchresults/category/People/terms/smith, the first segment stored in _section
                // is searchresults.
                var mpath = NavigationManager.ToBaseRelativePath(NavigationManager.Uri);
                _section = mpath.Split("/").FirstOrDefault();

                var _title = Localizer["Search results for:"];
                var _category = Localizer["Category"];

                // With SearchParameter smith, Title becomes the localized Search results for: text
                // followed by smith. Description pairs the localized Category label with
                // Category.Text looked up as a resource key. Identity interpolates the literal 1,
                // which gives the string 1.
                InfoPage = new InfoPageVm
                {
                    Identity = $"{1}",
                    Xpath = "SYSTEM_ROOT",
                    SectionKey = "SEARCH",
                    Name = SearchParameter ?? "",
                    Title = $"{_title} {SearchParameter}",
                    Description = $"{_category}: {Localizer[Category?.Text ?? string.Empty]}",
                    IsSection = false
                };

            }
            catch (AccessTokenNotAvailableException exception)
            {
                exception.Redirect();
            }

        }

        private async Task GetCategory()
        {
            try
            {
                // The category key is the decoded route value, and the result stays in Category
                // for the header to read.
                Category = await Http.GetFromJsonAsync<SearchCategoryDto>($"api/SearchCategories/getcategory?categoryKey={SearchCategory}");

            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Only a missing access token is caught; Category then keeps its previous value.
                exception.Redirect();
            }

        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The tab title comes from Model.TypeName, not from the search term or the category.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, Model.TypeName)));
            builder.CloseComponent();

            builder.OpenComponent<AuthorizeView>(2);
            builder.AddAttribute(3, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderSearch));
            builder.AddAttribute(4, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => RenderRedirectToLogin));
            builder.CloseComponent();
        }

        private void RenderSearch(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "main");
            // InfoPage is null until GetSectionSearch first assigns it, so the earliest renders
            // show an empty main element.
            if (InfoPage != null)
            {
                builder.OpenComponent<MMDynamicPageInfo>(1);
                builder.AddAttribute(2, "PageInfo", InfoPage);
                builder.CloseComponent();

                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "row");
                // Receives the decoded values, not the raw route segments.
                builder.OpenComponent<SearchByParameterLayout>(5);
                builder.AddAttribute(6, "SearchParameter", SearchParameter);
                builder.AddAttribute(7, "SearchCategory", SearchCategory);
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

    }
}
