/*
 * Renders a grid's rows as a Bootstrap accordion where one row at a time can be expanded to host a
 * method-controls manager for that row. It also renders a hidden button and a modal that host a
 * manager for a chosen row or global action. Clicking a row header toggles that row's
 * `MethodLoaded` flag and clears it on the others, so only the open row's manager is rendered and
 * loaded. An action with a `DisplayKey` opens the modal through a JS click on the hidden button
 * and is kept in `_currentRowAction`, which the modal body reads on each render; the save and
 * close handlers clear it, hide the modal through JS and notify the parent. The component
 * re-renders whenever the shared app state raises `ChangeState`, subscribed in `OnInitialized` and
 * removed in `Dispose`.
 */
using Metis.Domain.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Blazored.LocalStorage;

using Metis.Domain.Grid;
using Microsoft.JSInterop.Infrastructure;
using SharedUI.Helpers;
using SharedUI.Shared.Common;
using SharedUI.Shared.Methods.Controls.Common;
using System.Net.Http;
using System.Net.Http.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SharedUI.Shared.Methods.Controls.Grid
{
    public class MMMethodEditor : ComponentBase, IDisposable
    {
        /// <summary>
        /// Shared app state: `CurrentContext` supplies the identity and XPath that child contexts
        /// are derived from, and its `ChangeState` event forces a re-render.
        /// </summary>
        [Inject] private MMAppState State { get; set; }
        [Inject] private HttpClient HttpClient { get; set; }
        [Inject] private IJSRuntime JS { get; set; }

        /// <summary>
        /// Null renders a loading placeholder, one or more rows render the accordion, and null or
        /// empty `Rows` render the no-information message.
        /// </summary>
        [Parameter] public BrabeniaGridVm BrabeniaGrid { get; set; }
        [Parameter] public Metis.Domain.Common.Controls.MultipleControl Control { get; set; }
        /// <summary>
        /// While non-null, every parameter update runs this action through `RowActionHandler` and
        /// then raises `OnGlobalActionExecuted`.
        /// </summary>
        [Parameter] public Metis.Domain.Grid.ActionButton ExecuteGlobalAction { get; set; }
        [Parameter] public EventCallback OnGlobalActionExecuted { get; set; }
        [Parameter] public EventCallback OnRowActionExecuted { get; set; }
        [Parameter] public EventCallback OnActionExecuted { get; set; }
        [Parameter] public EventCallback OnAccordeonSaved { get; set; }
        [Parameter] public EventCallback OnAccordeonRefreshRequest { get; set; }

        /// <summary>
        /// Last seen `Control.ViewMode` text, kept so a parameter update re-renders only when the
        /// view mode actually changes.
        /// </summary>
        private string Mode { get; set; } = string.Empty;

        private bool showEModal { get; set; } = false;
        private bool showRModal { get; set; } = false;

        private ActionButton _currentAction;
        /// <summary>
        /// Action shown in the modal; while null the modal body is rendered empty.
        /// </summary>
        private ActionButton _currentRowAction;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (BrabeniaGrid is null)
            {
                builder.OpenComponent<MMControlLoading>(0);
                builder.CloseComponent();
            }
            else if (BrabeniaGrid.Rows?.Count > 0)
            {
                // The container id is reused as each panel's `data-bs-parent`, so Bootstrap also
                // keeps at most one panel open in the browser.
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "accordion accordion-flush");
                builder.AddAttribute(3, "id", $"mm-grid-method-{Control.ClientId}");

                foreach (var row in BrabeniaGrid.Rows)
                {
                    // Title is every attribute value joined with a leading space, e.g. values "A"
                    // and "B" give " A B"; with no attributes it stays empty and the header falls
                    // back to `row.Name`.
                    string title = string.Empty;
                    if (row.Attributes.Count > 0)
                    {
                        foreach (var attribute in row.Attributes)
                        {
                            title = $"{title} {attribute.Value}";
                        }
                    }

                    builder.OpenElement(5, "div");
                    builder.AddAttribute(6, "class", "accordion-item");

                    builder.OpenElement(8, "h2");
                    builder.AddAttribute(9, "class", "accordion-header");
                    builder.OpenElement(11, "button");
                    // The same click toggles the flag in C# and triggers Bootstrap's collapse via
                    // `data-bs-toggle`; the classes below are derived from the flag so a re-render
                    // keeps the DOM in step with it.
                    builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadMethodForRow(row)));
                    builder.AddAttribute(13, "style", "font-weight: 700;");
                    builder.AddAttribute(14, "class", "accordion-button " + (row.MethodLoaded ? "" : "collapsed"));
                    builder.AddAttribute(15, "type", "button");
                    builder.AddAttribute(16, "data-bs-toggle", "collapse");
                    builder.AddAttribute(17, "data-bs-target", $"#mm-row-{row.Oid}");
                    builder.AddAttribute(18, "aria-expanded", row.MethodLoaded.ToString().ToLower());
                    builder.AddAttribute(19, "aria-controls", "flush-collapseOne");
                    builder.AddContent(21, string.IsNullOrEmpty(title) ? row.Name : title);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(23, "div");
                    builder.AddAttribute(24, "id", $"mm-row-{row.Oid}");
                    builder.AddAttribute(25, "class", "accordion-collapse collapse " + (row.MethodLoaded ? "show" : ""));
                    builder.AddAttribute(26, "data-bs-parent", $"#mm-grid-method-{Control.ClientId}");
                    builder.OpenElement(28, "div");
                    builder.AddAttribute(29, "class", "accordion-body");

                    // Only the expanded row gets a manager, so collapsed rows never load their
                    // method.
                    if (row.MethodLoaded)
                    {
                        // Example: identity "ctx_3" with row Oid 12 gives "ctx_3_12"; XPath
                        // "/root" with row key "K" gives "/root/K".
                        string contextIdentity = $"{State.CurrentContext.Identity}_{row.Oid}";
                        string contextXpath = State.CurrentContext.XPath + "/" + row.Key;

                        builder.OpenElement(31, "div");
                        builder.AddAttribute(32, "class", "mm-accordion-margin");
                        builder.OpenComponent<MMMethodControlsManager>(34);
                        builder.AddAttribute(35, "Key", Control.MethodKey);
                        builder.AddAttribute(36, "NodeId", row.Oid);
                        builder.AddAttribute(37, "ContextIdentity", contextIdentity);
                        builder.AddAttribute(38, "ContextXpath", contextXpath);
                        builder.AddAttribute(39, "LoadByKey", true);
                        builder.AddAttribute(40, "AddtoBreadcrum", false);
                        builder.AddAttribute(41, "ShowMethodName", false);
                        builder.AddAttribute(42, "OpenFromModal", false);
                        // A case-insensitive "readonly" view mode is passed as "readOnly"; every
                        // other mode is passed as "editable".
                        builder.AddAttribute(43, "Mode", Control.ViewMode.ToString().ToLower() == "readonly" ? "readOnly" : "editable");
                        builder.AddAttribute(44, "ChangeViewMode", true);
                        builder.AddAttribute(45, "StartKind", "GridMethodEditor");
                        builder.AddAttribute(46, "GridRowActions", row.EditGridActions);
                        // Actions picked inside the row's manager come back through
                        // `RowActionHandler`, which opens the modal for them.
                        builder.AddAttribute(47, "OnSelectRowAction", EventCallback.Factory.Create<ActionButton>(this, RowActionHandler));
                        builder.AddAttribute(48, "OnCloseModalAfterSave", EventCallback.Factory.Create(this, CloseMethod));
                        builder.AddAttribute(49, "OnMethodSaved", EventCallback.Factory.Create(this, RowActionExecutedHandler));
                        builder.AddAttribute(50, "OnAccordeonMethodSaved", EventCallback.Factory.Create(this, MethodAccordeonSaved));
                        builder.AddAttribute(51, "OnAccordeonRefreshRequest", EventCallback.Factory.Create(this, RefreshAccordeonAsync));
                        builder.CloseComponent();
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<NoInformationMessage>(52);
                builder.CloseComponent();
            }

            // Hidden trigger (`d-none`) that `RowActionHandler` clicks through JS to open the
            // modal; ids carry `Control.ClientId` so several editors on one page do not collide.
            builder.OpenElement(53, "button");
            builder.AddAttribute(54, "type", "button");
            builder.AddAttribute(55, "id", $"mm-multiple-control-reditor-btn-modal-open-{Control.ClientId}");
            builder.AddAttribute(56, "class", "btn btn-primary d-none");
            builder.AddAttribute(57, "data-bs-toggle", "modal");
            builder.AddAttribute(58, "data-bs-target", $"#mm-multiple-control-reditor-modal-{Control.ClientId}");
            builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickReditor));
            builder.AddMarkupContent(61, "Launch demo modal");
            builder.CloseElement();

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "modal fade");
            builder.AddAttribute(65, "id", $"mm-multiple-control-reditor-modal-{Control.ClientId}");
            builder.AddAttribute(66, "data-bs-backdrop", "static");
            builder.AddAttribute(67, "tabindex", "-1");
            builder.AddAttribute(68, "aria-hidden", "true");
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "modal-dialog modal-dialog-scrollable modal-lg");
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "modal-content");

            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "modal-header");
            builder.OpenElement(79, "button");
            builder.AddAttribute(80, "type", "button");
            builder.AddAttribute(81, "id", $"mm-multiple-control-reditor-btn-modal-close-{Control.ClientId}");
            builder.AddAttribute(82, "class", "btn-close mm-btn-close-modal");
            builder.AddAttribute(83, "data-bs-dismiss", "modal");
            builder.AddAttribute(84, "aria-label", "Close");
            // Closing here only hides the modal through JS; `_currentRowAction` stays set until
            // `CloseMethod` or `RowActionExecutedHandler` clears it.
            builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CloseMethodRowModalHanlder()));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "modal-body");
            if (_currentRowAction is not null)
            {
                // Takes the last "_"-separated segment of the identity, e.g. "ctx_3_12" gives 12;
                // a non-numeric segment leaves 0. The value is only shown in debug output.
                int.TryParse(State.CurrentContext.Identity.Split("_").LastOrDefault(), out int contextOid);

                if (State.IsDebugMode)
                {
                    builder.OpenElement(91, "p");
                    builder.AddContent(93, "Action: ");
                    builder.AddContent(94, _currentRowAction.Name);
                    builder.AddContent(95, " | DisplayKey: ");
                    builder.AddContent(96, _currentRowAction.DisplayKey);
                    builder.AddContent(97, " | ContextOid: ");
                    builder.AddContent(98, _currentRowAction.Oid);
                    builder.AddContent(99, " or ");
                    builder.AddContent(100, contextOid);
                    builder.CloseElement();
                }

                // A row action without a `DisplayKey` leaves the modal body empty.
                if (!string.IsNullOrEmpty(_currentRowAction.DisplayKey))
                {
                    builder.OpenComponent<MMMethodControlsManager>(101);
                    builder.AddAttribute(102, "LoadByKey", true);
                    builder.AddAttribute(103, "Key", _currentRowAction.DisplayKey);
                    builder.AddAttribute(104, "NodeId", _currentRowAction.Oid);
                    builder.AddAttribute(105, "ContextIdentity", _currentRowAction.Identity);
                    builder.AddAttribute(106, "ContextXpath", _currentRowAction.XPath);
                    builder.AddAttribute(107, "StartKind", "GridMethodEditor");
                    builder.AddAttribute(108, "AddtoBreadcrum", false);
                    builder.AddAttribute(109, "OpenFromModal", true);
                    builder.AddAttribute(110, "IdModal", $"mm-multiple-control-reditor-modal-{Control.ClientId}");
                    builder.AddAttribute(111, "OnCloseModalAfterSave", EventCallback.Factory.Create(this, CloseMethod));
                    // Both save paths go to `CloseMethod`, so a save in the modal clears the
                    // action, hides the modal and notifies the parent.
                    builder.AddAttribute(112, "OnMethodSaved", EventCallback.Factory.Create(this, CloseMethod));
                    builder.CloseComponent();
                }
            }
            builder.CloseElement();

            builder.AddMarkupContent(113, "<div class=\"modal-footer\"></div>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        public void Dispose()
        {
            // Unsubscribing stops the shared state from calling `StateHasChanged` on a disposed
            // component and from keeping it referenced.
            State.ChangeState -= StateHasChanged;
        }
        protected override void OnInitialized()
        {
            State.ChangeState += StateHasChanged;
        }
        /// <summary>
        /// Passes the nested manager's refresh request straight to the parent.
        /// </summary>
        private async Task RefreshAccordeonAsync() 
        {
            await OnAccordeonRefreshRequest.InvokeAsync();
        }
        protected override async Task OnParametersSetAsync()
        {
            // Compares the view mode as text; on a change it stores the new mode and requests a
            // render, and global actions are handled on every update either way.
            if (Mode != Control.ViewMode.ToString())
            {
                Mode = Control.ViewMode.ToString();

                StateHasChanged();
            }
            await ManageGlobalActions();
        }
        private async Task ManageGlobalActions()
        {
            if (ExecuteGlobalAction is not null)
            {
                _currentAction = ExecuteGlobalAction;
                await RowActionHandler(ExecuteGlobalAction);
                await OnGlobalActionExecuted.InvokeAsync();
            }
            else 
            {

            }
        }
        private async Task GlobalActionExecutedHandler()
        {
            _currentAction = null;
            await OnActionExecuted.InvokeAsync();
        }
        private async Task RowActionHandler(ActionButton action)
        {
             // Only actions with a `DisplayKey` open the modal; others are ignored. The modal body
             // picks up `_currentRowAction` on the render that follows this handler.
             if (!string.IsNullOrEmpty(action.DisplayKey))
            {

                // Clicks the hidden open button so Bootstrap's `data-bs-toggle` shows the modal
                // with this editor's id.
                await JS.ElementClick($"#mm-multiple-control-reditor-btn-modal-open-{Control.ClientId}");
                _currentRowAction = action;
            }
            else
            {
            }
        }
        private async Task CloseMethod()
        {
            // Used after a save in the modal or the row's close-after-save: clears the action,
            // hides the modal, then raises `OnActionExecuted`.
            _currentRowAction = null;
            await CloseMethodRowModalHanlder();
            await OnActionExecuted.InvokeAsync();
        }
        private async Task RowActionExecutedHandler()
        {
            // Used as the row manager's save callback: clears the modal action and notifies the
            // parent without closing any modal.
            _currentRowAction = null;
            await OnActionExecuted.InvokeAsync();
        }
        /// <summary>
        /// Raised by the expanded row's manager after a save and forwarded to the parent through
        /// `OnAccordeonSaved`.
        /// </summary>
        private async Task MethodAccordeonSaved()
        {
            var row = BrabeniaGrid.Rows.Find(r => r.MethodLoaded);

            await OnAccordeonSaved.InvokeAsync();
        }
        private async Task CloseMethodModalHanlder()
        {
            _currentAction = null;
            await OnGlobalActionExecuted.InvokeAsync();
        }
        private async Task CloseMethodRowModalHanlder()
        {

            // Passes the modal id without "#" to the page-level `closeModal` function, then calls
            // `BodyModalstate` with false.
            await JS.InvokeVoidAsync("closeModal", "mm-multiple-control-reditor-modal-" + Control.ClientId);
            await JS.InvokeVoidAsync("BodyModalstate", false);
        }
        private void OnClickReditor()
        {

        }
        public Task LoadMethodForRow(BrabeniaRowDto row)
        {
            // Flips the clicked row's flag; the loop then clears every other row, so at most one
            // row is expanded. Example: rows 1, 2 and 3 with row 2 open, clicking row 3 opens 3
            // and closes 2, and clicking row 3 again closes all rows.
            row.MethodLoaded = row.MethodLoaded ? false : true;

            foreach (var item in BrabeniaGrid.Rows)
            {
                if (item.Oid != row.Oid)
                {
                    item.MethodLoaded = false;
                }
            }

            // No asynchronous work is done; the calling event callback re-renders the component
            // afterwards.
            return Task.CompletedTask;
        }
    }
}
