/*
 * Renders an editable grid and handles its row and grid actions. BuildRenderTree draws the table
 * by hand, with one cell editor per attribute, an actions column, a message row under each data
 * row and an optional summary footer. Row buttons go to OnRowActionClic, which edits, deletes
 * through the remove endpoint, saves through the row PUT endpoint, or swaps rows while keeping the
 * SEQUENCE attribute consistent. Grid-level add and save buttons go to RowActionsLauncher. Both
 * paths share the MetisGrid rows, each row's ActionIsExecuting flag and the Control validity state
 * set by ValidateDirtyValidRows. After changes the grid is passed to the cascaded MethodStorage
 * auto-save handler when one is present, and parents are notified through the EventCallback
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Blazored.Toast.Services;
using Metis.Domain.Common;
using Metis.Domain.Common.Definitions;
using Metis.Domain.Common.Extensions;
using Metis.Domain.Grid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Common;
using SharedUI.Shared.Methods.Controls.Common;
using SharedUI.Shared.Methods.Controls.Common.SaveMethod;
using Syncfusion.Blazor.Inputs;


namespace SharedUI.Shared.Methods.Controls.Grid
{
    /// <summary>
    /// Renders a PRO Editable Metis grid
    /// </summary>
    public class MMGridEditor : ComponentBase
    {
        /// <summary>
        /// Attribute key that holds a row's position number. GetSequence and SetSequence compare it
        /// ignoring case, and AddNewRow compares it against the upper-cased column key.
        /// </summary>
        const string _sequence = "SEQUENCE";
        /// <summary>
        /// Gap between a new row's sequence and the row directly below it. A new row inserted above
        /// a row with sequence 1 gets 0.
        /// </summary>
        const int _sequenceIncrease = 1;
        const string _coNotificationUniqueKey = "notificationUniqueKey";
        /// <summary>
        /// Cascaded auto-save target. Every auto-save call in this component is skipped when no
        /// ancestor supplies it.
        /// </summary>
        [CascadingParameter] protected MLocalStorage? MethodStorage { get; set; }

        /// <summary>
        /// Indicates if action buttons appear
        /// </summary>
        [Parameter] public bool IsReadOnlyControl { get; set; } = false;
        /// <summary>
        /// Cleared once a delete round trip that returned a body has been processed.
        /// </summary>
        public bool IsLoadingAction = false;

        /// <summary>
        /// Entity Data Source
        /// </summary>
        [Parameter] public MetisGridVm MetisGrid { get; set; }


        /// <summary>
        /// Global State
        /// </summary>
        [Inject] MMAppState State { get; set; }

        [Inject] private IStringLocalizer<Resources> Localizer { get; set; } = null!;

        [Inject] private IJSRuntime JS { get; set; } = null!;

        [Inject] private HttpClient Http { get; set; } = null!;

        /// <summary>
        /// LocalStorage Service (Probably not necessary)
        /// </summary>
        [Inject] protected ILocalStorageService? LocalStorage { get; set; } = null!;

        private bool Working = false;




        [Parameter] public Metis.Domain.Common.Controls.MultipleControl Control { get; set; }

        [Inject] IToastService? toastService { get; set; }
        [Parameter] public ActionButton ExecuteGlobalAction { get; set; }
        [Parameter] public EventCallback OnGlobalActionExecuted { get; set; }
        [Parameter] public EventCallback OnRowActionExecuted { get; set; }
        [Parameter] public EventCallback OnRowValidationExecuted { get; set; }
        [Parameter] public EventCallback OnReloadGrid { get; set; }
        [Parameter] public List<ActionButton> RowActions { get; set; }
        [Parameter] public EventCallback OnRowDeleted { get; set; }
        [Parameter] public EventCallback OnRowSaved { get; set; }
        /// <summary>
        /// Grid metodos guardados
        /// </summary>
        [Parameter] public EventCallback OnSaveFromMethod { get; set; }
        [Parameter] public EventCallback OnCompleteGridSaved { get; set; }


        /// <summary>
        /// MoveSequenceRow sets this to the grid's own row list, not a copy, so swaps made through
        /// it change MetisGrid.Rows directly.
        /// </summary>
        private List<MetisRowDto> _clonedRows = new List<MetisRowDto>();

        /// <summary>
        /// Manages acctios' visibility
        /// </summary>
        public bool AreRowActions { get; set; }

        /// <summary>
        /// Inline display style for the row-method modal. It is "block" while SetCurrentMethod has
        /// the modal shown and "none" after CloseModalMethod.
        /// </summary>
        private string _modalDisplay = "none";
        private string _modalClass = string.Empty;
        private bool _showModal = false;


        /// <summary>
        /// Name/key pairs of the grid columns. Each row's Columns is set to this list before the
        /// row is validated or saved.
        /// </summary>
        private List<MColum> _mColums = new List<MColum>();

        /// <summary>
        /// status of current task
        /// </summary>
        public string Status { get; set; }

        public MMLoaderSmall? loaderRef { get; set; }

        /// <summary>
        /// Describes the method editor hosted in the modal for a row action. OnRowActionClic sets
        /// it, BuildRenderTree reads it and CloseModalMethod clears it.
        /// </summary>
        [Parameter] public ActionButton? _methodParamas { get; set; }
        [Parameter] public PageContextInfo? MethodContext { get; set; }
        private int colsSpan = 0;
        /// <summary>
        /// Decides whether the summary footer rows are rendered. SumaryGrid recomputes it.
        /// </summary>
        private bool haveSumaryCols = true;

        protected override Task OnInitializedAsync()
        {
            if (MetisGrid != null)
            {
                // Only Name and Key are copied. The list is built only on first initialization,
                // not on later parameter sets.
                _mColums = MetisGrid.Columns.Select(mc => new MColum()
                {
                    Name = mc.Name,
                    Key = mc.Key
                }).ToList();
            }

            return base.OnInitializedAsync();
        }

        /// <summary>
        /// Rebuilds this UI when inputs change
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Runs on every parameter set, so the action-column and footer flags follow the rows
            // and columns passed in.
            SumaryGrid();
        }


        private void SumaryGrid()
        {
            if (MetisGrid != null)
            {
                // The actions column appears when at least one row carries edit actions. A grid
                // with no rows gives false.
                AreRowActions = MetisGrid.Rows.Any(r => r.EditGridActions.Count > 0);
                // The footer depends on validators, not on data type: any column with at least one
                // validator turns it on.
                var validators = MetisGrid.Columns.Where(c => c.Validators.Count > 0);
                if (validators.Count() > 0)
                {
                    haveSumaryCols = true;
                }
                else
                {
                    haveSumaryCols = false;
                }
            }
        }

        /// <summary>
        /// Launches row actions
        /// </summary>
        public async Task RowActionsLauncher(ActionButton _clicked)
        {
            // Keys are compared in lower case, so "Add" and "SAVE" both match. Any other key does
            // nothing but run the trailing SumaryGrid.
            string key = _clicked.Key.ToLowerInvariant();

            switch (key)
            {
                case "add":
                    // AddNewRow is async void and is not awaited here. Its insert runs before its
                    // first await, so the new row is already in Rows when SumaryGrid recomputes
                    // the flags below.
                    AddNewRow();
                    break;
                case "save":
                    bool isValid = true;
                    if (MetisGrid == null)
                    {
                        return;
                    }

                    // Validation runs before the saving flag is raised. An invalid grid returns
                    // here without touching state or notifying listeners.
                    isValid = await ValidateDirtyValidRows();

                    if (!isValid)
                    {
                        return;
                    }

                    Exception error = null;
                    try
                    {
                        State.SetSavingGrid(true);
                        if (MetisGrid != null && MetisGrid.Dirty)
                        {
                            // While any row action is still running the grid save is skipped, but
                            // the cleanup below still runs.
                            if (!MetisGrid.Rows.Any(r => r.ActionIsExecuting))
                            {
                                try
                                {
                                    // Passing true makes TrySaveDirtyValidRowsAsync validate again
                                    // before saving. Its boolean result and any exception it
                                    // throws are not acted on here.
                                    if (await TrySaveDirtyValidRowsAsync(true))
                                    {

                                    }
                                }
                                catch (Exception e)
                                {
                                }
                            }
                        }
                        else
                        {
                            // A clean grid only gets an informational toast. The saving flag is
                            // still cleared, the auto-save still runs and OnCompleteGridSaved is
                            // still raised below.
                            toastService?.ShowInfo(Localizer["No changes to save"]);
                            State.SetSavingGrid(false);
                        }
                    }
                    catch (Exception e)
                    {
                        // The exception is held so the cleanup steps below run before it
                        // propagates.
                        error = e;
                    }

                    // Every path past validation runs the same cleanup in this order: saving flag
                    // off, auto-save of the grid, OnCompleteGridSaved. Only then is a captured
                    // exception rethrown.
                    State.SetSavingGrid(false);
                    if (MethodStorage != null)
                        await MethodStorage.AutoSaveHandler(MethodContext?.Identity, MetisGrid, Control?.Key);

                    await OnCompleteGridSaved.InvokeAsync();

                    if (error != null)
                        throw error;
                    break;
            }

            SumaryGrid();
        }

        private void IsSavingGrid(bool isSaving)
        {
            State.IsSavingGrid = isSaving;
        }

        /// <summary>
        /// The index must lie inside Rows. The returned list is the row's own, not a copy.
        /// </summary>
        private List<ActionButton> GetActions(int index)
        {
            return MetisGrid.Rows[index].EditGridActions;
        }

        private string GetSortClass(string columna)
        {
            string sortClass = "";
            // Looks up the order-by entry whose Key equals the given column key. A null grid gives
            // no class.
            var orderColumn = MetisGrid?.OrderByColumns.Find(o => o.Key == columna);
            if (orderColumn != null)
            {
                // Direction "a" gives "sorting_asc" and any other direction gives "sorting_desc".
                // A column that is not sorted gets an empty string.
                sortClass = "sorting_" + (orderColumn.Direction == "a" ? "asc" : "desc");
            }

            return sortClass;
        }

        public void Reload()
        {
            // Forces a re-render after MetisGrid has been changed from outside this component.
            StateHasChanged();
        }

        /// <summary>
        /// Passes actions down to end task
        /// </summary>
        private async Task OnRowActionClic(ActionButton ActionClicked)
        {

            // RowIndex comes from the clicked button, which BuildRenderTree fills with the row's
            // position at render time.
            var row = MetisGrid.Rows[ActionClicked.RowIndex];
            // Marks the row busy. BuildRenderTree shows a loader instead of its buttons, and
            // AddNewRow and the grid save do nothing while any row is busy.
            row.ActionIsExecuting = true;
            // A button with a DisplayKey opens another method in the modal instead of running a
            // built-in row action.
            if (ActionClicked.DisplayKey != null)
            {
                // Identity and XPath are narrowed to the row. With Identity "ctx", Oid 15 and row
                // key "K", the modal gets "ctx_15" and an XPath ending in "/K".
                _methodParamas = new ActionButton()
                {
                    Oid = ActionClicked.Oid,
                    Identity = ActionClicked.Identity + "_" + row.Oid.ToString(),
                    XPath = ActionClicked.XPath + "/" + row.Key,
                    DisplayKey = ActionClicked.DisplayKey
                };
                //Open Modal Button
                await JS.OpenModal($"mm-multiple-control-meditor-modal-button-{Control.ClientId}-row");
            }
            else
            {
                // The status shown by the row's loader, for example the localized "saving"
                // followed by "row".
                Status = GetStatusAction(ActionClicked.Key?.ToLower(), true);
                var currentSequence = -1;
                var nextSequence = -1;
                switch (ActionClicked.Key?.ToLower())
                {
                    case "edit":
                        // Edit mode turns on this row's cell editors through the ReadOnly value
                        // computed in GetParameters.
                        row.EditableRow = true;
                        break;
                    case "canceledit":
                        // Leaving edit mode re-runs grid validation, so the control's validity and
                        // message reflect the row again.
                        row.EditableRow = false;
                        await ValidateDirtyValidRows();
                        break;
                    case "delete":
                        // The body is a separate copy holding the row's Oid and key/value pairs.
                        // The live row stays in the grid until the server accepts the removal.
                        var newRow = new MetisRowDto();
                        newRow.Oid = row.Oid;
                        newRow.Attributes = row.Attributes.Select(r => new CeldValue { Key = r.Key, Value = r.Value }).ToList();

                        string ser = JsonSerializer.Serialize(new MetisRowDto());
                        // The identity comes from the app-wide current context rather than
                        // MethodContext as in SaveRow, with the row's Oid appended, e.g. "ctx_15".
                        string identity = $"{State.CurrentContext.Identity}_{row.Oid}";
                        var deleted = await Http.PostAsJsonAsync($"api/grid/row/remove/{Control.MethodOid}/{Control.Oid}/{identity}", newRow);
                        if (deleted.IsSuccessStatusCode)
                        {
                            // Removal and the follow-up steps happen only when the response is
                            // successful and has a body.
                            if (deleted.Content != null)
                            {
                                try
                                {
                                    var result = await deleted.Content.ReadFromJsonAsync<MWorkflowResult>();

                                    if (result.HasAnAcceptableStatus())
                                    {
                                        if (ActionClicked.RowIndex >= 0)
                                        {
                                            // Removed by position, then the remaining rows are
                                            // renumbered 1, 2, 3 and so on. Sequences 1, 2, 3 with
                                            // the middle row deleted become 1, 2.
                                            MetisGrid.Rows.RemoveAt(ActionClicked.RowIndex);
                                            await ReorderSequenceAfterDelete(row);
                                        }
                                    }

                                }
                                catch (Exception)
                                {
                                }
                                IsLoadingAction = false;
                                // Validation and auto-save run whether or not the server accepted
                                // the removal, because errors while reading the result are caught
                                // above.
                                await ValidateDirtyValidRows();
                                if (MethodStorage != null)
                                    await MethodStorage.AutoSaveHandler(MethodContext?.Identity, MetisGrid, Control?.Key);
                            }
                        }
                        break;
                    case "save":
                        var rowToSave = MetisGrid.Rows[ActionClicked.RowIndex];
                        // The row needs the column list before its cells are validated.
                        rowToSave.Columns = this._mColums;
                        // Cells are checked against the grid's column definitions. An invalid row
                        // is not sent; it only gets a warning toast and its busy flag cleared.
                        bool isValidToSave = await rowToSave.ValidateCellsAsync(MetisGrid.Columns);
                        Console.WriteLine($"ROW isValidToSave: {isValidToSave}");
                        if (!isValidToSave)
                        {
                            toastService.ShowWarning(@Localizer["Row is not valid to save"]);
                            row.ActionIsExecuting = false;
                        }
                        else
                        {
                            State.SetSavingGrid(true);
                            // SaveRowResultAsync never returns null. A failed or empty response is
                            // replaced by a warning result built from a localized text.
                            var workflowResult = await SaveRowResultAsync(rowToSave);

                            if (workflowResult != null)
                            {
                                try
                                {
                                    // On a rejected save this returns early, so Status and the
                                    // trailing SetSavingGrid(false) are skipped. Saving state
                                    // is cleared before returning.
                                    if (!workflowResult.HasAnAcceptableStatus())
                                    {
                                        await ProcessWFRowMessages(rowToSave, workflowResult);
                                        rowToSave.ActionIsExecuting = false;
                                        State.SetSavingGrid(false);
                                        return;
                                    }
                                    else
                                    {
                                        // After an accepted save the row returns to the grid's
                                        // default mode, so it stays editable only in online-edit
                                        // grids.
                                        rowToSave.EditableRow = MetisGrid.OnLineEdit;
                                        rowToSave.ActionIsExecuting = false;
                                        // Replaces a new row's temporary buttons with the grid's
                                        // standard ones and clears its AddedAsNew flag.
                                        ProcessNewRowSaved(rowToSave);
                                    }
                                }
                                catch (Exception ex)
                                {

                                    Console.WriteLine(ex.Message);
                                    // When handling the result throws, OnRowSaved is raised and
                                    // the busy and saving flags are cleared. The auto-save and
                                    // OnCompleteGridSaved below still run.
                                    await OnRowSaved.InvokeAsync();
                                    rowToSave.ActionIsExecuting = false;
                                    State.SetSavingGrid(false);
                                }
                                if (MethodStorage != null)
                                    await MethodStorage.AutoSaveHandler(MethodContext?.Identity, MetisGrid, Control?.Key);
                                await OnCompleteGridSaved.InvokeAsync();
                                
                            }
                        }
                        // Refreshes the row's validity state on both the valid and the invalid
                        // path; the returned value is not kept.
                        rowToSave.IsRowValid();
                        State.SetSavingGrid(false);
                        break;
                    case "cancelnewrow":
                        // Discards an unsaved row locally with no server call. The sequences of
                        // the remaining rows are left as they are.
                        MetisGrid.Rows.Remove(row);
                        await ValidateDirtyValidRows();
                        break;
                    case "up":
                        // The top row cannot move up. The busy flag is cleared here because the
                        // return skips the reset at the end.
                        if (ActionClicked.RowIndex == 0) { row.ActionIsExecuting = false; return; }
                        else
                        {
                            // Only persisted rows (positive Oid) may be swapped. New rows carry
                            // temporary negative Oids from AddNewRow.
                            if (row.Oid <= 0 || MetisGrid.Rows[ActionClicked.RowIndex - 1].Oid <= 0)
                            {
                                row.ActionIsExecuting = false;
                                return;
                            }
                            var rowToBeMovedUp = MetisGrid.Rows[ActionClicked.RowIndex];
                            var rowToBeSwappedDown = MetisGrid.Rows[ActionClicked.RowIndex - 1];
                            // Swaps the list positions and shifts each sequence by one. If index 1
                            // holds sequence 2 and index 2 holds sequence 3, moving row 2 up
                            // leaves it at index 1 with 2 and the other row at index 2 with 3.
                            // This assumes consecutive sequences.
                            MetisGrid.Rows[ActionClicked.RowIndex] = rowToBeSwappedDown;
                            MetisGrid.Rows[ActionClicked.RowIndex - 1] = rowToBeMovedUp;
                            SetSequence(rowToBeMovedUp, GetSequence(rowToBeMovedUp) - 1);
                            SetSequence(rowToBeSwappedDown, GetSequence(rowToBeSwappedDown) + 1);
                        }
                        break;
                    case "down":
                        // The bottom row cannot move down. Down mirrors the up case: the moved row
                        // gains one and its neighbour loses one.
                        if (ActionClicked.RowIndex == MetisGrid.Rows.Count - 1) { row.ActionIsExecuting = false; return; }
                        else
                        {
                            if (row.Oid <= 0 || MetisGrid.Rows[ActionClicked.RowIndex + 1].Oid <= 0)
                            {
                                row.ActionIsExecuting = false;
                                return;
                            }

                            var rowToBeMovedDown = MetisGrid.Rows[ActionClicked.RowIndex];
                            var rowToBeSwappedUp = MetisGrid.Rows[ActionClicked.RowIndex + 1];
                            MetisGrid.Rows[ActionClicked.RowIndex] = rowToBeSwappedUp;
                            MetisGrid.Rows[ActionClicked.RowIndex + 1] = rowToBeMovedDown;
                            SetSequence(rowToBeMovedDown, GetSequence(rowToBeMovedDown) + 1);
                            SetSequence(rowToBeSwappedUp, GetSequence(rowToBeSwappedUp) - 1);
                        }
                        break;
                    default:
                        // An unknown key is only logged; the row still goes through OnRowChanged
                        // and the flag reset below.
                        Console.WriteLine("Action Row '" + ActionClicked.Key?.ToLower() + "' Undefined.");
                        break;
                }

                // Auto-saves the grid when the row reports itself dirty and the control is
                // editable.
                await OnRowChanged(row);
            }

            // Every branch reaches this reset except the early returns, which clear the flag
            // themselves.
            row.ActionIsExecuting = false;
            Status = GetStatusAction(ActionClicked.Key?.ToLower(), false);
        }

        private void ProcessNewRowSaved(MetisRowDto row)
        {
            // A row created by AddNewRow is recognized by its cancelnewrow button.
            var deleteAction = row.EditGridActions.Find(ga => ga.Key == "cancelnewrow");
            if (row.EditGridActions.Contains(deleteAction))
            {
                // Each row gets its own ActionButton copies of the grid's row actions, so later
                // changes to one row's buttons do not affect another row.
                row.EditGridActions = MetisGrid.RowActions.Select(ra => new ActionButton()
                {
                    DisplayKey = ra.DisplayKey,
                    Key = ra.Key,
                    Enabled = ra.Enabled,
                    Icon = ra.Icon,
                    Identity = ra.Identity,
                    Name = ra.Name,
                    Oid = ra.Oid,
                    XPath = ra.XPath,
                    RowIndex = ra.RowIndex
                }).ToList();
            }

            // Always cleared, so TrySaveDirtyValidRowsAsync stops treating the row as new on later
            // saves.
            row.AddedAsNew = false;
        }

        private async Task ReorderSequenceAfterDelete(MetisRowDto row)
        {
            if(MetisGrid == null)
                return; 
            
            if(MetisGrid.Rows == null)
                return;
            var seq = 1;
            foreach (var r in MetisGrid.Rows)
            {
                // Rows with the given UniqueKey are skipped and take no number. The caller removes
                // the deleted row first, so every remaining row is numbered from 1 in list order.
                if (r.UniqueKey != row.UniqueKey)
                {
                    SetSequence(r, seq);
                    seq++;
                }
            }

        }

        /// <summary>
        /// Numbers every row 1..n in list order, whatever values they held before.
        /// </summary>
        private async Task ReorderSequence()
        {
            if (MetisGrid == null)
                return;

            if (MetisGrid.Rows == null)
                return;

            var seq = 1;
            foreach (var row in MetisGrid.Rows)
            {
                SetSequence(row, seq);
                seq++;
            }
           
        }

        private async Task ProcessWFRowMessages(MetisRowDto row, MWorkflowResult workflowResult)
        {
            // This is null when the result has no message list, and then the row is left
            // unchanged. Statuses are matched case-sensitively.
            var showMessages = workflowResult.Messages?.Any(m => m.Status.Equals("Error") || m.Status.Equals("Validation"));
            if (showMessages == false)
            {
                // With no error or validation messages, a row that still has a temporary Oid takes
                // the server's Oid, or 0 when none is returned.
                if (row.Oid <= 0)
                {
                    row.Oid = workflowResult.Oid ?? 0;
                }

            }
            else if (showMessages == true)
            {
                // Only error and validation messages are attached. The message row drawn under the
                // data row in BuildRenderTree shows them.
                Message[] validateMgs = workflowResult.Messages?.Where(m => m.Status.Equals("Error") || m.Status.Equals("Validation")).ToArray();
                if (validateMgs?.Count() > 0)
                {
                    row.Messages = validateMgs;
                }
            }

        }

        private async Task<HttpResponseMessage> SaveRow(MetisRowDto row)
        {
            string identitySave = "";
            // Old messages are cleared before each save, so the new result's messages replace
            // them.
            row.Messages = null;
            // Attributes are replaced by new cells that hold the value to send; see
            // CreateCeldValue.
            row.Attributes = row.Attributes.Select(c => CreateCeldValue(c)).ToList();
            // Unsaved rows (Oid <= 0) use the method context identity alone. Saved rows append
            // their Oid, so "ctx" and 15 give "ctx_15".
            if (row.Oid <= 0) identitySave = MethodContext?.Identity ?? "";
            else identitySave = $"{MethodContext?.Identity}_{row.Oid}";

            // The row is first serialized to text with Newtonsoft, so PutAsJsonAsync sends that
            // text as a JSON string value rather than as a JSON object.
            var saved = await Http.PutAsJsonAsync($"api/grid/row/{Control.MethodOid}/{Control.Oid}/{identitySave}", Newtonsoft.Json.JsonConvert.SerializeObject(row));
            return saved;
        }

        private static CeldValue CreateCeldValue(CeldValue celdValue)
        {
            CeldValue newCelValue = new CeldValue
            {
                Key = celdValue.Key
            };

            // An edited cell sends its edit: Dirty with Value 5 and EditedValue 7 sends 7, while a
            // clean cell sends 5.
            newCelValue.Value = celdValue.Dirty ? celdValue.EditedValue : celdValue.Value;

            return newCelValue;
        }

        /// <summary>
        /// Sequence management
        /// </summary>
        private async Task MoveSequenceRow(string direction, MetisRowDto row, int i)
        {

            // _clonedRows becomes the same list as MetisGrid.Rows, so the swap at the end reorders
            // the grid itself.
            _clonedRows = MetisGrid.Rows;
            int newIndex = -1;

            int index = i;
            // An index of -1 marks a row that was not found. The busy flag is cleared before
            // leaving.
            if (index == -1) { row.ActionIsExecuting = false; return; }

            MetisRowDto originalRow = _clonedRows[index];
            switch (direction)
            {
                case "up":
                    // The first row cannot go up and the last cannot go down. newIndex then stays
                    // -1 and the method leaves below without changes.
                    if (index == 0) { break; }
                    else { newIndex = index - 1; }
                    break;
                case "down":
                    if (index == _clonedRows.Count - 1) { break; }
                    else { newIndex = index + 1; }
                    break;
                default:
                    break;
            }

            if (newIndex == -1) { row.ActionIsExecuting = false; return; }


            // Sequences are exchanged rather than shifted, so rows holding 4 and 7 end with 7 and
            // 4 even when they are not consecutive.
            var seqNew = GetSequence(_clonedRows[newIndex]);
            var seqOrig = GetSequence(originalRow);
            SetSequence(_clonedRows[newIndex], seqOrig);
            SetSequence(originalRow, seqNew);
            // The DOM rows are swapped through the swapRows script before the list entries are
            // swapped.
            await JS.InvokeVoidAsync("swapRows", Control.ClientId, index, newIndex);

            var temp = _clonedRows[index];
            _clonedRows[index] = _clonedRows[newIndex];
            _clonedRows[newIndex] = temp;

        }

        /// <summary>
        /// Creates new row objects that share each source row's EditGridActions and Attributes
        /// lists, so cell edits made through a copy reach the original. ActionIsExecuting is false
        /// on every copy.
        /// </summary>
        private List<MetisRowDto> CopyRowsGrid()
        {
            var rowss = new List<MetisRowDto>();
            foreach (var row in MetisGrid.Rows)
            {
                rowss.Add(new MetisRowDto
                {
                    Oid = row.Oid,
                    Key = row.Key,
                    UniqueKey = row.UniqueKey,
                    Name = row.Name,
                    EditGridActions = row.EditGridActions,
                    EditableRow = row.EditableRow,
                    MethodLoaded = row.MethodLoaded,
                    ActionIsExecuting = false,
                    Attributes = row.Attributes
                });
            }

            return rowss;
        }

        private int GetSequence(MetisRowDto row)
        {
            // A null row, or a row without attributes, has sequence 0.
            if (row == null)
            {
                return 0;
            }

            if (!row.Attributes.HasElements())
            {
                return 0;
            }

            int sequence = 0;
            // The key is upper-cased before the comparison, so "sequence" and "Sequence" both
            // match.
            var sequenceColumn = row.Attributes.FirstOrDefault(item => item.Key.ToUpper() == _sequence);
            if (sequenceColumn != null)
            {
                // A missing or non-numeric value leaves 0, because int.TryParse sets its out value
                // to 0 on failure.
                int.TryParse(sequenceColumn?.Value.OrEmpty(), out sequence);
            }

            return sequence;
        }

        private void SetSequence(MetisRowDto row, int seq)
        {
            if (row == null)
            {
                return;
            }

            // Rows without attributes, or without a SEQUENCE cell, are left untouched.
            if (!row.Attributes.HasElements())
            {
                return;
            }

            var celSequence = row.Attributes.FirstOrDefault(s => s.Key.Equals(_sequence, StringComparison.InvariantCultureIgnoreCase));
            if (celSequence != null)
            {
                // Writing both Value and EditedValue and setting Dirty makes CreateCeldValue send
                // the new number on the next save.
                celSequence.EditedValue = seq;
                celSequence.Value = seq;
                celSequence.Dirty = true;
            }

        }

        /// <summary>
        /// Returns the row count, or 1 for a null or empty list. Four rows give 4, not count plus
        /// one.
        /// </summary>
        private int NextSequence()
        {
            var nextSeq = 1;
            if (MetisGrid.Rows == null)
            {
                return nextSeq;
            }

            if (MetisGrid.Rows.Count() > 0)
            {
                nextSeq = MetisGrid.Rows.Count();
            }
            return nextSeq;
        }

        private int GetNextSequence()
        {
            int nextSeq = 0;
            if ((MetisGrid.Rows.Count()) <= 0) return nextSeq;

            // Uses the lower-cased direction of the first order-by column. A missing or empty
            // direction counts as ascending.
            var d = MetisGrid.OrderByColumns?.FirstOrDefault()?.Direction.OrEmpty().ToLower();
            if (string.IsNullOrEmpty(d))
            {
                d = "a";
            }

            switch (d)
            {
                // Ascending order takes the last row's sequence and descending order the first
                // row's. An empty grid returns 0, and an unknown direction also keeps 0.
                case "a":
                case "asc":
                    nextSeq = GetSequence(MetisGrid.Rows.Last());
                    break;
                case "d":
                case "desc":
                    nextSeq = GetSequence(MetisGrid.Rows.First());
                    break;
                default:
                    break;

            }

            return nextSeq;

        }

        /// <summary>
        /// Creates parameters for controls in cells
        /// </summary>
        public IDictionary<string, object> GetParameters(CeldValue celda, int row, int col, string controlid)
        {

            // The dictionary is handed to DynamicComponent, which sets parameters by name. Every
            // key added here must exist as a parameter on the cell component GetControlType picks.
            IDictionary<string, object> parametros = new Dictionary<string, object>();
            // The column is matched by KeyAlias, the key each cell carries.
            var keyCol = MetisGrid?.Columns.Find(c => c.KeyAlias == celda.Key);
            DataType type = keyCol != null ? keyCol.DataType : DataType.Text;
            string decimalDigits = keyCol.DecimalDigits;
            object val = celda.Value ?? "";
            object num = celda.Value ?? 0;
            bool rowInEditMode = false;

            // A non-empty catalog overrides the declared data type, matching GetControlType's
            // choice of the dropdown component.
            if (keyCol.Catalog.Count > 0)
            {
                type = DataType.CatalogItem;
            }

            switch (type)
            {
                case DataType.Integer:
                    parametros.Add("Tipo", "int");
                    parametros.Add("IsRecovered", MetisGrid.IsRecoveryGrid);
                    break;
                case DataType.Double:
                    parametros.Add("Tipo", "double");
                    parametros.Add("DecimalDigits", decimalDigits);
                    parametros.Add("IsRecovered", MetisGrid.IsRecoveryGrid);
                    break;
                case DataType.Money:
                    parametros.Add("Tipo", "money");
                    parametros.Add("DecimalDigits", decimalDigits);
                    parametros.Add("IsRecovered", MetisGrid.IsRecoveryGrid);
                    break;
                case DataType.Percentage:
                    parametros.Add("Tipo", "percentage");
                    parametros.Add("DecimalDigits", decimalDigits);
                    parametros.Add("IsRecovered", MetisGrid.IsRecoveryGrid);
                    break;
                case DataType.Text:
                    parametros.Add("IsRecovered", MetisGrid.IsRecoveryGrid);
                    break;
                case DataType.LargeText:
                    parametros.Add("LargeText", true);
                    parametros.Add("IsRecovered", MetisGrid.IsRecoveryGrid);
                    break;
                case DataType.Boolean:
                    parametros.Add("IsRecovered", MetisGrid.IsRecoveryGrid);
                    break;
                case DataType.DateTime:
                    parametros.Add("IsRecovered", MetisGrid.IsRecoveryGrid);
                    break;
                case DataType.CatalogItem:
                    parametros.Add("ContentType", type);
                    parametros.Add("Catalogo", keyCol.Catalog);
                    parametros.Add("IsRecovered", MetisGrid.IsRecoveryGrid);
                    break;
                default:
                    parametros.Add("Valor", "N/A");
                    parametros.Add("IsRecovered", MetisGrid.IsRecoveryGrid);
                    break;
            }

            // The value named rowInEditMode is passed as ReadOnly, so true means the cell cannot
            // be edited. In an online-edit grid every column that is not read-only is editable.
            if (MetisGrid.OnLineEdit && !keyCol.ReadOnly)
            {
                rowInEditMode = false;
            }
            else
            {
                // Otherwise a cell is editable only when its row is in edit mode and its column is
                // not read-only.
                rowInEditMode = !(MetisGrid.Rows[row].EditableRow && !keyCol.ReadOnly);
            }

            // A row with Oid 0 uses the row-edit rule even in an online-edit grid. With OnLineEdit
            // on but EditableRow false, such a cell is read-only.
            if (MetisGrid.Rows[row].Oid == 0)
            {
                rowInEditMode = !(MetisGrid.Rows[row].EditableRow && !keyCol.ReadOnly);
            }

            // A read-only control locks every cell, whatever the row and column flags say.
            if (IsReadOnlyControl)
            {
                rowInEditMode = true;
            }

            parametros.Add("ReadOnly", rowInEditMode);

            // Client id "g1", row 2 and column 3 give "g1-cell-2-3".
            parametros.Add("ControlId", Control.ClientId + "-cell-" + row.ToString() + "-" + col.ToString());
            parametros.Add("DescribedBy", controlid + "-" + celda.Key);

            parametros.Add("Celda", celda);
            parametros.Add("RowColumn", keyCol);
            // Each cell component gets a validator whose row-validation callback runs
            // OnRowValidator: the grid is validated again, then auto-saved.
            parametros.Add("GridValidator", new MGridValidator() { OnRowValidation = EventCallback.Factory.Create<CeldValue>(this, OnRowValidator) });
            return parametros;
        }

        /// <summary>
        /// Called by celda
        /// </summary>
        private async Task OnCellChanged(CeldValue ChangedCell)
        {
            // Auto-saves only for a dirty cell in an editable control that has a storage target.
            if (ChangedCell.Dirty)
            {
                if (!IsReadOnlyControl)
                {
                    if (MethodStorage != null)
                        await MethodStorage.AutoSaveHandler(MethodContext?.Identity, MetisGrid, Control?.Key);
                }
            }
        }

        private async Task OnRowChanged(MetisRowDto row)
        {
            if (row != null)
            {
                if (row.Dirty)
                {
                    if (!IsReadOnlyControl)
                    {
                        if (MethodStorage != null)
                            await MethodStorage.AutoSaveHandler(MethodContext?.Identity, MetisGrid, Control?.Key);
                    }
                }
            }
        }

        private async Task OnRowValidator(CeldValue changedCell)
        {
            // Validation runs before the auto-save, so Control's validity is current when the grid
            // is stored.
            await ValidateDirtyValidRows();
            await OnCellChanged(changedCell);
        }

        private async void AddNewRow()
        {
            var rows = MetisGrid.Rows;

            // No new row is added while any row action is running.
            if (rows.Any(r => r.ActionIsExecuting)) return;

            var attributos = new List<CeldValue>();
            var nuevoRow = new MetisRowDto();
            // The temporary Oid is negative and comes from the current count: with 3 rows the new
            // row gets -203. A non-positive Oid makes SaveRow use the bare context identity and
            // blocks up/down moves.
            nuevoRow.Oid = (MetisGrid.Rows.Count + 200) * -1;
            nuevoRow.Key = MetisGrid.RowTypeKey;
            nuevoRow.Attributes = attributos;
            nuevoRow.EditableRow = true;
            // Every new row can be discarded. The cancelnewrow button is also how
            // ProcessNewRowSaved recognizes the row as new.
            nuevoRow.EditGridActions.Add(new ActionButton() { Key = "cancelnewrow", Name = "Delete current row" });
            nuevoRow.AddedAsNew = true;
            // The Save button is added only when the grid defines a save row action.
            if (HasSaveRowAction())
            {
                nuevoRow.EditGridActions.Add(new ActionButton() { Key = "save", Name = "Save" });
            }

            // New rows go to the top, so rows[1] below is the row that was first before the
            // insert.
            rows.Insert(0, nuevoRow);
                
            //Add cell values
            foreach (var col in MetisGrid.Columns)
            {
                var emptyVal = GetEmptyVal(col);
                var rowsWithPositiveOid = rows.Where(r => r.Oid > 0);
                var isSequenceColumn = col.Key.ToUpper().Equals(_sequence);
                int sequence;

                // With persisted rows present, the new row takes one less than the row below it: 1
                // below gives 0. Otherwise it takes 1 and the rows below are renumbered 2, 3 and
                // so on. This is recomputed for each column with the same result.
                if (rowsWithPositiveOid.Any())
                    sequence = GetSequence(rows[1]) - _sequenceIncrease;
                else
                {
                    sequence = 1;
                    for (int seq = sequence + 1, index = 1; index <= rows.Count - 1; index++, seq++)
                    {
                        SetSequence(rows[index], seq);
                    }
                    
                }

                // Cells are added in column order under KeyAlias keys, the positional order
                // BuildRenderTree and the footer rely on. Only the SEQUENCE column gets the
                // computed number; the others get GetEmptyVal.
                attributos.Add(new CeldValue()
                {
                    Key = col.KeyAlias,
                    Dirty = true,
                    Value = isSequenceColumn ? sequence : emptyVal,
                    EditedValue = isSequenceColumn ? sequence : emptyVal,
                    Valid = true
                });
            }

            await OnRowChanged(nuevoRow);
        }

        /// <summary>
        /// Returns the type (.Net) of the celda
        /// </summary>
        private Type GetControlType(CeldValue celd)
        {
            // A catalog column always uses the dropdown component, whatever its data type.
            var column = MetisGrid.Columns.Find(c => c.KeyAlias == celd.Key);
            if (column.Catalog.Count > 0)
            {
                return Type.GetType("SharedUI.Shared.Methods.Controls.Grid.MMGDropDown");
            }
            else
            {
                DataType celdDataType = GetCeldDataType(celd);
                // Type.GetType with a namespace-qualified name searches only the calling assembly
                // and the core library, so these cell components must be in this assembly.
                string Libs = "SharedUI.Shared.Methods.Controls.Grid.";
                string typeName = "";
                switch (celdDataType)
                {
                    case DataType.Integer:
                        typeName = Libs + "MMGNumeric";
                        break;
                    case DataType.Money:
                    case DataType.Double:
                        typeName = Libs + "MMGNumeric";
                        break;
                    case DataType.Percentage:
                        typeName = Libs + "MMGNumeric";
                        break;
                    case DataType.Text:
                    case DataType.LargeText:
                        typeName = Libs + "MMGText";
                        break;
                    case DataType.Boolean:
                        typeName = Libs + "MMBoolean";
                        break;
                    case DataType.DateTime:
                        typeName = Libs + "MMGDate";
                        break;
                    default:
                        typeName = Libs + "MMGText";
                        break;
                }
                var type = Type.GetType(typeName);
                return type;
            }
        }

        /// <summary>
        /// Returns the element type
        /// </summary>
        private DataType GetCeldDataType(CeldValue celd)
        {
            var column = MetisGrid.Columns.Find(c => c.KeyAlias == celd.Key);
            // A cell without a matching column is treated as text.
            var type = column !=null ? column.DataType : DataType.Text;
            return type;
        }

        private object GetEmptyVal(MetisColumn column)
        {
            var celdDataType = column.DataType;
            object vacio = null;
            switch (celdDataType)
            {
                case DataType.Integer:
                    vacio = 0;
                    break;
                case DataType.Money:
                case DataType.Double:
                    vacio = 0;
                    break;
                case DataType.Percentage:
                    vacio = 0;
                    break;
                case DataType.Text:
                case DataType.LargeText:
                    vacio = "";
                    break;
                case DataType.Boolean:
                    vacio = false;
                    break;
                case DataType.DateTime:
                    // A new date cell starts at the current local time instead of being empty.
                    vacio = DateTime.Now;
                    break;
                default:
                    vacio = "";
                    break;
            }

            return vacio;
        }

        /// <summary>
        /// Modal handlers
        /// </summary>
        private async Task CloseModalMethod()
        {
            // Clearing the parameters removes the hosted method editor on the next render.
            _methodParamas = null;
            _modalDisplay = "none";
            _modalClass = string.Empty;
            _showModal = false;
            // Tells the page script that the body's modal state is now closed, then notifies the
            // parent.
            await JS.InvokeVoidAsync("BodyModalstate", false);
            await OnRowActionExecuted.InvokeAsync();
        }

        private async Task SetCurrentMethod()
        {
            // Runs when the hidden button rendered in BuildRenderTree is clicked, and shows the
            // modal on the next render.
            _modalDisplay = "block";
            _modalClass = "show";
            _showModal = true;
        }


        private async Task MethodSaved()
        {
            await JS.InvokeVoidAsync("BodyModalstate", false);
            // Hides the modal but keeps _methodParamas, unlike CloseModalMethod. The explicit
            // StateHasChanged renders the change before listeners run.
            _showModal = false;
            StateHasChanged();

            await OnRowActionExecuted.InvokeAsync();
        }

        /// <summary>
        /// Returns status message
        /// </summary>
        private string GetStatusAction(string? name, bool inProgress)
        {
            string acc = "";
            // name must not be null. ("save", true) gives the localized "saving" plus "row". An
            // unknown key gives an empty action, so the result is a space followed by the
            // localized row word.
            switch (name.ToLower())
            {
                case "save":
                    acc = inProgress ? Localizer["saving"] : Localizer["saved"];
                    break;
                case "edit":
                    acc = inProgress ? Localizer["editing"] : Localizer["edited"];
                    break;
                case "delete":
                    acc = inProgress ? Localizer["deleting"] : Localizer["deleted"];
                    break;
                default:
                    acc = "";
                    break;
            }

            return $"{acc} {Localizer["row"]}";
        }

        private bool HasSaveRowAction()
        {

            if (MetisGrid == null)
            {
                return false;
            }
            // Matches "save" in the grid's row actions ignoring case. The result decides whether
            // new rows get a Save button and whether a successful row save shows a toast.
            var foundrowaction = MetisGrid.RowActions.FirstOrDefault(a => a.Key.Equals("save", StringComparison.InvariantCultureIgnoreCase));

            return foundrowaction != null;
        }

        public async Task<Boolean> ValidateDirtyValidRows()
        {
            bool result = true;
            try
            {
                // With no grid or no control there is nothing to validate, and true is returned.
                if (MetisGrid == null)
                    return result;

                if (Control == null)
                    return result;

                // The message is cleared first, so a valid grid ends up with no message.
                Control.SetValidationMessageGrid("");

                var isValidGrid = await MetisGrid.ValidateRows();

                // Validity comes from each row's IsRowValid, so a grid with no rows is valid.
                var rowsInvalids = MetisGrid.Rows.Where(r => r.IsRowValid() == false).ToList();
                Control.IsValidControl = (rowsInvalids.Count > 0) ? false : true;

                if (!Control.IsValidControl)
                {
                    Control.SetValidationMessageGrid(MetisGrid.GetValidationGridMessage() ?? "");
                }

                // Listeners are notified after the control's validity and message are updated.
                await OnRowValidationExecuted.InvokeAsync();
            }
            catch (Exception ex)
            {
                // Exceptions are only logged. The finally block still returns the control's
                // current validity.
                Console.WriteLine(ex.Message ?? "");
            }
            finally
            {
                result = Control?.IsValidControl ?? result;
            }

            return result;
        }


        /// <summary>
        /// Saves valid an changed rows
        /// </summary>
        public async Task<Boolean> TrySaveDirtyValidRowsAsync(bool validateRows)
        {
            // When asked, the whole grid is validated first, and any invalid row stops the save
            // before any request is sent.
            if (validateRows)
            {
                var allRowsValid = await ValidateDirtyValidRows();
                if (!allRowsValid)
                {
                    return false;
                }
            }
            bool savedRowsResult = true;

            try
            {
                // A missing or clean grid counts as saved.
                if (MetisGrid == null) return true;
                if(!MetisGrid.Dirty) return true;
                var ColRow = new MetisColumn();
                List<bool> rowsInvalids = new List<bool>();
                // Existing rows are saved first: dirty rows not marked as new, in display order.
                List<MetisRowDto> dirtyRows = MetisGrid.Rows.Where(r => r.Dirty == true && r.AddedAsNew == false).ToList();
                // La seccion valida los cambios
                if (dirtyRows != null && dirtyRows.Count > 0)
                {

                    foreach (var row in dirtyRows)
                    {
                        try
                        {
                            row.Columns = this._mColums;
                            // A row that fails validation is not sent and makes the overall result
                            // false, but the remaining rows are still tried.
                            bool isValidRow = row.IsRowValid();

                            rowsInvalids.Add(isValidRow);

                            if (!isValidRow)
                            {
                                savedRowsResult = false;
                            }
                            else
                            {
                                // The busy flag and StateHasChanged show a loader on the row
                                // during its request. The finally block clears it even when the
                                // save throws.
                                row.ActionIsExecuting = true;
                                StateHasChanged();
                                var wfm = await SaveRowResultAsync(row);
                                var rowSaved = wfm != null && wfm.HasAnAcceptableStatus();
                                savedRowsResult = savedRowsResult && rowSaved;
                                // This checks this row's own result, so a saved row is finalized
                                // even after an earlier failure.
                                if (!rowSaved)
                                {
                                    await ProcessWFRowMessages(row, wfm);
                                }
                                else
                                {
                                    // An accepted row is marked clean, returned to the grid's
                                    // default edit mode and given the standard row buttons.
                                    row.Undirty();
                                    row.EditableRow = MetisGrid.OnLineEdit;
                                    ProcessNewRowSaved(row);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A row that throws counts as failed, and the loop goes on to the next
                            // row.
                            Exception ex = e;
                            savedRowsResult = false;
                            continue;
                        }
                        finally
                        {
                            row.ActionIsExecuting = false;
                            StateHasChanged();
                        }
                    }
                }


                // Saves new rows
                var dirtyNewRows = MetisGrid.Rows.Where(r => r.AddedAsNew == true).ToList();
                if (dirtyNewRows != null && dirtyNewRows.Count > 0)
                {
                    // Reversed because AddNewRow inserts at the top. Rows added as A then B sit in
                    // the order B, A, so A is saved first.
                    dirtyNewRows.Reverse();
                    foreach (var row in dirtyNewRows)
                    {
                        try
                        {
                            row.Columns = this._mColums;
                            bool isValidRow = row.IsRowValid();

                            rowsInvalids.Add(isValidRow);

                            if (!isValidRow)
                            {
                                savedRowsResult = false;
                            }
                            else
                            {
                                row.ActionIsExecuting = true;
                                StateHasChanged();
                                var wfm = await SaveRowResultAsync(row);
                                var rowSaved = wfm != null && wfm.HasAnAcceptableStatus();
                                savedRowsResult = savedRowsResult && rowSaved;
                                if (!rowSaved)
                                {
                                    await ProcessWFRowMessages(row, wfm);
                                }
                                else
                                {
                                    row.Undirty();
                                    row.EditableRow = MetisGrid.OnLineEdit;
                                    ProcessNewRowSaved(row);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Exception ex = e;
                            savedRowsResult = false;
                            continue;
                        }
                        finally
                        {
                            row.ActionIsExecuting = false;
                            StateHasChanged();
                        }
                    }
                }

                Control.SetValidationMessageGrid("");

                // Validity covers only the rows checked in this call. When none were checked, All
                // returns true.
                Control.IsValidControl = rowsInvalids.All(v => v == true);

                if (!Control.IsValidControl)
                {
                    Control.SetValidationMessageGrid(MetisGrid.GetValidationGridMessage() ?? "");
                }
            }
            catch (Exception e)
            {
                Exception ex = e;
                // Errors outside the per-row handling are only logged and leave savedRowsResult as
                // it was.
                Console.WriteLine("Recursive Save Error - " + ex.Message);
            }

            // True only when every row checked here was valid and accepted by the server.
            return savedRowsResult;
        }


        private async Task<MWorkflowResult> SaveRowResultAsync(MetisRowDto row)
        {
            MWorkflowResult workflowResult = null;

            var response = await SaveRow(row);

            if (response.IsSuccessStatusCode)
            {
                workflowResult = await response.Content.ReadFromJsonAsync<MWorkflowResult>();

                if (workflowResult != null)
                {
                    // The row takes the server's Oid, or 0 when the result has none. This replaces
                    // the temporary negative Oids that new rows start with.
                    row.Oid = workflowResult.Oid ?? 0;
                    if (workflowResult.HasAnAcceptableStatus() && HasSaveRowAction())
                    {
                        // The success toast appears only when the grid defines a save row action.
                        toastService?.ShowSuccess(Localizer["Row Saved"]);
                    }
                }
            }
            if (workflowResult == null)
            {
                // A failed response, or one without a readable result, becomes a localized warning
                // result, so callers always get a result to check.
                workflowResult = MWorkflowResult.BuildWarningResult(Localizer["The workflow response is empty. Notify you administrator or open a support ticket."]);
            }

            return workflowResult;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals. Loop bodies reuse the same numbers on every
            // pass, which the renderer allows, and SetKey on each row lets the diff follow rows
            // across inserts and swaps.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card-body");
            if (MetisGrid != null)
            {
                // The table needs at least one column and one row. Otherwise a no-information
                // message is shown; a null grid shows a loading control instead.
                bool hasData = MetisGrid.Columns.Count > 0 && MetisGrid.Rows != null && MetisGrid.Rows.Count > 0;
                if (hasData)
                {
                    var clientId = Control.ClientId;
                    var modalId = $"mm-multiple-control-meditor-modal-{clientId}-row";

                    // Hidden button whose id OnRowActionClic targets. Its click runs
                    // SetCurrentMethod, which shows the modal.
                    builder.OpenElement(3, "button");
                    builder.AddAttribute(4, "type", "button");
                    builder.AddAttribute(5, "class", "btn btn-primary d-none");
                    builder.AddAttribute(6, "id", $"mm-multiple-control-meditor-modal-button-{clientId}-row");
                    builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetCurrentMethod));
                    builder.CloseElement();

                    // The backdrop and modal are rendered only while _showModal is true.
                    if (_showModal)
                    {
                        builder.AddMarkupContent(9, "<div data-bs-backdrop=\"static\" data-bs-keyboard=\"false\" class=\"modal-backdrop fade show\"></div>");
                        builder.OpenElement(10, "div");
                        builder.AddAttribute(11, "id", modalId);
                        builder.AddAttribute(12, "class", "modal fade " + _modalClass);
                        builder.AddAttribute(13, "style", "display:" + _modalDisplay + ";");
                        builder.AddAttribute(14, "tabindex", "-1");
                        builder.AddAttribute(15, "aria-hidden", "true");

                        builder.OpenElement(17, "div");
                        builder.AddAttribute(18, "class", "modal-dialog modal-dialog-scrollable modal-lg");
                        builder.AddAttribute(19, "role", "document");

                        builder.OpenElement(21, "div");
                        builder.AddAttribute(22, "class", "modal-content");

                        builder.OpenElement(24, "div");
                        builder.AddAttribute(25, "class", "modal-header");
                        builder.OpenElement(27, "button");
                        builder.AddAttribute(28, "type", "button");
                        builder.AddAttribute(29, "id", "mm-multiple-control-grid-meditor-modal-row-close");
                        builder.AddAttribute(30, "class", "btn-close mm-btn-close-modal");
                        builder.AddAttribute(31, "data-bs-dismiss", "modal");
                        builder.AddAttribute(32, "aria-label", "Close");
                        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModalMethod));
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(36, "div");
                        builder.AddAttribute(37, "class", "modal-body");
                        // The method editor is hosted only while a row action has supplied its
                        // parameters. Its save and close events come back to MethodSaved and
                        // CloseModalMethod.
                        if (_methodParamas != null)
                        {
                            builder.OpenComponent<MMMethodControlsManager>(39);
                            builder.AddAttribute(40, "LoadByKey", true);
                            builder.AddAttribute(41, "Key", _methodParamas.DisplayKey);
                            builder.AddAttribute(42, "NodeId", _methodParamas.Oid);
                            builder.AddAttribute(43, "ContextIdentity", _methodParamas.Identity);
                            builder.AddAttribute(44, "ContextXpath", _methodParamas.XPath);
                            builder.AddAttribute(45, "StartKind", "GridEditor");
                            builder.AddAttribute(46, "AddtoBreadcrum", false);
                            builder.AddAttribute(47, "OpenFromModal", true);
                            builder.AddAttribute(48, "IdModal", modalId);
                            builder.AddAttribute(49, "OnMethodSaved", EventCallback.Factory.Create(this, MethodSaved));
                            builder.AddAttribute(50, "OnCloseModalAfterSave", EventCallback.Factory.Create(this, CloseModalMethod));
                            builder.CloseComponent();
                        }
                        builder.CloseElement();

                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.OpenElement(51, "div");
                    builder.AddAttribute(52, "id", "example2_wrapper");
                    builder.AddAttribute(53, "class", "dataTables_wrapper dt-bootstrap4");
                    builder.AddMarkupContent(55, "<div class=\"row\"><div class=\"col-sm-12 col-md-6\"></div><div class=\"col-sm-12 col-md-6\"></div></div>");
                    builder.OpenElement(56, "div");
                    builder.AddAttribute(57, "class", "row");
                    builder.OpenElement(59, "div");
                    builder.AddAttribute(60, "class", "col-sm-12");

                    builder.OpenElement(62, "table");
                    builder.AddAttribute(63, "id", clientId + "-grid");
                    builder.AddAttribute(64, "role", "grid");
                    builder.AddAttribute(65, "class", "table table-bordered table-hover dataTable dtr-inline");
                    builder.AddAttribute(66, "aria-labelledby", clientId + "-label");
                    builder.AddAttribute(67, "style", "width:" + (Control.Width ?? "100%"));

                    // The header row is written inside tbody, not in a thead.
                    builder.OpenElement(69, "tbody");

                    // Header row
                    builder.OpenElement(71, "tr");
                    foreach (var column in MetisGrid.Columns)
                    {
                        // Hidden columns are still shown in debug mode.
                        if (column.Visible || State.IsDebugMode)
                        {
                            builder.OpenElement(73, "th");
                            builder.AddAttribute(74, "style", column.Style);
                            // The sort class comes from the column's KeyAlias.
                            builder.AddAttribute(75, "class", "sorting " + GetSortClass(column.KeyAlias));
                            builder.AddAttribute(76, "rowspan", "1");
                            builder.AddAttribute(77, "colspan", "1");
                            builder.AddAttribute(78, "aria-label", column.Name);
                            builder.OpenElement(80, "span");
                            builder.AddAttribute(81, "id", clientId + "-" + column.KeyAlias);
                            builder.AddContent(83, column.Name);
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                    }
                    // The actions header needs an editable control and at least one row with
                    // actions.
                    if (!IsReadOnlyControl && AreRowActions)
                    {
                        builder.OpenElement(95, "th");
                        builder.AddAttribute(96, "rowspan", "1");
                        builder.AddAttribute(97, "colspan", "1");
                        builder.AddAttribute(98, "aria-label", "Actions");
                        builder.AddAttribute(99, "id", clientId + "-Actions");
                        builder.AddAttribute(100, "style", "width:5rem;");
                        builder.AddContent(102, Localizer["Actions"].Value);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    // Data rows
                    for (int rowIndex = 0; rowIndex < MetisGrid.Rows.Count; rowIndex++)
                    {
                        var gridRow = MetisGrid.Rows[rowIndex];
                        builder.OpenElement(103, "tr");
                        builder.AddAttribute(104, "id", clientId + "-row-" + rowIndex.ToString());
                        // Keys by the row's Uid, so moving or inserting rows does not mix up their
                        // cell components.
                        builder.SetKey(MetisGrid.Rows[rowIndex].Uid);

                        // Cells are walked by attribute index and paired with the column at the
                        // same index. A row's attributes must therefore be in column order and no
                        // more numerous than Columns.
                        for (int colIndex = 0; colIndex < gridRow.Attributes.Count; colIndex++)
                        {
                            var column = MetisGrid.Columns[colIndex];
                            if (column.Visible || State.IsDebugMode)
                            {
                                var cell = gridRow.Attributes[colIndex];
                                builder.OpenElement(106, "td");
                                builder.AddAttribute(107, "id", clientId + "-" + rowIndex.ToString() + "-" + colIndex.ToString());
                                builder.AddAttribute(108, "role", "gridcell");
                                builder.AddAttribute(109, "class", "dtr-control " + (GetSortClass(cell.Key) != "" ? "sorting_1" : ""));
                                builder.OpenComponent<DynamicComponent>(111);
                                // The cell editor type and its parameters come from GetControlType
                                // and GetParameters.
                                builder.AddAttribute(112, "Type", GetControlType(cell));
                                builder.AddAttribute(113, "Parameters", GetParameters(cell, rowIndex, colIndex, clientId));
                                builder.CloseComponent();
                                if (State.IsDebugMode)
                                {
                                    builder.AddMarkupContent(114, "<br>");
                                    builder.OpenElement(115, "span");
                                    builder.AddContent(117, "Value = ");
                                    builder.AddContent(118, gridRow.Attributes[colIndex].Value);
                                    builder.CloseElement();
                                    builder.AddMarkupContent(119, "<br>");
                                    builder.OpenElement(120, "span");
                                    builder.AddContent(122, "Edited Value = ");
                                    builder.AddContent(123, gridRow.Attributes[colIndex].EditedValue);
                                    builder.CloseElement();
                                }
                                builder.CloseElement();
                            }
                        }

                        // A row with Oid 0 gets an actions cell even when no row has actions. A
                        // read-only control never shows one.
                        if (!IsReadOnlyControl && (AreRowActions || gridRow.Oid == 0))
                        {
                            if (gridRow.EditGridActions != null && gridRow.EditGridActions.Count > 0)
                            {
                                // A busy row shows the loader with the current Status instead of
                                // its buttons.
                                if (gridRow.ActionIsExecuting)
                                {
                                    builder.OpenComponent<MMLoaderSmall>(124);
                                    builder.AddAttribute(125, "Message", Status);
                                    builder.CloseComponent();
                                }
                                else
                                {
                                    builder.OpenElement(126, "td");
                                    builder.OpenComponent<MMRowAction>(128);
                                    builder.AddAttribute(129, "Buttons", GetActions(rowIndex));
                                    builder.AddAttribute(130, "RowIndex", rowIndex);
                                    builder.AddAttribute(131, "Row", gridRow);
                                    builder.AddAttribute(132, "DescribedBy", clientId);
                                    builder.AddAttribute(133, "OnClick", EventCallback.Factory.Create<ActionButton>(this, OnRowActionClic));
                                    builder.AddAttribute(134, "IsOnlineEdit", MetisGrid.OnLineEdit);
                                    builder.AddAttribute(135, "EditMode", gridRow.EditableRow);
                                    builder.AddAttribute(136, "RowOid", new int?(gridRow.Oid));
                                    builder.AddAttribute(137, "RowsCount", MetisGrid.Rows.Count);
                                    builder.CloseComponent();

                                    builder.OpenElement(139, "p");
                                    // The diagnostic block is always rendered but hidden with
                                    // d-none unless debug mode is on.
                                    builder.AddAttribute(140, "class", State.IsDebugMode ? "" : "d-none");
                                    builder.AddMarkupContent(142, "Oid: ");
                                    builder.AddContent(143, gridRow.Oid);
                                    builder.AddMarkupContent(144, " Dirty: ");
                                    builder.AddContent(145, gridRow.Dirty);
                                    foreach (var attribute in gridRow.Attributes)
                                    {
                                        builder.OpenElement(146, "p");
                                        builder.AddContent(148, attribute.Key);
                                        builder.AddContent(149, " = ");
                                        builder.AddContent(150, attribute.Value);
                                        builder.AddContent(151, " (Ditry ");
                                        builder.AddContent(152, attribute.Dirty);
                                        builder.AddMarkupContent(153, ")");
                                        builder.CloseElement();
                                    }
                                    builder.CloseElement();
                                    builder.CloseElement();
                                }
                            }
                            else
                            {
                                // A placeholder cell keeps the column count when the row has no
                                // buttons.
                                builder.AddMarkupContent(154, "<td>&nbsp;</td>");
                            }
                        }
                        builder.CloseElement();

                        // Row messages
                        bool hasMessages = gridRow.Messages != null && gridRow.Messages.Count() > 0;
                        builder.OpenElement(155, "tr");
                        builder.AddAttribute(156, "id", clientId + "-row-" + rowIndex.ToString() + "-messages");
                        // Every data row is followed by a message row, hidden with d-none when it
                        // has no messages. Its class carries the Oid, e.g.
                        // "mm-grid-row-messages-15".
                        builder.AddAttribute(157, "class", "mm-grid-row-messages mm-grid-row-messages-" + gridRow.Oid.ToString() + " " + (hasMessages ? "" : "d-none"));
                        builder.OpenElement(159, "td");
                        // The colspan adds one to the column count to cover the actions column.
                        builder.AddAttribute(160, "colspan", MetisGrid.Columns.Count + 1);
                        if (hasMessages)
                        {
                            int messageIndex = 1;
                            foreach (var message in gridRow.Messages)
                            {
                                // Only error and validation messages are shown. The label counts
                                // all of the row's messages, so the second shown message of three
                                // reads "element 2 of 3".
                                if (message.Status.Equals("Validation") || message.Status.Equals("Error"))
                                {
                                    string ariaLabel = $"{message.Description} element {messageIndex} of {gridRow.Messages.Count()}, status {message.Status}";
                                    builder.OpenComponent<MMMessageSaveItem>(162);
                                    builder.AddAttribute(163, "Message", message);
                                    builder.AddAttribute(164, "AriaLabel", ariaLabel);
                                    builder.CloseComponent();
                                    messageIndex++;
                                }
                            }
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    // Summary footer
                    builder.OpenElement(166, "tfoot");
                    // The footer needs at least one column with validators, as computed by
                    // SumaryGrid.
                    if (haveSumaryCols)
                    {
                        builder.OpenElement(168, "tr");
                        builder.AddAttribute(169, "style", "background-clip: text");
                        builder.OpenElement(171, "td");
                        // The caption row spans one cell per column.
                        builder.AddAttribute(172, "colspan", MetisGrid.Columns.Count);
                        builder.AddContent(174, Localizer["Summary"].Value);
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(176, "tr");
                        builder.AddAttribute(177, "style", "border:0px; background-clip: text");
                        for (int colIndex = 0; colIndex < MetisGrid.Columns.Count; colIndex++)
                        {
                            var column = MetisGrid.Columns[colIndex];
                            // Hidden columns get no footer cell, even in debug mode where the
                            // header still shows them.
                            if (!column.Visible)
                            {
                                continue;
                            }

                            // Only columns with validators get a total. Other visible columns get
                            // a blank cell.
                            if (column.Validators.Count > 0)
                            {
                                switch (column.DataType)
                                {
                                    case DataType.Integer:
                                        int intTotal = 0;
                                        foreach (var summaryRow in MetisGrid.Rows)
                                        {
                                            // Totals read each row's attribute at the column's
                                            // index. Convert.ToInt32 of a null value gives 0.
                                            intTotal += Convert.ToInt32(summaryRow.Attributes[colIndex].Value);
                                        }
                                        builder.OpenElement(179, "td");
                                        builder.AddAttribute(180, "style", "border:0px");
                                        builder.OpenComponent<SfNumericTextBox<int?>>(182);
                                        builder.AddAttribute(183, "Readonly", true);
                                        builder.AddAttribute(184, "ShowSpinButton", false);
                                        builder.AddAttribute(185, "Value", new int?(intTotal));
                                        builder.CloseComponent();
                                        builder.CloseElement();
                                        break;
                                    case DataType.Double:
                                        double doubleTotal = 0d;
                                        colsSpan = 1;
                                        foreach (var summaryRow in MetisGrid.Rows)
                                        {
                                            doubleTotal += Convert.ToDouble(summaryRow.Attributes[colIndex].Value);
                                        }
                                        builder.OpenElement(186, "td");
                                        builder.AddAttribute(187, "style", "border:0px");
                                        builder.OpenComponent<SfNumericTextBox<double?>>(189);
                                        builder.AddAttribute(190, "Readonly", true);
                                        builder.AddAttribute(191, "ShowSpinButton", false);
                                        // The decimal places are parsed from the column's
                                        // DecimalDigits text.
                                        builder.AddAttribute(192, "Decimals", new int?(Convert.ToInt32(column.DecimalDigits)));
                                        builder.AddAttribute(193, "Value", new double?(doubleTotal));
                                        builder.CloseComponent();
                                        builder.CloseElement();
                                        break;
                                    case DataType.Money:
                                        double moneyTotal = 0d;
                                        colsSpan = 1;
                                        foreach (var summaryRow in MetisGrid.Rows)
                                        {
                                            moneyTotal += Convert.ToDouble(summaryRow.Attributes[colIndex].Value);
                                        }
                                        builder.OpenElement(194, "td");
                                        builder.AddAttribute(195, "style", "border:0px");
                                        builder.OpenComponent<SfNumericTextBox<double?>>(197);
                                        builder.AddAttribute(198, "Readonly", true);
                                        builder.AddAttribute(199, "ShowSpinButton", false);
                                        builder.AddAttribute(200, "Decimals", new int?(Convert.ToInt32(column.DecimalDigits)));
                                        // The format is "C" plus the digits, so "2" gives "C2": a
                                        // currency value with two decimals.
                                        builder.AddAttribute(201, "Format", "C" + column.DecimalDigits);
                                        builder.AddAttribute(202, "Value", new double?(moneyTotal));
                                        builder.CloseComponent();
                                        builder.CloseElement();
                                        break;
                                    case DataType.Percentage:
                                        double percentageAverage = 0d;
                                        colsSpan = 1;
                                        foreach (var summaryRow in MetisGrid.Rows)
                                        {
                                            percentageAverage += Convert.ToDouble(summaryRow.Attributes[colIndex].Value);
                                        }
                                        // Averaged over all rows. The count is at least 1 here
                                        // because hasData required rows: values 40 and 60 give 50.
                                        percentageAverage /= MetisGrid.Rows.Count;
                                        builder.OpenElement(203, "td");
                                        builder.AddAttribute(204, "style", "border:0px");
                                        builder.OpenComponent<SfNumericTextBox<double?>>(206);
                                        builder.AddAttribute(207, "Readonly", true);
                                        builder.AddAttribute(208, "ShowSpinButton", false);
                                        builder.AddAttribute(209, "Decimals", new int?(Convert.ToInt32(column.DecimalDigits)));
                                        builder.AddAttribute(210, "Value", new double?(percentageAverage));
                                        builder.CloseComponent();
                                        builder.CloseElement();
                                        break;
                                    default:
                                        builder.OpenElement(211, "td");
                                        builder.AddAttribute(212, "style", "border:0px");
                                        // Other data types with validators show a localized "not
                                        // implemented" note instead of a total.
                                        builder.AddContent(214, $"{Localizer["Type"]} {column.DataType} is not implemented yet");
                                        builder.CloseElement();
                                        break;
                                }
                            }
                            else
                            {
                                colsSpan++;
                                // A blank cell keeps the footer aligned with the columns above.
                                builder.AddMarkupContent(215, "<td style=\"border:0px\">&nbsp;</td>");
                            }
                        }
                        if (AreRowActions)
                        {
                            // A padding cell sits under the actions column whenever any row has
                            // actions.
                            builder.AddMarkupContent(216, "<td class=\"rowaction empty\" style=\"border:0px\">&nbsp;</td>");
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenComponent<NoInformationMessage>(217);
                    builder.CloseComponent();
                }
            }
            else
            {
                builder.OpenComponent<MMControlLoading>(218);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
    }
}
