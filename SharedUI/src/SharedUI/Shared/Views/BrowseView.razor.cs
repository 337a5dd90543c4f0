/*
 * Renders a node's detail page as a Blazor component built by hand with RenderTreeBuilder. It
 * shows a generic loader first, then a title block, a toolbar row, three accordion panels and an
 * explorer details panel. OnInitialized sets the title and a description key. OnParametersSetAsync
 * fills the task list for the MYTASKS section and calls LoadInfo only while Model is null;
 * LoadInfo fetches wizard methods and hands the last one to the toolbar. Accordion headers pass
 * clicks and Enter keys to the JavaScript function "openToggleHeader", using the header's element
 * id.
 */
using System.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Metis.WebUI.Shared;
using Metis.WebUI.Shared.Method;
using Metis.WebUI.Shared.MyTasks;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
namespace SharedUI.Shared.Views
{

    public class BrowseView : ComponentBase
    {
        /// <summary>
        /// Added with no value to every element, including the raw icon markup strings, so every
        /// rendered node carries the same marker attribute for styles to select on.
        /// </summary>
        private const string ScopeAttribute = "b-794s2ab99b";

        [Inject] private IJSRuntime JsRuntime { get; set; }
        [Inject] private SharedUI.Repositories.IHttpWrapper Repository { get; set; }
        [Inject] private SharedUI.Helpers.MMAppState State { get; set; }
        [Inject] private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; }

        [Parameter] public MNodeDto Node { get; set; }
        /// <summary>
        /// Model also works as an "already loaded" flag: LoadInfo runs only while it is null, so
        /// after one successful response a new Node parameter does not fetch methods again, while a
        /// failed call leaves it null and the next parameter set tries again.
        /// </summary>
        private MethodsVm Model { get; set; }

        private string PageTitle = "";
        private string PageDescription = "";
        /// <summary>
        /// HasWizard and WizardMethod keep their defaults unless LoadInfo receives a non-empty
        /// method list; both go straight to MenuToolBar.
        /// </summary>
        private bool HasWizard = false;
        private MethodVM WizardMethod = null;
        /// <summary>
        /// Replaced by a one-item list on each parameter set in the MYTASKS section; otherwise it
        /// stays empty.
        /// </summary>
        List<TaskDto> _tasks = new List<TaskDto>();

        bool showLoader = true;

        /// <summary>
        /// One flag for all three accordion panels: aria-expanded, both chevron icons, the section
        /// class, aria-hidden and display all come from it.
        /// </summary>
        bool collapse = false;


        /// <summary>
        /// Forces the hidden alert to render even with an empty title; BuildRenderTree clears it in
        /// the same pass, so it affects one render only.
        /// </summary>
        public bool _showInitialAlert = false;


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // While loading, the whole tree is just the loader at sequence 0; the main markup
            // starts at 1 so the two branches never share a sequence number.
            if (showLoader)
            {
                builder.OpenComponent<SharedUI.Shared.Common.MMLoaderGeneric>(0);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, ScopeAttribute);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, ScopeAttribute);
            builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(5);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(title => title.AddContent(7, PageTitle)));
            builder.CloseComponent();
            builder.OpenElement(8, "h1");
            builder.AddAttribute(9, "tabindex", "-1");
            builder.AddAttribute(10, ScopeAttribute);
            builder.AddContent(11, PageTitle);
            builder.CloseElement();
            // With a null Node the title is still a space plus the localized "DetailView" text,
            // which is not empty, so in practice the alert renders on every full render.
            if (!string.IsNullOrEmpty(PageTitle) || _showInitialAlert)
            {
                // Invisible (opacity 0), but its role alert and assertive aria-live let screen
                // readers announce the title carried in aria-label.
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "role", "alert");
                builder.AddAttribute(14, "aria-live", "assertive");
                builder.AddAttribute(15, "aria-busy", "false");
                builder.AddAttribute(16, "style", "opacity:0;");
                builder.AddAttribute(17, "aria-label", PageTitle);
                builder.AddAttribute(18, ScopeAttribute);
                builder.CloseElement();
                _showInitialAlert = false;
            }
            builder.OpenElement(19, "p");
            builder.AddAttribute(20, "class", "lead");
            builder.AddAttribute(21, ScopeAttribute);
            // PageDescription holds a resource key, not text; it is looked up in the localizer on
            // every render.
            builder.AddContent(22, (string)Localizer[PageDescription]);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "row");
            builder.AddAttribute(25, ScopeAttribute);
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "col");
            builder.AddAttribute(28, ScopeAttribute);
            builder.OpenComponent<SharedUI.Shared.Common.MenuToolBar>(29);
            builder.AddAttribute(30, "Node", Node);
            builder.AddAttribute(31, "HasWizard", HasWizard);
            builder.AddAttribute(32, "WizardMethod", WizardMethod);
            builder.CloseComponent();
            builder.CloseElement();
            // The same case-sensitive check as in OnParametersSetAsync, which fills _tasks. Here
            // CurrentContext and SectionKey are dereferenced without null checks.
            if (State.CurrentContext.SectionKey.Equals("MYTASKS"))
            {
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "col");
                builder.AddAttribute(35, ScopeAttribute);
                builder.OpenComponent<SharedUI.Shared.MyTasks.WorkflowControlBar>(36);
                builder.AddAttribute(37, "Tasks", _tasks);
                builder.AddAttribute(38, "IsBrowserSection", true);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "row");
            builder.AddAttribute(41, ScopeAttribute);
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "list-group col-md-8 col-sm-12 col-xs-12");
            builder.AddAttribute(44, ScopeAttribute);

            // Each panel gets a distinct id that also builds "section-" plus id for aria-controls
            // and the section element, and is passed to openToggleHeader. Node?.Name gives an
            // empty header when Node is null.
            builder.AddContent(45, AccordionItem("accordion-button-infobrowse-id", Node?.Name, null, info =>
            {
                info.OpenComponent<SharedUI.Shared.Views.Generics.OnNodeInfo>(0);
                info.AddAttribute(1, "Node", Node);
                info.CloseComponent();
                info.OpenComponent<SharedUI.Shared.Views.Generics.MMAttributesView>(2);
                info.AddAttribute(3, "Node", Node);
                info.CloseComponent();
            }));

            // The kanban panel is always built but hidden with display:none when the shared
            // section state reports no elements; the value is read again only when this component
            // re-renders.
            builder.AddContent(46, AccordionItem("accordion-button-kanbanbrowse-id", (string)Localizer["Track your progress"],
                "display:" + (State.MercurySection.KanbanHasElements ? "block" : "none"), kanban =>
            {
                kanban.OpenElement(0, "div");
                kanban.AddAttribute(1, "tabindex", "0");
                kanban.AddAttribute(2, ScopeAttribute);
                kanban.OpenComponent<SharedUI.Shared.Views.Generics.MethodsKanban>(3);
                kanban.AddAttribute(4, "Node", Node);
                kanban.CloseComponent();
                kanban.CloseElement();
            }));

            builder.AddContent(47, AccordionItem("accordion-button-relateditems-id", (string)Localizer["RelatedItems"], null, related =>
            {
                // Uses the fixed TypeKey "Browse" rather than anything taken from Node.
                related.OpenComponent<SharedUI.Shared.ExploreDatabase.NodesByTypeDetail>(0);
                related.AddAttribute(1, "TypeKey", "Browse");
                related.AddAttribute(2, "ShowChildren", true);
                related.CloseComponent();
            }));

            builder.CloseElement();
            // Sits in the outer row next to the col-md-8 list group.
            builder.OpenComponent<SharedUI.Shared.Views.Generics.ExplorerDetails>(48);
            builder.AddAttribute(49, "Node", Node);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Returns a closure over id, title, style and content; AddContent inserts it as its own
        /// region, so its sequence numbers can start again at 0. The two always-visible panels pass
        /// null as the style.
        /// </summary>
        private RenderFragment AccordionItem(string id, string title, string containerStyle, RenderFragment content) => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mm-accordions__container");
            builder.AddAttribute(2, "tabindex", "-1");
            builder.AddAttribute(3, "style", containerStyle);
            builder.AddAttribute(4, ScopeAttribute);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class");
            builder.AddAttribute(7, "tabindex", "-1");
            builder.AddAttribute(8, ScopeAttribute);

            builder.OpenElement(9, "h2");
            builder.AddAttribute(10, "class");
            builder.AddAttribute(11, "tabindex", "-1");
            builder.AddAttribute(12, ScopeAttribute);

            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "class", "mm-accordion__button mm-accordion-view__button");
            builder.AddAttribute(15, "id", id);
            builder.AddAttribute(16, "aria-controls", "section-" + id);
            // With collapse false (the default): aria-expanded is "true", the close icon is
            // inline, the open icon is hidden, and the section is shown with the opened class.
            builder.AddAttribute(17, "aria-expanded", collapse ? "false" : "true");
            builder.AddAttribute(18, "data-toggle", "mm-collapse");
            // Keyboard and click both end up calling openToggleHeader with the same id. Creating
            // the callbacks with this as receiver makes the component re-render after each
            // handler.
            builder.AddAttribute(19, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OpenHeader(e, id)));
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpenHeader(id)));
            builder.AddAttribute(21, ScopeAttribute);

            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "tabindex", "-1");
            builder.AddAttribute(24, "class", "mm-accordion__button-icon--close");
            builder.AddAttribute(25, "style", "display:" + (collapse ? "none;" : "inline;"));
            builder.AddAttribute(26, ScopeAttribute);
            builder.AddMarkupContent(27, "<i class=\"fa-solid fa-chevron-up\" " + ScopeAttribute + "></i>");
            builder.CloseElement();

            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "tabindex", "-1");
            builder.AddAttribute(30, "class", "mm-accordion__button-icon--open");
            builder.AddAttribute(31, "style", "display:" + (collapse ? ";" : "none;"));
            builder.AddAttribute(32, ScopeAttribute);
            builder.AddMarkupContent(33, "<i class=\"fa-solid fa-chevron-up fa-rotate-180\" " + ScopeAttribute + "></i>");
            builder.CloseElement();

            builder.AddContent(34, title);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(35, "section");
            builder.AddAttribute(36, "id", "section-" + id);
            builder.AddAttribute(37, "class", "mm-accordion__content " + (collapse ? "" : "mm-expander__content--opened"));
            builder.AddAttribute(38, "aria-labelledby", id);
            builder.AddAttribute(39, "aria-hidden", collapse ? "true" : "false");
            builder.AddAttribute(40, "data-toggle", "mm-expander-content");
            builder.AddAttribute(41, "style", "display:" + (collapse ? "none;" : "block;"));
            builder.AddAttribute(42, ScopeAttribute);
            builder.AddContent(43, content);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        };

        /// <summary>
        /// Runs once, before the first OnParametersSetAsync, so a later Node change does not update
        /// the title. Example: TypeName "Process" gives "Process " followed by the localized
        /// "DetailView".
        /// </summary>
        protected override void OnInitialized()
        {
            showLoader = true;
            PageTitle = $"{Node?.TypeName} {Localizer["DetailView"]}";
            PageDescription = "BrowseDescription";
        }


        protected override async Task OnParametersSetAsync()
        {
            // The loader stays up until the awaited load below finishes; Blazor re-renders when
            // this method completes.
            showLoader = true;
            if (State.CurrentContext.SectionKey.Equals("MYTASKS"))
            {
                _tasks = new List<TaskDto>()
                {
                new TaskDto(){
                // Node must be non-null in this branch, because its members are dereferenced
                // directly.
                Oid = this.Node.Oid,
                Title = this.Node.Name,
                StepKey = this.State.StepKey,
                TypeKey = this.Node.TypeKey,
                QueueOid = this.State.QueueOid}};
            }

            if (Model == null) await LoadInfo();
                   
            showLoader = false;
        }

        /// <summary>
        /// An AccessTokenNotAvailableException skips the inner catch because of its filter, reaches
        /// the outer catch, and Redirect sends the user to sign in. Any other error is written to
        /// the console and leaves Model null.
        /// </summary>
        private async Task LoadInfo()
        {
            try
            {

                // The section key and XPath are inserted into the query as they stand; if
                // CurrentContext is null, both parameters are empty.
                var url = $"api/methods?section={this.State.CurrentContext?.SectionKey}&region=WIZARD&xpathContext={this.State.CurrentContext?.XPath}";
                try
                {
                    var response = await Repository.Get<MethodsVm>(url);

                    if (response != null && !response.Error)
                    {
                        Model = response.Response;
                        if (Model != null && Model.Methods.Count > 0)
                        {
                            // The last method in the list becomes the wizard; with three methods,
                            // the third one is used.
                            this.WizardMethod = Model?.Methods.Last();
                            this.HasWizard = true;
                        }
                    }
                }
                catch (Exception ex) when (!(ex is AccessTokenNotAvailableException))
                {
                    Console.WriteLine("M_ERROR: " + ex.Message);
                }

            }
            catch (AccessTokenNotAvailableException exception)
            {
                exception.Redirect();
            }
        }
        /// <summary>
        /// The returned task is not awaited, so the click handler returns right away.
        /// </summary>
        private void OnOpenHeader(string oid)
        {
            try
            {
                JsRuntime?.InvokeVoidAsync("openToggleHeader", oid);

            }
            catch (Exception ex)
            {
            }
        }
        public void OpenHeader(KeyboardEventArgs e, string oid)
        {
            // Both the main Enter key and the numpad Enter key open the header; every other key is
            // ignored.
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {

                try
                {
                    JsRuntime?.InvokeVoidAsync("openToggleHeader", oid);

                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Clears the shared RenderViewsContainer flag after every render, not just the first one.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            State.RenderViewsContainer = false;
        }

    }
}
