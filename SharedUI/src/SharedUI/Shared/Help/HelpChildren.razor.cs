using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Metis.WebUI.Shared.Nodes;
using SharedUI.Helpers;
using SharedUI.Shared.Common;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components.Web;
using Metis.WebUI.Shared.Views;
using Metis.Domain.Common.Language;

namespace SharedUI.Shared.Help
{
    /// <summary>
    /// Shows the help children of Node as cards. A loader is displayed until the fetch completes,
    /// and each card links to the current path with "_" and the child's Oid appended.
    /// </summary>
    public class HelpChildren : ComponentBase
    {
        /// <summary>
        /// Gets or sets the views.
        /// </summary>
        /// <value>The views.</value>
        [Parameter] public List<Metis.Domain.Common.Language.Attribute> Views { get; set; } = null;
        /// <summary>
        /// Gets or sets the type of the query.
        /// </summary>
        /// <value>The type of the query.</value>
        [Parameter] public string QueryType { get; set; } = "browse";
        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>The model.</value>
        private NodeChildrenBrowseVm Model { get; set; } = new NodeChildrenBrowseVm();
        /// <summary>
        /// Gets or sets the node.
        /// </summary>
        /// <value>The node.</value>
        [Parameter] public MNodeDto Node { get; set; }
        /// <summary>
        /// Gets or sets the HTTP.
        /// </summary>
        /// <value>The HTTP.</value>
        [Inject] HttpClient Http { get; set; } = null;
        /// <summary>
        /// The display loader
        /// </summary>
        bool showLoader = true;
        [Parameter] public string Title { get; set; }
        [Inject] private MMAppState? State { get; set; }
        /// <summary>
        /// Gets or sets the localizer.
        /// </summary>
        /// <value>The localizer.</value>
        [Inject]  Microsoft.Extensions.Localization.IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null;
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
            // Drawn while LoadInfo is awaited. If LoadInfo throws anything other than a token
            // error, showLoader stays true.
            if (showLoader)
            {
                builder.OpenComponent<MMLoaderGeneric>(0);
                builder.CloseComponent();
            }
            else if (Model != null && Model.Children != null && Model.Children.Count > 0)
            {
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "row");
                foreach (var item in Model.Children)
                {
                    // Each card gets its own dictionary, and a null Name becomes an empty label.
                    IDictionary<string, object> attributes = new Dictionary<string, object>();
                    attributes.Add("aria-label", item.Name ?? "");
                    // For example, with a relative path of "help/5" and Oid 12, the link is
                    // "help/5_12".
                    string link = $"{Navigation?.ToBaseRelativePath(Navigation.Uri)}_{item.Oid}";
                    // The foreach variable is a fresh copy on each iteration, so every fragment
                    // shows its own item rather than the last one.
                    RenderFragment cardBody = body =>
                    {
                        body.OpenElement(10, "div");
                        body.AddContent(11, item.Name);
                        body.CloseElement();
                    };
                    RenderFragment cardFooter = footer => { };
                    // The same sequence numbers are reused on every iteration because they mark
                    // source positions, not items.
                    builder.OpenComponent<MMCardGeneric>(3);
                    builder.AddAttribute(4, "Link", link);
                    builder.AddAttribute(5, "CardContainerCssClass", "col-md-6 col-lg-3");
                    builder.AddAttribute(6, "CardAdditionalCssClass", "type-card-decor cursor-pointer");
                    builder.AddAttribute(7, "CardFooterStyle", "background-color:#F15A22;");
                    builder.AddAttribute(8, "AdditionalParameters", attributes);
                    builder.AddAttribute(9, "CardBody", cardBody);
                    builder.AddAttribute(12, "CardFooter", cardFooter);
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // A null or empty Title falls back to the localized default.
            if (Title == null || Title.Length <= 0)
                Title = Localizer["ExploreMoreDetails"];
            showLoader = true;
            await LoadInfo();
            // Also reached after a token redirect, because LoadInfo catches that exception.
            showLoader = false;
        }
        /// <summary>
        /// Loads the information.
        /// </summary>
        /// <returns>Task.</returns>
        /// <exception cref="Microsoft.AspNetCore.Components.WebAssembly.Authentication.AccessTokenNotAvailableException">exception.Redirect();</exception>
        private async Task LoadInfo()
        {
            try
            {
                // Node must be set before initialization, since its Oid is read here. The type is
                // always "help".
                var uri = $"api/nodechildrenbrowse?oid={Node.Oid}&type=help";
                Model = await Http.GetFromJsonAsync<NodeChildrenBrowseVm>(uri);
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Sends the user to sign in and leaves Model unchanged.
                exception.Redirect();
            }
        }
        /// <summary>
        /// Selects the node.
        /// </summary>
        /// <param name="node">The node.</param>
        private void SelectNode(MNodeDto node)
        {
            var active = Navigation.ToBaseRelativePath(Navigation.Uri);
            Navigation.NavigateTo(active + "_" + node.Oid);
        }
    }
}
