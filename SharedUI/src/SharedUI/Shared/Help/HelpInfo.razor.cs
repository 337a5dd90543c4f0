/*
 * Displays a help node: it loads the node's attributes, turns them into a header, HTML text and a
 * file value, and renders sections that depend on the node's type key. OnParametersSetAsync
 * fetches api/nodeattributes for the node. When attributes come back, it calls SetModel to fill
 * helpVm and the file attribute, which BuildRenderTree then reads. HELP_PAGE nodes show a file
 * list and an ExplorerDetails section, while HELP_PORTAL nodes set the app's current context and
 * show HelpChildren. Both types show MethodsKanban, hidden by style when the shared state reports
 * no kanban elements.
 */
using Metis.WebUI.Shared.Common;
using Metis.WebUI.Shared.Help;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Metis.WebUI.Shared.Nodes;
using SharedUI.Helpers;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.BrowseAttributes;
using SharedUI.Shared.Views.Generics;
using System.Net.Http.Json;
using Metis.WebUI.Shared.Views;

namespace SharedUI.Shared.Help
{
    public class HelpInfo : ComponentBase
    {

        /// <summary>
        /// Gets or sets the node.
        /// </summary>
        /// <value>The node.</value>
        [Parameter] public MNodeDto Node { get; set; } = new MNodeDto();
        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>The model.</value>
        private NodeAttributesVm Model { get; set;} = new NodeAttributesVm();
        /// <summary>
        /// Gets or sets the HTTP.
        /// </summary>
        /// <value>The HTTP.</value>
        [Inject] HttpClient? Http { get; set; } = null;
        /// <summary>
        /// The help
        /// </summary>
        private HelpVm? helpVm = null;
        /// <summary>
        /// Whether the loader is shown.
        /// </summary>
        private bool ShowLoading = true;
        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        [Inject] MMAppState? State { get; set; } = null;

        /// <summary>
        /// Gets or sets the attribute.
        /// </summary>
        /// <value>The attribute.</value>
        private AttributeDto Attribute { get; set; }

        /// <summary>
        /// Builds the render tree.
        /// </summary>
        /// <param name="builder">The builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nodes without a positive Oid render nothing, and OnParametersSetAsync also skips
            // loading for them.
            if (Node == null || Node.Oid <= 0)
                return;
            if (ShowLoading)
            {
                builder.OpenComponent<MMLoaderGeneric>(0);
                builder.CloseComponent();
            }
            else if (Model == null || Model.Attributes.Count <= 0)
            {
                // Reached after loading when the response was null or had no attributes, in which
                // case SetModel did not run for this response.
                builder.OpenComponent<NoInformationMessage>(1);
                builder.CloseComponent();
            }
            else if (helpVm != null)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "row");
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "list-group col-md-8 col-sm-12 col-xs-12");
                RenderFragment pageTitle = title => title.AddContent(8, Node.Name);
                builder.OpenComponent<PageTitle>(6);
                builder.AddAttribute(7, "ChildContent", pageTitle);
                builder.CloseComponent();
                // The node name goes both into the page title through PageTitle and into the
                // visible h1.
                builder.OpenElement(10, "h1");
                builder.AddContent(11, Node.Name);
                builder.CloseElement();
                if (helpVm.Header != null && helpVm.Header.Length > 0)
                {
                    builder.OpenElement(12, "h2");
                    builder.AddContent(13, helpVm.Header);
                    builder.CloseElement();
                }
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "style", "padding: 1.5em;");
                // Casting to MarkupString makes Blazor insert HELP_TEXT as raw HTML instead of
                // encoded text.
                builder.AddContent(16, (MarkupString)helpVm.Text);
                builder.CloseElement();
                // The file list uses the Attribute built in SetModel, which carries the
                // ELECTRONIC_FILE value.
                if (Node.TypeKey.Equals("HELP_PAGE"))
                {
                    builder.AddMarkupContent(17, "<div>\r\n    Files:\r\n</div>\r\n");
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "style", "padding-bottom:1em");
                    builder.OpenComponent<FileAttribute>(20);
                    builder.AddAttribute(21, "Attribute", Attribute);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                // Closes the list-group column. For help pages, ExplorerDetails sits beside this
                // column inside the same row.
                builder.CloseElement();
                if (Node.TypeKey.Equals("HELP_PAGE"))
                {
                    builder.OpenComponent<ExplorerDetails>(22);
                    builder.AddAttribute(23, "Node", Node);
                    builder.AddAttribute(24, "Title", "Continue on");
                    builder.AddAttribute(25, "QueryType", "help");
                    builder.CloseComponent();
                }
                builder.CloseElement();
                // Portal children render after the row closes, below the help content.
                if (Node.TypeKey.Equals("HELP_PORTAL"))
                {
                    builder.OpenComponent<HelpChildren>(26);
                    builder.AddAttribute(27, "Node", Node);
                    builder.CloseComponent();
                }
                builder.AddMarkupContent(28, "<br>\r\n");
                builder.OpenElement(29, "div");
                // MethodsKanban is rendered in both cases; KanbanHasElements only switches the
                // wrapper between display block and none.
                builder.AddAttribute(30, "style", "display:" + (State.MercurySection.KanbanHasElements ? "block" : "none"));
                builder.OpenComponent<MethodsKanban>(31);
                builder.AddAttribute(32, "Node", Node);
                builder.AddAttribute(33, "NotStartedTitle", "Actions");
                builder.AddAttribute(34, "StartedTitle", "Actions");
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Called when parameters are set; loads the help attributes.
        /// </summary>
        /// <returns>Task.</returns>
        /// <exception cref="Microsoft.AspNetCore.Components.WebAssembly.Authentication.AccessTokenNotAvailableException">exception.Redirect();</exception>
        protected override async Task OnParametersSetAsync()
        {
            try
            {
                if (Node.Oid > 0)
                {
                    // Portals set the shared context before loading. For Oid 42 the identity
                    // becomes "1_42", under the fixed path /SYSTEM_ROOT/HELP_PORTAL.
                    if(Node.TypeKey == "HELP_PORTAL")
                    {
                       
                        State.CurrentContext.XPath = $"/SYSTEM_ROOT/HELP_PORTAL";
                        State.CurrentContext.Identity = $"1_{Node.Oid}";
                    }
                    // The flag is set before the await, so the render that happens while the
                    // request is pending shows the loader.
                    ShowLoading = true;
                    var uri = $"api/nodeattributes?oid={Node.Oid}";
                    Model = await Http.GetFromJsonAsync<NodeAttributesVm>(uri);
                    // SetModel runs only for a non-empty response. Otherwise helpVm keeps its
                    // earlier value, and the empty check in BuildRenderTree takes over.
                    if (Model != null && Model.Attributes.Count > 0)
                        SetModel();
                    ShowLoading = false;
                }
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Only a missing access token is caught, and Redirect sends the user to sign in.
                exception.Redirect();
            }
        }
        private void SetModel()
        {
            helpVm = new HelpVm();

            // Portals take their header from HELP_HEADING and get no files, while other types read
            // HEADER and ELECTRONIC_FILE. Find returns null for a missing key, so ?.Value leaves
            // that field null.
            if (Node.TypeKey.Equals("HELP_PORTAL"))
                helpVm.Header = Model.Attributes.Find(attr => attr.Key.Equals("HELP_HEADING"))?.Value;
            else
            {
                helpVm.Header = Model.Attributes.Find(attr => attr.Key.Equals("HEADER"))?.Value;
                helpVm.Files = Model.Attributes.Find(attr => attr.Key.Equals("ELECTRONIC_FILE"))?.Value;
            }
            // HELP_TEXT is read for every type, and BuildRenderTree inserts it as markup.
            helpVm.Text = Model.Attributes.Find(attr => attr.Key.Equals("HELP_TEXT"))?.Value;
            // Each call builds a fresh AttributeDto that ties the file value to this node's Oid
            // for FileAttribute. For portals its Value is null, since Files is never set.
            Attribute = new AttributeDto();
            Attribute.NodeOid = Node.Oid;
            Attribute.Key = "ELECTRONIC_FILE";
            Attribute.Value = helpVm.Files;
        }

    }
}
