/*
 * Shows one page of nodes for a node type, or the children of the current node, as cards fetched
 * from the explore-database API. OnInitializedAsync resets the NodesCriteria passed in by the
 * parent to page 1 and picks the section's colors. OnParametersSetAsync calls GetNodesByTypes when
 * the requested page differs from the last one loaded, or when a new filter or order is flagged.
 * GetNodesByTypes sends the criteria as JSON, keeps the returned nodes in Types, and writes counts
 * and cleared flags back into the shared NodesCriteria. BuildRenderTree draws a loading card, an
 * empty message or one card per node, plus a one-time hidden alert with the result count.
 */
using AnyClone;
using Blazored.LocalStorage;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.RichTextEditor;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using System.Web;
using EventCallback = Microsoft.AspNetCore.Components.EventCallback;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Common;
using BlazorMonaco;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Metis.Domain.Common.Extensions;
using Metis.WebUI.Shared.ExploreDatabase;
using Metis.WebUI.Shared.Common;
using Metis.WebUI.Shared.Nodes;
using SharedUI.Shared.Common.Utilities;
using Metis.WebUI.Shared.LeftSideMenu;

namespace SharedUI.Shared.ExploreDatabase{
    public class NodesByTypeList:ComponentBase{
        [Inject]
        public HttpClient Http{get;set;}=null!;
        [Inject]MMAppState? State { get; set; }
        [Inject] NavigationManager Navigation { get; set; } = null!;

        [Parameter]
        public string? TypeKey { get; set; }
        [Parameter]
        public bool ShowChildren { get; set; }=false;
        [Parameter,EditorRequired]
        public NodesCriteriaDto NodesCriteria { get; set; }=null!;



        /// <summary>
        /// Holds the last API response and is replaced on each load; its TotalItems feeds the
        /// hidden count alert.
        /// </summary>
        public NodesVM Nodes{get;set;} = new();

        /// <summary>
        /// Page number of the last completed load. It starts at 0 while OnInitializedAsync sets
        /// NodesCriteria.Page to 1, so the first OnParametersSetAsync sees a difference and loads
        /// page 1.
        /// </summary>
        private int CurrentPage { get; set; } = 0;

        /// <summary>
        /// Nodes shown as cards. Null makes BuildRenderTree draw MMSmallCardLoading, and an empty
        /// list shows NoInformationMessage instead.
        /// </summary>
        public List<MNodeDto>? Types;

        /// <summary>
        /// Set after a successful load and cleared by BuildRenderTree once it has drawn the count
        /// alert, so the alert appears in one render only.
        /// </summary>
        public bool _showInitialAlert = false;

        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = null!;

        private IDictionary<string, object>? _additionalParameters;

        /// <summary>
        /// Fallback card colors, replaced in OnInitializedAsync by the current section's colors
        /// when the section has them.
        /// </summary>
        private string SectionColor="#B975B7";
        private string SectionHoverColor="#92278F";

        protected override async Task OnInitializedAsync()
        {
            // Forces page 1 on every initialization, whatever page the shared criteria held
            // before.
            NodesCriteria.Page = 1;
            State.StateChanged();
            var section = State.Sections.Find(s => s.Key.Equals(State.CurrentContext.SectionKey));
            if (section != null)
            {
                // A section color is taken only when it is non-null and IsUseful accepts it;
                // otherwise the default stays.
                if (section.Color is not null && section.Color!.IsUseful())
                {
                    SectionColor = section.Color;
                }
                if (section.HoverColor is not null && section.HoverColor!.IsUseful())
                {
                    SectionHoverColor = section.HoverColor;
                }
            }


        }

        protected override async Task OnParametersSetAsync()
        {
            // Reloads only when something changed. If page 2 was last loaded and the criteria now
            // ask for page 3, a load runs. On the same page, only a new filter or new order
            // triggers a request, so ordinary parent re-renders cost none.
            if(CurrentPage!=NodesCriteria.Page){
                await GetNodesByTypes();
            }else{
                if(NodesCriteria.NewFilter||NodesCriteria.NewOrder){
                    // A new filter clears Types so the loading card replaces the old results while
                    // the request runs. A new order keeps the old cards visible until the new ones
                    // arrive.
                    if(NodesCriteria.NewFilter)
                        Types = null;
                    await GetNodesByTypes();
                }
            }
        }

        async Task GetNodesByTypes()
        {
            // LoadingFlag blocks a second request while one is in flight. It is cleared when the
            // load ends, whether or not it succeeds.
            if(!NodesCriteria.LoadingFlag){
                try{
                    NodesCriteria.LoadingFlag = true;
                    NodesCriteria.isLoadingSearch = true;
                    NodesCriteria.isSearchButtonDisabled = true;
                    NodesCriteria.Processing = true;
                    // ShowChildren and, when it is set, the current node's Oid travel inside the
                    // serialized criteria, so the same endpoint serves both type listings and
                    // child listings.
                    NodesCriteria.ShowChildren=ShowChildren;

                    if (ShowChildren&&State is not null&&State.CurrentNode is not null)
                    {
                        NodesCriteria.Oid = State.CurrentNode.Oid;
                    }
                    State.StateChanged();
                    var criteria=NodesCriteria;
                    // The type key and the whole criteria object are both sent as query-string
                    // values. EscapeDataString keeps the JSON's quotes, braces and ampersands from
                    // breaking the URL. A null TypeKey is sent as an empty value.
                    Nodes = await Http.GetFromJsonAsync<NodesVM?>($"api/exploredatabase/getnodesbytype?typekey={Uri.EscapeDataString(TypeKey ?? string.Empty)}&criteria={Uri.EscapeDataString(JsonConvert.SerializeObject(NodesCriteria))}");

                    Types = Nodes!.Types;
                    // Recording the loaded page is what stops OnParametersSetAsync from fetching
                    // the same page again.
                    CurrentPage = NodesCriteria.Page;
                    NodesCriteria.CurrentPageItems = Types.Count;
                    NodesCriteria.TotalItems = Nodes.TotalItems;

                    // Clearing these flags marks the filter and order as applied. The finally
                    // block repeats the clears only when this point was not reached.
                    NodesCriteria.NewFilter = false;
                    NodesCriteria.NewOrder = false;
                    NodesCriteria.LoadingFlag = false;
                    NodesCriteria.isLoadingSearch = false;
                    NodesCriteria.isSearchButtonDisabled = false;
                    NodesCriteria.Processing = false;

                    State.StateChanged();
                    _showInitialAlert = true;
                }
                catch(AccessTokenNotAvailableException exception)
                {   
                    // Redirect sends the user to sign in when no access token can be obtained.
                    // Other exceptions pass through after finally has reset the flags.
                    exception.Redirect();
                }
                finally
                {
                    if (NodesCriteria.LoadingFlag)
                    {
                        // A failed load counts as done for this page, filter and order, so the
                        // state change below does not start it again at once.
                        CurrentPage = NodesCriteria.Page;
                        NodesCriteria.NewFilter = false;
                        NodesCriteria.NewOrder = false;
                        NodesCriteria.LoadingFlag = false;
                        NodesCriteria.isLoadingSearch = false;
                        NodesCriteria.isSearchButtonDisabled = false;
                        NodesCriteria.Processing = false;
                        State?.StateChanged();
                    }
                }
            }
        }

        private void SelectNode(MNodeDto node)
        {
            State?.SetCurrentNode(node);
            if (ShowChildren)
            {
                // Child navigation appends to the current address. For example, a URI ending in
                // /abc with node Oid 42 becomes /abc_42.
                var url = $"{Navigation.Uri}_{node.Oid}";
                Navigation.NavigateTo(url);
            }
            else
            {
                // Without ShowChildren, navigation goes to the node's page under its type, for
                // example /explorer/types/{TypeKey}/42.
                Navigation.NavigateTo($"/explorer/types/{TypeKey}/{node.Oid}");
            }
        }

        public void Enter(KeyboardEventArgs e,MNodeDto node)
        {
            // Both the main Enter key and the keypad Enter open the node, so keyboard users on the
            // focusable footer get the same result as a click.
            if (e.Code == "Enter"||e.Code == "NumpadEnter")
            {
                SelectNode(node);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers belong to source positions, not items. Every card in the loop below
            // reuses 7 to 68, which lets Blazor's diff match elements across renders.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col");
            builder.AddAttribute(2, "b-4chqoqzr2u");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row");
            builder.AddAttribute(5, "b-4chqoqzr2u");
            if (Types == null)
            {
                builder.OpenComponent<MMSmallCardLoading>(6);
                builder.CloseComponent();
            }
            else if (Types.Count > 0)
            {
                foreach (var node in Types)
                {
                    // Builds initials from the first letter of each space-separated word. For
                    // example, "Work Order Item" gives "WOI". Empty words from extra spaces are
                    // skipped.
                    var _initial = "";
                    var words = node.TypeName.Split(" ", StringSplitOptions.RemoveEmptyEntries);
                    for (var index = 0; index < words.Length; index++)
                    {
                        _initial += words[index].Substring(0, 1);
                    }
                    // A new dictionary is made for each node, so each card keeps its own
                    // aria-label. The field itself only ends up holding the last one.
                    _additionalParameters = new Dictionary<string, object>();
                    _additionalParameters.Add("aria-label", node.TypeName + ", " + node.Name);
                    _additionalParameters.Add("role", "group");
                    _additionalParameters.Add("style", "height:18rem");

                    builder.OpenComponent<MMCardGeneric>(7);
                    builder.AddAttribute(8, "CardContainerCssClass", "col-md-6");
                    builder.AddAttribute(9, "AdditionalParameters", _additionalParameters);
                    builder.AddAttribute(10, "CardFooterStyle", "--children-bgcolor: " + SectionColor + ";  --children-hoverbgcolor: " + SectionHoverColor);
                    builder.AddAttribute(11, "CardBody", (RenderFragment)(body =>
                    {
                        body.OpenElement(12, "div");
                        body.AddAttribute(13, "class", "row");
                        body.AddAttribute(14, "style", "height:3rem;");
                        body.AddAttribute(15, "b-4chqoqzr2u");
                        body.OpenElement(16, "div");
                        body.AddAttribute(17, "class", "col-6");
                        body.AddAttribute(18, "b-4chqoqzr2u");
                        body.OpenElement(19, "div");
                        body.AddAttribute(20, "class", "d-flex");
                        body.AddAttribute(21, "aria-hidden", "true");
                        body.AddAttribute(22, "b-4chqoqzr2u");
                        body.OpenComponent<MMCircleInitials>(23);
                        // Initials are capped at four letters. For example, "Work Order Item Line
                        // Note" gives WOILN, which is shown as WOIL.
                        body.AddAttribute(24, "Initials", _initial?.Substring(0, Math.Min(4, _initial.Length)));
                        body.AddAttribute(25, "ColorText", "black");
                        body.AddAttribute(26, "ColorBackground", SectionColor);
                        body.CloseComponent();
                        body.AddMarkupContent(27, "\r\n\r\n                                        ");
                        body.OpenElement(28, "div");
                        body.AddAttribute(29, "class", "card-task-item");
                        body.AddAttribute(30, "b-4chqoqzr2u");
                        body.AddContent(31, node.TypeName);
                        body.CloseElement();
                        body.CloseElement();
                        body.CloseElement();
                        body.CloseElement();
                        body.AddMarkupContent(32, "\r\n\r\n                            ");
                        body.OpenElement(33, "div");
                        body.AddAttribute(34, "class", "row");
                        body.AddAttribute(35, "style", "font-weight:bold;height:3rem");
                        body.AddAttribute(36, "b-4chqoqzr2u");
                        body.OpenElement(37, "div");
                        body.AddAttribute(38, "class", "col-12");
                        body.AddAttribute(39, "aria-label", node.Name);
                        body.AddAttribute(40, "b-4chqoqzr2u");
                        body.AddContent(41, node.Name);
                        body.CloseElement();
                        body.CloseElement();
                        body.AddMarkupContent(42, "\r\n                            <div class=\"dt-button-spacer\" style=\"height:7rem;\" b-4chqoqzr2u></div>\r\n                            ");
                        body.OpenElement(43, "div");
                        body.AddAttribute(44, "class", "row");
                        body.AddAttribute(45, "aria-hidden", "true");
                        body.AddAttribute(46, "style", "height:2rem");
                        body.AddAttribute(47, "b-4chqoqzr2u");
                        body.AddMarkupContent(48, "<div class=\"col-2\" b-4chqoqzr2u></div>\r\n                                ");
                        body.OpenElement(49, "div");
                        body.AddAttribute(50, "class", "col-10");
                        body.AddAttribute(51, "b-4chqoqzr2u");
                        body.OpenElement(52, "span");
                        body.AddAttribute(53, "style", "color:#4d4d4d");
                        body.AddAttribute(54, "class", "float-end");
                        body.AddAttribute(55, "b-4chqoqzr2u");
                        body.AddMarkupContent(56, "<i class=\"fa-solid fa-calendar\" b-4chqoqzr2u></i>\r\n                                        ");
                        // Shows only the date part of ModifiedTimeZone, in the current culture's
                        // short date format.
                        body.AddContent(57, node.ModifiedTimeZone.ToShortDateString());
                        body.CloseElement();
                        body.CloseElement();
                        body.CloseElement();
                    }));
                    builder.AddAttribute(58, "CardFooter", (RenderFragment)(footer =>
                    {
                        footer.OpenElement(59, "div");
                        footer.AddAttribute(60, "class", "card-footer-node card-focus-view-details");
                        footer.AddAttribute(61, "tabindex", "0");
                        // The lambdas capture the loop's node, which is a fresh variable on each
                        // iteration. So each card's click and key handlers select their own node,
                        // not the last one.
                        footer.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectNode(node)));
                        footer.AddAttribute(63, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => Enter(e, node)));
                        footer.AddAttribute(64, "style", "cursor: pointer;");
                        footer.AddAttribute(65, "role", "button");
                        footer.AddAttribute(66, "aria-label", node.Name + " View Details");
                        footer.AddAttribute(67, "b-4chqoqzr2u");
                        // The visible label is localized, while the aria-label joins the node name
                        // with a fixed English phrase.
                        footer.AddContent(68, Localizer["View Details"].Value);
                        footer.CloseElement();
                    }));
                    builder.CloseComponent();
                }
            }
            else
            {
                builder.OpenComponent<NoInformationMessage>(69);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();

            // The alert is invisible (opacity 0), but as an assertive live region it lets screen
            // readers announce text such as "12 items found for 'pump'." Clearing the flag here
            // means only the render right after a load carries it.
            if (_showInitialAlert)
            {
                var message = $"{Nodes.TotalItems} items found for '{NodesCriteria.SearchToken}'.";
                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "role", "alert");
                builder.AddAttribute(72, "aria-live", "assertive");
                builder.AddAttribute(73, "aria-busy", "false");
                builder.AddAttribute(74, "style", "opacity:0;");
                builder.AddAttribute(75, "aria-label", message);
                builder.AddAttribute(76, "b-4chqoqzr2u");
                builder.CloseElement();
                _showInitialAlert = false;
            }
        }
    }
}
