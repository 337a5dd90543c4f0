/*
 * Renders a multiple-value control as a grid editor or a method editor, chosen by
 * Control.GridKind, over a MetisGridVm deserialized from the control's JSON value. Rows are sorted
 * by the first model order column. The grid is fetched again through _controlValueManager when
 * child editors report executed actions, saves or deletions, and each refresh ends by notifying
 * the control that its value changed. Editable mode wraps the editor in MMControlContainer with
 * global action buttons and a modal that hosts MMMethodControlsManager, while read-only mode shows
 * a label and a read-only editor. Control is only cast from BControl in OnInitializedAsync, so a
 * loading placeholder renders until then.
 */
using Metis.Domain;
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Definitions;
using Metis.Domain.Common.Extensions;
using Metis.Domain.Enums;
using Metis.Domain.Grid;
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Methods.Controls.Grid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SharedUI.Shared.Methods.Controls
{
    /// <summary>
    /// The route attribute makes the component reachable at this path as well as usable as a child
    /// control.
    /// </summary>
    [Route("/MultipleControlGrid")]
    public class MMMultipleControl : MMBaseControl
    {
        /// <summary>
        /// Captured only when the editable fragment renders a "grid" kind editor.
        /// TrySaveGridDirtyRows and ValidateDirtyValidRows treat a null reference as success, but
        /// ReloadGridControlAsync dereferences it directly.
        /// </summary>
        public MMGridEditor _multiGridControl;
        /// <summary>
        /// Captured whenever a "method" kind editor is rendered, in either the editable or the
        /// read-only layout.
        /// </summary>
        public MMMethodEditor _multiMethodControl;
        /// <summary>
        /// Created once on the first render and handed to the JS helper together with the control's
        /// client id and prefix.
        /// </summary>
        public DotNetObjectReference<MMMultipleControl> RefControl;
        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; }
        /// <summary>
        /// Set by ActionClickedAsync to a copy of the clicked action's Oid, Identity, XPath and
        /// DisplayKey. While it is non-null, the modal body renders MMMethodControlsManager, and
        /// CloseModalMethod clears it again.
        /// </summary>
        [Parameter]
        public ActionButton MethodParamas { get; set; }



        /// <summary>
        /// Null until OnInitializedAsync casts BControl, which is why BuildRenderTree checks it
        /// first.
        /// </summary>
        private MultipleControl Control { get; set; }
        private List<Values> Elements = new List<Values>();
        private string ReadonlyValue = "";
        /// <summary>
        /// _modalDisplay, _modalClass and _showModal change together: SetCurrentMethod opens the
        /// modal and CloseModalMethod closes it.
        /// </summary>
        private string _modalDisplay = "none";
        private string _modalClass = string.Empty;
        private bool _showModal = false;
        private bool _saving = false;
        /// <summary>
        /// Passed to MMControlContainer as IsLoading so the container can reflect a reload in
        /// progress.
        /// </summary>
        private bool _isLoading = false;
        private string _modalId = "";
        public List<IDictionary> Registros { get; set; }

        /// <summary>
        /// MetisGrid a mostrar
        /// </summary>
        public MetisGridVm MetisGrid { get; set; }

        /// <summary>
        /// Latest grid fetched by LoadDataAsync. RefreshAccordeonAsync shows it again without a new
        /// fetch, including after LoadDataAsync(true) stored it without displaying it.
        /// </summary>
        private MetisGridVm _metisGridFromDB { get; set; }
        /// <summary>
        /// Passed to the editors as ExecuteGlobalAction; GlobalActionExecuted resets it to null
        /// once an editor reports the action done.
        /// </summary>
        private ActionButton GlobalActionToExecute { get; set; } = null;

        /// <summary>
        /// Copied from MetisGrid.GlobalActions only during initialization, so later reloads do not
        /// change the buttons shown.
        /// </summary>
        private List<ActionButton> GlobalActions { get; set; }

        /// <summary>
        /// Taken from the grid's OrderByColumns in LoadContextValue; OrderGrid uses only its first
        /// entry.
        /// </summary>
        private List<OrderByColumn> ModelOrder { get; set; }

        /// <summary>
        /// When the control is recovering data, its RecoveredData JSON is used instead of the event
        /// value, and the flag is cleared so the next change reads e.Value again. Unlike the load
        /// paths, this path does not reorder the rows.
        /// </summary>
        protected override Task ControlValueChanged(object sender, ControlValueEventArg e)
        {
            MetisGrid = null;
            if (Control.IsRecoveringData)
            {
                MetisGrid = JsonConvert.DeserializeObject<MetisGridVm>(Control.RecoveredData);
                Control.IsRecoveringData = false;
            }
            else
            {
                MetisGrid = JsonConvert.DeserializeObject<MetisGridVm>(e.Value);
            }    
            StateHasChanged();
            MetisGrid.ValidateRows();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs the base initialization first, because BControl must be available before it is cast
        /// to MultipleControl. A BControl of any other type throws InvalidCastException here.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            Control = (MultipleControl)BControl;
            await LoadContextValue();

            // GlobalActions stays null when the initial value is missing or carries no global
            // actions.
            if (MetisGrid != null && MetisGrid.GlobalActions != null)
            {
                GlobalActions = MetisGrid.GlobalActions;
            }

            // A control that observes another control starts as not loaded. LoadControlValueAsync
            // then marks it loaded once the triggering value has been applied.
            Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
        }

        /// <summary>
        /// Marks the control loaded only after the base class has loaded the value for the trigger.
        /// </summary>
        protected override async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
        {
            await base.LoadControlValueAsync(triggerValue, isSearch);
            Control.Loaded = true;
        }

        /// <summary>
        /// Does nothing when the control has no stored value. Otherwise it deserializes the grid,
        /// calls Undirty on every row, keeps the grid's order columns and sorts.
        /// </summary>
        protected override Task LoadContextValue()
        {
            if (Control?.ControlValue?.item.value == null)
                return Task.CompletedTask;
            
            MetisGrid = JsonConvert.DeserializeObject<MetisGridVm>(Control?.ControlValue.item.value);
            MetisGrid.Rows.ForEach(r => r.Undirty());
            ModelOrder = MetisGrid.OrderByColumns;
            OrderGrid();
            return Task.CompletedTask;
        }



        /// <summary>
        /// Actions with a DisplayKey are shown in the modal. The JS call targets the hidden button
        /// built in BuildMethodControl, whose onclick runs SetCurrentMethod to show the modal, so
        /// the id formats must stay identical. Any other action is passed to the grid editor's row
        /// action launcher, which is skipped when no grid editor is captured.
        /// </summary>
        private async Task ActionClickedAsync(ActionButton action)
        {
            if (action?.DisplayKey != null)
            {
                MethodParamas = new ActionButton()
                {
                    Oid = action.Oid,
                    Identity = action.Identity,
                    XPath = action.XPath,
                    DisplayKey = action.DisplayKey,
                };

                await JS.OpenModal($"mm-multiple-control-meditor-modal-button-{Control.ClientId}");

            }
            else
            {
                _multiGridControl?.RowActionsLauncher(action);
            }
        }

        /// <summary>
        /// Only flips the modal state; the modal's content depends on MethodParamas, which
        /// ActionClickedAsync has already set.
        /// </summary>
        private void SetCurrentMethod()
        {
           

            _modalClass = "show";
            _modalDisplay = "block";
            _showModal = true;
        }

        /// <summary>
        /// Clearing MethodParamas removes MMMethodControlsManager from the modal body. The page
        /// body's modal state is reset through JS, and then the grid is fetched and shown again, so
        /// edits made in the modal appear in the list.
        /// </summary>
        private async Task CloseModalMethod()
        {
            _isLoading = true;
            _showModal = false;
            MethodParamas = null;
            _modalClass = "";
            _modalDisplay = "none";
            await JS.InvokeVoidAsync("BodyModalstate", false);
            await LoadDataAsync();
            StateHasChanged();
            _isLoading = false;
        }

        /// <summary>
        /// Reloads with externalSaving false so the freshly fetched grid replaces MetisGrid.
        /// _saving is set around the reload and a render is requested before it starts.
        /// </summary>
        private async Task MethodSavedAsync()
        {
            _saving = true;
            StateHasChanged();
            await LoadDataAsync(false);
            _saving = false; 
        }

        /// <summary>
        /// Row validation in the grid editor is forwarded as a value change of the control.
        /// </summary>
        private void MethodValidationAsync()
        {
            Control.NotifyValueChanged();
        }

        private void GlobalActionExecuted()
        {
            GlobalActionToExecute = null;
        }

        /// <summary>
        /// Sorts MetisGrid.Rows in place by the first ModelOrder entry and leaves the order
        /// untouched when there is none or the grid is null.
        /// </summary>
        public Task OrderGrid()
        {
            if (MetisGrid == null)
                return Task.CompletedTask;

            OrderByColumn attr = ModelOrder?.FirstOrDefault();


            var column = MetisGrid.Columns.Where(c => !string.IsNullOrEmpty(c.SortByDirection)).FirstOrDefault();
            if (attr!= null)
            {
                // Both keys come from the same column, so A and B share a runtime type and the
                // casts match. List.Sort is not stable, so rows with equal keys may change their
                // relative order.
                MetisGrid.Rows.Sort((a, b) =>
                {
                    int Result = 0;
                    object A = GetKeyVal(a, attr);
                    object B = GetKeyVal(b, attr);

                    // The direction is lower-cased, so "ASC", "A", "desc" and "D" all match. Any
                    // other direction gives 0 for every pair, which imposes no order.
                    switch (attr.Direction.OrEmpty("").ToLower())
                    {
                        // Ascending compares A to B. For Int keys 3 and 7, 3 is less than 7 gives
                        // -1, so the row with 3 comes first.
                        case "a":
                        case "asc":
                            if (A is decimal)
                                Result = ((decimal)A).CompareTo((decimal)B);
                            else if (A is double)
                                Result = ((double)A) > (double)B ? 1 : (((double)A) == (double)B ? 0 : -1);
                            else if (A is int)
                                Result = ((int)A) > (int)B ? 1 : (((int)A) == (int)B ? 0 : -1);
                            else
                                Result = ((string)A).CompareTo((string)B);
                            break;
                        // Descending swaps the operands. For the same keys 3 and 7, 7 is greater
                        // than 3 gives 1, so the row with 3 sorts after the row with 7.
                        case "d":
                        case "desc":
                            if (A is decimal)
                                Result = ((decimal)B).CompareTo((decimal)A);
                            else if (A is double)
                                Result = ((double)B) > (double)A ? 1 : (((double)B) == (double)A ? 0 : -1);
                            else if (A is int)
                                Result = ((int)B) > (int)A ? 1 : (((int)B) == (int)A ? 0 : -1);
                            else
                                Result = ((string)B).CompareTo((string)A);
                            break;
                    }

                    return Result;
                });
            }



            return Task.CompletedTask;
        }
        /// <summary>
        /// Builds the sort key for one row. The column is found by KeyAlias and the attribute value
        /// by Key, both matched against the order key. The text is converted according to the
        /// column's DataType, so numeric columns compare as numbers rather than as strings.
        /// </summary>
        private object GetKeyVal(MetisRowDto a, OrderByColumn attr)
        {
            MetisColumn c = MetisGrid?.Columns.FirstOrDefault(c => c.KeyAlias == attr.Key);
            object Val = a.Attributes?.FirstOrDefault(att => att.Key == attr.Key).Value;
            // Without a matching column, the value compares as text.
            if (c == null)
                return Val.OrEmpty("");
            switch (c.DataType)
            {
                // Double and Money both parse to double using the current culture. For example,
                // "12.5" becomes 12.5, and text that does not parse, such as "abc", becomes 0, so
                // it sorts as zero.
                case DataType.Double:
                case DataType.Money:
                    if (double.TryParse(Val.OrEmpty(""), out double doubleRes))
                        return doubleRes;
                    return 0d;
                // Int values that fail to parse, including "3.5", become 0.
                case DataType.Int:
                    if (int.TryParse(Val.OrEmpty(""), out int intRes))
                        return intRes;
                    return 0;
                case DataType.Decimal:
                    if (decimal.TryParse(Val.OrEmpty(""), out decimal decimalRes))
                        return decimalRes;
                    return 0M;
                // Every other data type is compared as a string.
                default:
                    return Val.OrEmpty("");
            }
        }
        //Es llamado después de ejecutada una acción o eliminado una o más filas
        private async Task ActionExecutedHandler()
        {
            // Refreshes and displays the grid after a row action, a deletion or a row save
            // reported by a child editor.
            await LoadDataAsync();
        }

        //Es llamado después de guardado un accordeon externo
        private async Task ExternalAccordeonSaved()
        {
            // Passes externalSaving so the fresh data is cached but MetisGrid stays as shown.
            // RefreshAccordeonAsync can display the cached data later.
            await LoadDataAsync(true);
        }

        /// <summary>
        /// Shows the last fetched grid again, sorts it and notifies the control, without querying
        /// the backend.
        /// </summary>
        private async Task RefreshAccordeonAsync()
        {
            if(Control != null)
            {
                MetisGrid = null;
                MetisGrid = _metisGridFromDB;
                await OrderGrid();
                await Control.NotifyValueChanged();
            }
        }

        /// <summary>
        /// Requires the grid editor to have been rendered, since _multiGridControl is used without
        /// a null check.
        /// </summary>
        public async Task ReloadGridControlAsync()
        {
            _multiGridControl.Reload();
            StateHasChanged();
        }

        /// <summary>
        /// Carga los datos del multi control desde la BD y establece el resultado en la variable MetisGrid
        /// </summary>
        /// <returns></returns>
        public async Task LoadDataAsync(bool externalSaving = false)
        {
            if (Control != null)
            {
                MetisGridVm result =
                    await _controlValueManager.GetGridControlValue(
                        Control.MethodOid,
                        Control.Oid,
                        State.CurrentContext?.Identity);

                _metisGridFromDB = result;
                if (!externalSaving)
                {
                    // The MethodLoaded flag moves from the currently shown grid to the fetched row
                    // with the same Oid, so the row whose method was open stays marked after the
                    // reload.
                    var rowLoaded = MetisGrid?.Rows.FirstOrDefault(r => r.MethodLoaded);
                    if (rowLoaded != null)
                    {
                        var Nuevo = _metisGridFromDB.Rows.FirstOrDefault(r => r.Oid == rowLoaded.Oid);
                        if (Nuevo != null)
                        {
                            Nuevo.MethodLoaded = rowLoaded.MethodLoaded;
                        }
                    }
                    MetisGrid = null;
                    MetisGrid = _metisGridFromDB;
                }
                await OrderGrid();
                await Control.NotifyValueChanged();
            }
        }

        /// <summary>
        /// Recarga MetisGrid desde la BD conservando las filas con errores
        /// </summary>
        public async Task RefreshDataAsync()
        {
            if (Control?.SilentReload == true) //Consulta silenciosa hacia la BD
            {

                MetisGridVm result =
                    await _controlValueManager.GetGridControlValue(
                        Control.MethodOid,
                        Control.Oid,
                        State.CurrentContext?.Identity);
                MetisGridVm metisGrid = result;
                List<MetisRowDto> RowsWithErrors = MetisGrid?.Rows.Where(r => r.Messages != null && r.Messages.Count() > 0).ToList();

                MetisGrid = metisGrid;
                if (RowsWithErrors?.Count > 0)
                {
                    MetisGrid.Rows.InsertRange(0, RowsWithErrors);
                }
                await OrderGrid();
                await Control.NotifyValueChanged();
            }
        }

        /// <summary>
        /// Retorna MetisGrid cargado desde la BD
        /// </summary>
        public async Task<MetisGridVm> LoadDataAsyncMG()
        {
            if (Control != null)
            {
                
                MetisGrid = null;
                MetisGridVm result =
                    await _controlValueManager.GetGridControlValue(
                        Control.MethodOid,
                        Control.Oid,
                        State.CurrentContext?.Identity);
                MetisGrid = result;
                return MetisGrid;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Besides answering the question, in read-only mode this drops every row flagged
        /// AddedAsNew from MetisGrid on each call, and it is called during rendering.
        /// </summary>
        protected override bool IsReadOnly()
        {
            if (Control?.ViewMode == MethodViewMode.ReadOnly)
            {
                if(MetisGrid != null)
                {
                    MetisGrid.Rows = MetisGrid.Rows.Where(r => !r.AddedAsNew).ToList();
                }
                     
            }
            return Control?.ViewMode == MethodViewMode.ReadOnly;
        }

        /// <summary>
        /// Saves the grid editor's dirty valid rows, passing false to the editor. With no grid
        /// editor there is nothing to save, so the result is true.
        /// </summary>
        public Task<bool> TrySaveGridDirtyRows()
        {
            if (_multiGridControl != null)
                return _multiGridControl.TrySaveDirtyValidRowsAsync(false);
            else
                return Task.FromResult<bool>(true);
        }

        /// <summary>
        /// Reports true when no grid editor has been captured.
        /// </summary>
        public Task<bool> ValidateDirtyValidRows()
        {
            if (_multiGridControl != null)
                return _multiGridControl.ValidateDirtyValidRows();
            else
                return Task.FromResult<bool>(true);
        }

        /// <summary>
        /// Registration with JS and with Parameters.Grids happens only on the first render. The
        /// comparison with "Grid" is exact, unlike the lower-cased switch used for rendering.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                RefControl = DotNetObjectReference.Create(this);
                await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());

                if (Control?.GridKind == "Grid")
                {
                    Parameters?.Grids?.Add(this);
                }
                await base.OnAfterRenderAsync(firstRender);
                _isLoading = false;
            }
        }

        /// <summary>
        /// Renders one of three layouts: a loading placeholder before initialization, the container
        /// with the editable fragment, or a label followed by a read-only editor.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            base.BuildRenderTree(builder);

            if (Control == null)
            {
                builder.OpenComponent<MMControlLoading>(103);
                builder.CloseComponent();
                return;
            }

            if (!IsReadOnly())
            {
                builder.OpenElement(0, "div");
                builder.OpenComponent<MMControlContainer>(1);
                builder.AddAttribute(2, "InputControl", Control);
                builder.AddAttribute(3, "IsLoading", _isLoading);
                builder.AddAttribute(4, "MethodControl", (RenderFragment)BuildMethodControl);
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            builder.OpenElement(82, "div");
            builder.OpenComponent<MMLabelCommonControls>(83);
            builder.AddAttribute(84, "Text", Control?.DisplayName);
            builder.AddAttribute(85, "LabelFor", Control?.ClientId);
            // The required marker text comes from the localized "required" resource and is omitted
            // for optional controls.
            builder.AddAttribute(86, "Condition", Control?.Required == true ? (string)Localizer["required"] : null);
            builder.CloseComponent();

            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "row");
            // The width falls back to the full row when the control defines none.
            builder.AddAttribute(90, "style", "width:" + (Control.Width ?? "100%"));
            builder.AddAttribute(91, "id", Control.ClientId);
            // A GridKind other than "grid" or "method" leaves the row div empty.
            switch (Control.GridKind.ToLower())
            {
                case "grid":
                    builder.OpenComponent<MMGridEditor>(92);
                    builder.AddAttribute(93, "Control", Control);
                    builder.AddAttribute(94, "MetisGrid", MetisGrid);
                    builder.AddAttribute(95, "IsReadOnlyControl", true);
                    builder.CloseComponent();
                    break;
                case "method":
                    builder.OpenComponent<MMMethodEditor>(96);
                    builder.AddAttribute(97, "Control", Control);
                    builder.AddAttribute(98, "MetisGrid", MetisGrid);
                    builder.AddAttribute(99, "OnGlobalActionExecuted", EventCallback.Factory.Create(this, GlobalActionExecuted));
                    builder.AddAttribute(100, "OnActionExecuted", EventCallback.Factory.Create(this, ActionExecutedHandler));
                    builder.AddAttribute(101, "ExecuteGlobalAction", GlobalActionToExecute);
                    builder.AddComponentReferenceCapture(102, value => _multiMethodControl = (MMMethodEditor)value);
                    builder.CloseComponent();
                    break;
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the editable content: the global action bar, the hidden button that opens the
        /// modal, the modal itself while _showModal is set, and then the editor chosen by GridKind.
        /// </summary>
        private void BuildMethodControl(RenderTreeBuilder builder)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "row");
            builder.OpenComponent<MMGlobalActions>(7);
            builder.AddAttribute(8, "OnActionClicked", EventCallback.Factory.Create<ActionButton>(this, ActionClickedAsync));
            builder.AddAttribute(9, "GlobalActionButtons", GlobalActions);
            builder.AddAttribute(10, "Control", Control);
            builder.CloseComponent();

            // This button is kept hidden and is clicked through JS by ActionClickedAsync; its id
            // must match the one used there.
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "class", "btn btn-primary d-none");
            builder.AddAttribute(15, "id", $"mm-multiple-control-meditor-modal-button-{Control.ClientId}");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetCurrentMethod));
            builder.AddContent(17, Control.DisplayName);
            builder.CloseElement();

            if (_showModal)
            {
                // The static backdrop with keyboard disabled means the modal is closed through its
                // close button, which runs CloseModalMethod.
                builder.AddMarkupContent(18, "<div data-bs-backdrop=\"static\" data-bs-keyboard=\"false\" class=\"modal-backdrop fade show\"></div>");
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", $"modal fade {_modalClass}");
                builder.AddAttribute(21, "id", $"mm-multiple-control-meditor-modal-{Control.ClientId}");
                builder.AddAttribute(22, "tabindex", "-1");
                builder.AddAttribute(23, "aria-hidden", "true");
                builder.AddAttribute(24, "style", $"display:{_modalDisplay};");
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "modal-dialog modal-dialog-scrollable modal-lg");
                builder.AddAttribute(27, "role", "document");
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "modal-content");

                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "modal-header");
                builder.OpenElement(32, "button");
                builder.AddAttribute(33, "type", "button");
                builder.AddAttribute(34, "id", "mm-multiple-control-meditor-modal-close");
                builder.AddAttribute(35, "class", "btn-close mm-btn-close-modal");
                builder.AddAttribute(36, "data-bs-dismiss", "modal");
                builder.AddAttribute(37, "aria-label", "Close");
                builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModalMethod));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "modal-body");
                // The method host is rendered only after an action has supplied its key and
                // context. It is opened for the grid editor without adding to the breadcrumb or
                // changing the view mode.
                if (MethodParamas != null)
                {
                    builder.OpenComponent<MMMethodControlsManager>(42);
                    builder.AddAttribute(43, "LoadByKey", true);
                    builder.AddAttribute(44, "Key", MethodParamas.DisplayKey);
                    builder.AddAttribute(45, "NodeId", MethodParamas.Oid);
                    builder.AddAttribute(46, "ContextIdentity", MethodParamas.Identity);
                    builder.AddAttribute(47, "ContextXpath", MethodParamas.XPath);
                    builder.AddAttribute(48, "StartKind", "GridEditor");
                    builder.AddAttribute(49, "AddtoBreadcrum", false);
                    builder.AddAttribute(50, "ChangeViewMode", false);
                    builder.AddAttribute(51, "OpenFromModal", true);
                    // Saving inside the modal reloads the grid. Closing after a save runs the same
                    // close path as the close button.
                    builder.AddAttribute(52, "OnMethodSaved", EventCallback.Factory.Create(this, MethodSavedAsync));
                    builder.AddAttribute(53, "OnCloseModalAfterSave", EventCallback.Factory.Create(this, CloseModalMethod));
                    builder.AddAttribute(54, "IdModal", $"mm-multiple-control-meditor-modal-{Control.ClientId}");
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "row");
            builder.AddAttribute(58, "id", Control.ClientId);
            switch (Control.GridKind.ToLower())
            {
                case "grid":
                    builder.OpenComponent<MMGridEditor>(59);
                    builder.AddAttribute(60, "Control", Control);
                    builder.AddAttribute(61, "MetisGrid", MetisGrid);
                    // Wired to the grid editor, these callbacks reload the grid after row actions,
                    // deletions, saves and saves from a method. OnCompleteGridSaved runs
                    // RefreshDataAsync, which does nothing unless SilentReload is set.
                    builder.AddAttribute(62, "IsReadOnlyControl", IsReadOnly());
                    builder.AddAttribute(63, "OnGlobalActionExecuted", EventCallback.Factory.Create(this, GlobalActionExecuted));
                    builder.AddAttribute(64, "ExecuteGlobalAction", GlobalActionToExecute);
                    builder.AddAttribute(65, "OnRowActionExecuted", EventCallback.Factory.Create(this, ActionExecutedHandler));
                    builder.AddAttribute(66, "OnRowDeleted", EventCallback.Factory.Create(this, ActionExecutedHandler));
                    builder.AddAttribute(67, "OnRowSaved", EventCallback.Factory.Create(this, ActionExecutedHandler));
                    builder.AddAttribute(68, "MethodContext", Parameters?.MethodContext);
                    builder.AddAttribute(69, "OnSaveFromMethod", EventCallback.Factory.Create(this, MethodSavedAsync));
                    builder.AddAttribute(70, "OnRowValidationExecuted", EventCallback.Factory.Create(this, MethodValidationAsync));
                    builder.AddAttribute(71, "OnCompleteGridSaved", EventCallback.Factory.Create(this, RefreshDataAsync));
                    builder.AddComponentReferenceCapture(72, value => _multiGridControl = (MMGridEditor)value);
                    builder.CloseComponent();
                    break;
                case "method":
                    builder.OpenComponent<MMMethodEditor>(73);
                    builder.AddAttribute(74, "Control", Control);
                    builder.AddAttribute(75, "MetisGrid", MetisGrid);
                    builder.AddAttribute(76, "OnGlobalActionExecuted", EventCallback.Factory.Create(this, GlobalActionExecuted));
                    builder.AddAttribute(77, "OnActionExecuted", EventCallback.Factory.Create(this, ActionExecutedHandler));
                    // An accordion saved elsewhere only refreshes the cache. A refresh request
                    // then displays the cached grid.
                    builder.AddAttribute(78, "OnAccordeonSaved", EventCallback.Factory.Create(this, ExternalAccordeonSaved));
                    builder.AddAttribute(79, "OnAccordeonRefreshRequest", EventCallback.Factory.Create(this, RefreshAccordeonAsync));
                    builder.AddAttribute(80, "ExecuteGlobalAction", GlobalActionToExecute);
                    builder.AddComponentReferenceCapture(81, value => _multiMethodControl = (MMMethodEditor)value);
                    builder.CloseComponent();
                    break;
            }
            builder.CloseElement();
        }

        public class Order
        {
            public int? OrderID { get; set; }
            public string CustomerID { get; set; }
        }
    }
}
