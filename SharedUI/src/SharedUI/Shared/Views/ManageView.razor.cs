/*
 * Renders a management page for one node: a loader, a title and description read from the view's
 * XML display configuration, a toolbar above and below, and an accordion built from the configured
 * sections. OnInitializedAsync first builds a one-entry task list from the node and the app state.
 * It then calls ProcessParameters to parse View.XmlConfig into Title, Description, Sections and
 * the optional "views" side panel, and awaits LoadInfo to fetch wizard methods; the loader flag is
 * cleared only after both. BuildRenderTree draws nothing but the loader until Sections has been
 * set, so a configuration without sections leaves the body empty. Accordion headers call the
 * JavaScript function "openToggleHeader" to expand and collapse, and each section's "collapse"
 * attribute sets its starting state.
 */
using Metis.Domain.Blazor.Validators;
using Metis.Domain.Common.Language;
using Metis.Domain.Common;
using Metis.WebUI.Shared.Change;
using Metis.WebUI.Shared.Method;
using Metis.WebUI.Shared.MyTasks;
using Metis.WebUI.Shared.Note;
using Metis.WebUI.Shared.Resource;
using Metis.WebUI.Shared.Model;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Repositories;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Formatting = SharedUI.Helpers.Formatting;
using Metis.WebUI.Shared.Views;

namespace SharedUI.Shared.Views
{
    /// <summary>
    /// Component written directly against RenderTreeBuilder rather than Razor markup; every
    /// sequence number is a fixed literal, so the renderer can match frames between renders even
    /// when the loop emits sections in different numbers.
    /// </summary>
    public class ManageView : ComponentBase
    {
        [Inject] IStringLocalizer<Resources> Localizer { get; set; } = default!;
        /// <summary>
        /// Used only by LoadInfo to request the wizard methods for the current section.
        /// </summary>
        [Inject] IHttpWrapper? Repository { get; set; } = null;
        [Inject] MMAppState State { get; set; } = null!;
        [Inject] IJSRuntime JsRuntime { get; set; } = null!;
        [Parameter] public ViewVm View { get; set; } = new ViewVm();
        [Parameter] public MNodeDto Node { get; set; } = null!;
        /// <summary>
        /// Holds the non-"views" sections in configuration order and stays null when the
        /// configuration has none. Order matters because an entry with indentLevel "2" is nested
        /// under the nearest preceding top-level entry.
        /// </summary>
        private List<Parameter> Sections { get; set; } = null;
        [Inject] HttpClient Http { get; set; } = null;

        /// <summary>
        /// Cached result of the methods request; LoadInfo skips the request once it is set.
        /// </summary>
        MethodsVm Model { get; set; } = null!;
        /// <summary>
        /// Last method of the response; it is passed to both toolbars together with HasWizard.
        /// </summary>
        MethodVM WizardMethod = null;
        /// <summary>
        /// Becomes true only when the response held at least one method.
        /// </summary>
        bool HasWizard = false;
        string Title = "";
        /// <summary>
        /// Title attribute of the "views" section; when several exist, the last one processed wins.
        /// </summary>
        string? _exploreTitle = null;
        string Description = "";
        private bool showLoader = true;
        /// <summary>
        /// Single task built from the current node; it is given to the workflow control bars in the
        /// MYTASKS section.
        /// </summary>
        List<TaskDto> _tasks = new List<TaskDto>();
        /// <summary>
        /// Set when a "views" section exists; it narrows the accordion column from col-md-12 to
        /// col-md-8 and adds the explore panel beside it.
        /// </summary>
        bool _existsViewsSections = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The loader is drawn next to the body, not instead of it. After ProcessParameters
            // sets Sections and while LoadInfo is still awaited, both appear.
            if (showLoader)
            {
                builder.OpenComponent<SharedUI.Shared.Common.MMLoaderGeneric>(0);
                builder.CloseComponent();
            }
            if (View != null && Sections != null)
            {
                builder.OpenComponent<PageTitle>(1);
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(3, Title)));
                builder.CloseComponent();

                // Visually hidden live region that announces the title to screen readers. It
                // renders on every render while Title is non-empty; _showInitialAlert forces it
                // once even with an empty title and is reset right after.
                if (!string.IsNullOrEmpty(Title) || _showInitialAlert)
                {
                    builder.OpenElement(4, "div");
                    builder.AddAttribute(5, "role", "alert");
                    builder.AddAttribute(6, "aria-live", "assertive");
                    builder.AddAttribute(7, "aria-busy", "false");
                    builder.AddAttribute(8, "style", "opacity:0;");
                    builder.AddAttribute(9, "aria-label", Title);
                    builder.CloseElement();
                    _showInitialAlert = false;
                }

                builder.OpenElement(11, "div");
                builder.OpenElement(13, "div");
                builder.OpenElement(15, "h1");
                // The tabindex and fixed id let OnAfterRenderAsync move focus to this heading
                // after the first render.
                builder.AddAttribute(16, "tabindex", "-1");
                builder.AddAttribute(17, "id", "titleManageView");
                builder.AddContent(19, Title);
                builder.CloseElement();
                builder.OpenElement(21, "p");
                builder.AddAttribute(22, "class", "lead");
                builder.AddContent(24, Description);
                builder.CloseElement();
                // The step descriptor is shown only in the MYTASKS section and only when the
                // breadcrumb has exactly three entries.
                if (State.CurrentContext.SectionKey.Equals("MYTASKS") && State.Breadcrumb.ListBreadcrumb.Count == 3)
                {
                    builder.OpenComponent<SharedUI.Shared.Common.MMStepDescriptor>(25);
                    builder.AddAttribute(26, "NodeType", Node?.TypeName);
                    builder.AddAttribute(27, "ProcessName", State?.CurrentProcessName);
                    builder.AddAttribute(28, "StepName", State?.CurrentStepName);
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "row");
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "col");
                builder.OpenComponent<SharedUI.Shared.Common.MenuToolBar>(36);
                builder.AddAttribute(37, "Node", Node);
                builder.AddAttribute(38, "HasWizard", HasWizard);
                builder.AddAttribute(39, "WizardMethod", WizardMethod);
                builder.CloseComponent();
                builder.CloseElement();
                if (State.CurrentContext.SectionKey.Equals("MYTASKS"))
                {
                    builder.OpenElement(40, "div");
                    builder.AddAttribute(41, "class", "col");
                    builder.OpenComponent<SharedUI.Shared.MyTasks.WorkflowControlBar>(43);
                    builder.AddAttribute(44, "Tasks", _tasks);
                    builder.AddAttribute(45, "IsBrowserSection", true);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "row");
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "list-group " + (_existsViewsSections ? "col-md-8" : "col-md-12") + " col-sm-12 col-xs-12");

                // index walks Sections; groupIndex counts top-level groups for element ids.
                // Example: sections [A, B(indent 2), C(indent 2), D] give A the id
                // accordion-button-view-id-0, B and C the ids -0-1 and -0-2, and D the id
                // accordion-button-view-id-1.
                int index = 0;
                int groupIndex = 0;
                Parameter section = null;
                while (index < Sections.Count)
                {
                    section = Sections[index];
                    string id = $"accordion-button-view-id-{groupIndex}";
                    // A section without a "collapse" attribute starts collapsed.
                    bool collapsed = section.GetAttributeValue<bool>("collapse", true);

                    builder.OpenElement(53, "div");
                    builder.AddAttribute(54, "class", "mm-accordions__container");
                    builder.AddAttribute(55, "tabindex", "-1");
                    builder.OpenElement(57, "div");
                    builder.AddAttribute(58, "class");
                    builder.AddAttribute(59, "tabindex", "-1");
                    builder.OpenElement(61, "h2");
                    builder.AddAttribute(62, "class");
                    builder.AddAttribute(63, "tabindex", "-1");
                    builder.OpenElement(65, "button");
                    builder.AddAttribute(66, "class", "mm-accordion__button mm-accordion-view__button");
                    builder.AddAttribute(67, "id", id);
                    builder.AddAttribute(68, "aria-controls", "section-" + id);
                    // aria-expanded, the two chevron spans and the section's class and style are
                    // all derived from the same collapsed flag, so they stay consistent at render
                    // time.
                    builder.AddAttribute(69, "aria-expanded", collapsed ? "false" : "true");
                    builder.AddAttribute(70, "data-toggle", "mm-collapse");
                    // Enter keys and clicks both delegate the actual toggling to JavaScript with
                    // the button id.
                    builder.AddAttribute(71, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => OpenHeader(e, id)));
                    builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpenHeader(id)));
                    builder.OpenElement(74, "span");
                    builder.AddAttribute(75, "tabindex", "-1");
                    builder.AddAttribute(76, "class", "mm-accordion__button-icon--close");
                    builder.AddAttribute(77, "style", "display:" + (collapsed ? "none;" : "inline;"));
                    builder.AddMarkupContent(79, "<i class=\"fa-solid fa-chevron-up\"></i>");
                    builder.CloseElement();
                    builder.OpenElement(81, "span");
                    builder.AddAttribute(82, "tabindex", "-1");
                    builder.AddAttribute(83, "class", "mm-accordion__button-icon--open");
                    builder.AddAttribute(84, "style", "display:" + (collapsed ? ";" : "none;"));
                    builder.AddMarkupContent(86, "<i class=\"fa-solid fa-chevron-up fa-rotate-180\"></i>");
                    builder.CloseElement();
                    // Top-level titles are shown as written in the configuration and fall back to
                    // the node name; nested titles are localized and fall back to the type name.
                    string title = section.GetAttributeValue("title", null);
                    if (title != null && title.Length > 0)
                    {
                        builder.AddContent(87, title);
                    }
                    else
                    {
                        builder.AddContent(88, Node?.Name);
                    }
                    builder.CloseElement();
                    builder.CloseElement();

                    // This section element is left open while the nested entries are emitted, so
                    // the children render inside the parent's content area; it is closed after the
                    // inner loop.
                    builder.OpenElement(90, "section");
                    builder.AddAttribute(91, "id", "section-" + id);
                    builder.AddAttribute(92, "class", "mm-accordion__content " + (collapsed ? "" : "mm-expander__content--opened"));
                    builder.AddAttribute(93, "aria-labelledby", id);
                    builder.AddAttribute(94, "aria-hidden", collapsed ? "true" : "false");
                    builder.AddAttribute(95, "data-toggle", "mm-expander-content");
                    builder.AddAttribute(96, "style", "display:" + (collapsed ? "none;" : "block;"));
                    builder.OpenComponent<ManageSectionsView>(98);
                    builder.AddAttribute(99, "Node", Node);
                    builder.AddAttribute(100, "Section", section);
                    builder.CloseComponent();

                    // Look ahead at the next entry to decide whether it belongs to this group.
                    index++;
                    if (index < Sections.Count)
                    {
                        section = Sections[index];
                        string indentLevel = section.GetAttributeValue("indentLevel", null);
                        int childIndex = 1;
                        // Consumes consecutive entries whose indentLevel is "2". The first entry
                        // that does not match stays at index, and the outer loop starts its next
                        // group with it.
                        while (indentLevel != null && indentLevel.Equals("2"))
                        {
                            string childId = $"accordion-button-view-id-{groupIndex}-{childIndex}";
                            collapsed = section.GetAttributeValue<bool>("collapse", true);

                            builder.OpenElement(101, "div");
                            builder.AddAttribute(102, "class", "mm-accordions__container");
                            builder.AddAttribute(103, "tabindex", "-1");
                            // A Kanban child is hidden until the shared state reports that the
                            // Kanban has elements; other children get an empty style.
                            builder.AddAttribute(104, "style", IsKanban(section) ? "display:" + (State.MercurySection.KanbanHasElements ? "block" : "none") + ";" : "");
                            builder.OpenElement(106, "div");
                            builder.AddAttribute(107, "class");
                            builder.AddAttribute(108, "tabindex", "-1");
                            builder.OpenElement(110, "h3");
                            builder.AddAttribute(111, "class", "mm-accordion-heading");
                            builder.AddAttribute(112, "tabindex", "-1");
                            builder.OpenElement(114, "button");
                            builder.AddAttribute(115, "class", "mm-accordion__button mm-accordion-view-l2__button");
                            builder.AddAttribute(116, "id", childId);
                            // Links the child button to its parent group's button id.
                            builder.AddAttribute(117, "data-parent", id);
                            builder.AddAttribute(118, "aria-controls", "section-" + childId);
                            builder.AddAttribute(119, "aria-expanded", collapsed ? "false" : "true");
                            builder.AddAttribute(120, "data-toggle", "mm-collapse");
                            builder.AddAttribute(121, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => OpenHeader(e, childId)));
                            builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpenHeader(childId)));
                            builder.OpenElement(124, "span");
                            builder.AddAttribute(125, "tabindex", "-1");
                            builder.AddAttribute(126, "class", "mm-accordion__button-icon--close");
                            builder.AddAttribute(127, "style", "display:" + (collapsed ? "none;" : "inline;"));
                            builder.AddMarkupContent(129, "<i class=\"fa-solid fa-chevron-up\"></i>");
                            builder.CloseElement();
                            builder.OpenElement(131, "span");
                            builder.AddAttribute(132, "tabindex", "-1");
                            builder.AddAttribute(133, "class", "mm-accordion__button-icon--open");
                            builder.AddAttribute(134, "style", "display:" + (collapsed ? ";" : "none;"));
                            builder.AddMarkupContent(136, "<i class=\"fa-solid fa-chevron-up fa-rotate-180\"></i>");
                            builder.CloseElement();
                            title = section.GetAttributeValue("title", null);
                            if (title != null && title.Length > 0)
                            {
                                builder.AddContent(137, (string)Localizer[title]);
                            }
                            else
                            {
                                builder.AddContent(138, Node?.TypeName);
                            }
                            builder.CloseElement();
                            builder.CloseElement();

                            builder.OpenElement(140, "section");
                            builder.AddAttribute(141, "id", "section-" + childId);
                            builder.AddAttribute(142, "class", "mm-accordion__content " + (collapsed ? "" : "mm-expander__content--opened"));
                            builder.AddAttribute(143, "aria-labelledby", childId);
                            builder.AddAttribute(144, "aria-hidden", collapsed ? "true" : "false");
                            builder.AddAttribute(145, "data-toggle", "mm-expander-content");
                            builder.AddAttribute(146, "style", "display:" + (collapsed ? "none;" : "block;"));
                            builder.OpenComponent<ManageSectionsView>(148);
                            builder.AddAttribute(149, "Node", Node);
                            builder.AddAttribute(150, "Section", section);
                            builder.CloseComponent();
                            // Closes the child's section, header container and outer container, in
                            // that order.
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();

                            childIndex++;
                            index++;
                            if (index < Sections.Count)
                            {
                                section = Sections[index];
                                indentLevel = section.GetAttributeValue("indentLevel", null);
                            }
                            else
                            {
                                // Stop when the list ends inside a group, so the outer loop also
                                // ends.
                                break;
                            }
                        }
                    }
                    // Closes the parent's section, its header container and its outer container.
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    groupIndex++;
                }
                builder.CloseElement();

                // The explore panel receives the view's display key and the title taken from the
                // "views" section.
                if (_existsViewsSections)
                {
                    builder.OpenComponent<SharedUI.Shared.Views.Specialized.ExploreDetailsSpecialized>(151);
                    builder.AddAttribute(152, "Node", Node);
                    builder.AddAttribute(153, "ViewKey", View.DisplayKey);
                    builder.AddAttribute(154, "Title", _exploreTitle);
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.OpenElement(156, "div");
                builder.AddAttribute(157, "class", "row");
                builder.OpenElement(159, "div");
                builder.AddAttribute(160, "class", "col");
                // Same toolbar repeated below the accordion.
                builder.OpenComponent<SharedUI.Shared.Common.MenuToolBar>(162);
                builder.AddAttribute(163, "Node", Node);
                builder.AddAttribute(164, "HasWizard", HasWizard);
                builder.AddAttribute(165, "WizardMethod", WizardMethod);
                builder.CloseComponent();
                builder.CloseElement();
                if (State.CurrentContext.SectionKey.Equals("MYTASKS"))
                {
                    builder.OpenElement(166, "div");
                    builder.AddAttribute(167, "class", "col");
                    builder.OpenComponent<SharedUI.Shared.MyTasks.WorkflowControlBar>(169);
                    builder.AddAttribute(170, "Tasks", _tasks);
                    builder.AddAttribute(171, "IsBrowserSection", true);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        
        protected override async Task OnInitializedAsync()
        {
            showLoader = true;
            #region Add Node to Pagebar
            // Node is read here without a null check, so the component requires the Node parameter
            // before initialization.
            _tasks = new List<TaskDto>()
            {
                new TaskDto()
                {
                    Oid = Node.Oid,
                    Title = Node.Name,
                    StepKey = State.StepKey,
                    TypeKey = Node.TypeKey,
                    QueueOid = State.QueueOid
                }
            };
            #endregion
            // Runs synchronously, before the first await, so Sections and Title are already set by
            // the time the render triggered at that await happens.
            ProcessParameters();
            await LoadInfo();
            showLoader = false;
        }

        /// <summary>
        /// Focus is moved to the page heading only after the first render, when the element exists.
        /// </summary>
        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
                JsRuntime?.InvokeVoidAsync("generics.focusHeader", new string[] { "titleManageView" });
            return base.OnAfterRenderAsync(firstRender);
        }

        void ProcessParameters()
        {
            // With a null view or an empty XmlConfig, Title, Description and Sections keep their
            // defaults, and the body never renders.
            if (View != null)
            {
                string xmlDisplayConfig = View.XmlConfig;
                if (xmlDisplayConfig != null && xmlDisplayConfig.Length > 0)
                {
                    var displayMngr = DisplayInfoManager.LoadXml(xmlDisplayConfig);
                    if(displayMngr != null)
                    {
                        var titleConfig = displayMngr?.GetParameter("titleSuffix");
                        // Example: type name "Invoice" with titleSuffix "Details" gives "Invoice
                        // Details"; a missing suffix leaves the type name followed by a space.
                        Title = Node?.TypeName + " " + titleConfig?.Value;

                        var descriptionConfig = displayMngr?.GetParameter("description");
                        Description = descriptionConfig?.Value;

                        List<Parameter>? sectionsOfConfig = displayMngr?.GetParameters("section");
                        // Sections is created only when the configuration has at least one
                        // "section" parameter.
                        if(sectionsOfConfig != null && sectionsOfConfig.Count > 0)
                        {
                            Sections = new List<Parameter>();
                            foreach (var option in sectionsOfConfig)
                            {
                                // Entries with type "views" are kept out of the accordion and
                                // instead switch on the side panel and provide its title.
                                if (!option.GetAttributeValue("type", null).Equals("views"))
                                {
                                    Sections.Add(option);
                                }
                                else
                                {
                                    _exploreTitle = option.GetAttributeValue("title", null);
                                    _existsViewsSections = true;
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Public flag that forces the hidden alert to be rendered once, even when the title is
        /// empty.
        /// </summary>
        public bool _showInitialAlert = false;

        async Task LoadInfo()
        {
            try
            {
                // The request runs only while Model is unset.
                if (Model == null)
                {
                    // The region is fixed to WIZARD; the section key and XPath come from the
                    // current context and are placed into the query string as they are.
                    string steps = $"api/methods?section={State.CurrentContext?.SectionKey}&region=WIZARD&xpathContext={State.CurrentContext?.XPath}";

                    var repo = await Repository.Get<MethodsVm>(steps);
                    if (repo != null)
                    {
                        // An error response or an empty method list leaves HasWizard false, so the
                        // toolbars render without a wizard.
                        if (!repo.Error)
                        {
                            Model = repo.Response;
                            if(Model != null && Model.Methods.Count > 0)
                            {
                                WizardMethod = Model?.Methods.Last();
                                HasWizard = true;
                            }
                        }
                    }

                }
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // A missing access token sends the browser to the authentication flow instead of
                // showing the page.
                exception.Redirect();
            }
            catch (Exception exe)
            {
                // Other failures are only written to the console; initialization continues and the
                // loader is still cleared.
                System.Console.WriteLine("M_ERROR: " + exe.Message);
            }

        }

        bool flag = false;

        private void OnChange()
        {
            flag = !flag;
        }

        /// <summary>
        /// Clicking a header passes the button id to the JavaScript toggle; the returned task is
        /// not awaited.
        /// </summary>
        private void OnOpenHeader(string oid)
        {
            try
            {
                JsRuntime?.InvokeVoidAsync("openToggleHeader", oid);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only Enter and NumpadEnter toggle the header; every other key is ignored.
        /// </summary>
        public void OpenHeader(KeyboardEventArgs e, string oid)
        {
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                try
                {
                    JsRuntime?.InvokeVoidAsync("openToggleHeader", oid);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// True only for a section of type "component" whose component attribute contains
        /// "MethodsKanban".
        /// </summary>
        bool IsKanban(Parameter section)
        {
            string type = section.GetAttributeValue("type", null);
            if (type != null && type == "component")
            {
                string component = section.GetAttributeValue("component", null);
                return component.Contains("MethodsKanban");
            }

            return false;
        }
    }
}
