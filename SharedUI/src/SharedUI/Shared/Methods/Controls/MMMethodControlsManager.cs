/*
 * Loads a method definition from the server, tracks its view mode, auto-saved data and validation
 * state, and saves the entered values, then polls for the workflow result. OnParametersSetAsync
 * calls GetMethod, which fetches the MethodVM, chooses read-only or editable mode, wires trigger
 * subscriptions and registers the page in breadcrumb and accordion state. OnAfterRenderAsync then
 * injects per-method JavaScript and fires initial change events. A save runs OnValidateMethod over
 * controls, sibling accordions and grid rows; SaveAsync then posts the values tagged with a
 * notification key, and ProcessNotification polls that key until FinishSave fills WorkflowResult
 * for the saving modal and OnSaving.
 */
#pragma warning disable S1135, S6962
using Blazored.Toast.Configuration;
using Blazored.Toast.Services;
using Metis.Domain.Common;
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Extensions;
using Metis.Domain.Common.Identity;
using Metis.Domain.Common.Language;
using Metis.Domain.Enums;
using Metis.Domain.Grid;
using Metis.WebUI.Shared.Common.Models;
using Metis.WebUI.Shared.Method;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Repositories;
using SharedUI.Shared.Methods.Controls.Common;
using SharedUI.Shared.Notifications;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.RegularExpressions;
using static System.Runtime.InteropServices.JavaScript.JSType;

#pragma warning restore S1135, S6962

namespace SharedUI.Shared.Methods.Controls
{
    public partial class MMMethodControlsManager : ComponentBase, IDisposable
    {
        #region Services
        [Inject]
        protected MLocalStorage MethodStorage { get; set; }

        [Inject]
        private IJSRuntime JS { get; set; }

        [Inject]
        protected IToastService ToastService { get; set; }

        [Inject]
        private MMAppState State { get; set; }

        [Inject]
        public HttpClient HttpClient { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = null;

        [Inject]
        private IToastService toastService { get; set; } = null;

        [Inject]
        private IHttpWrapper Repository { get; set; } = null;
        #endregion Services

        #region Props
        // Method Model
        public MethodVM Model { get; set; }

        private bool ShowBackDrop = false;

        [Parameter]
        public int Oid { get; set; }

        PageContextInfo _methodContextInfo;
        /// <summary>
        /// Built once, on first read, from ContextIdentity, ContextXpath and the app's current
        /// region and section. Later changes to parameters or context do not update the cached
        /// instance.
        /// </summary>
        public PageContextInfo MethodContextInfo
        {
            get
            {
                if (_methodContextInfo == null)
                {
                    _methodContextInfo = new PageContextInfo()
                    {
                        Identity = ContextIdentity,
                        XPath = ContextXpath,
                        RegionKey = State?.CurrentContext?.RegionKey,
                        SectionKey = State?.CurrentContext?.SectionKey
                    };
                }
                return _methodContextInfo;
            }
        }

        // context prop to validate and create breadcrumb
        // parent: complete xpath to the view
        [Parameter]
        public string ContextXpath { get; set; }

        // Parent: actual identity page
        [Parameter]
        public string ContextIdentity { get; set; }

        [Parameter]
        public int NodeId { get; set; }

        // Multiple Procedure Usage Key (Attribute, my task)
        [Parameter]
        public string Key { get; set; }

        [Parameter]
        public bool IsFromView { get; set; } = false;

        // Parameter
        // Region **METISHOME** o **ITEMMENU**
        [Parameter]
        public string RegionKey { get; set; } = string.Empty;

        // Parameter
        // Section actual ej. NEW, HOME, EXPLORER, EXPLANDMA
        [Parameter]
        public string SectionKey { get; set; } = string.Empty;

        [Parameter]
        public bool IsWizard { get; set; } = false;

        [Parameter]
        public Metis.Domain.Common.Language.Wizard WizardState { get; set; }

        [Parameter]
        public int CurrentIndexWizard { get; set; } = 0;

        [Parameter]
        public bool LoadByKey { get; set; } = false;

        [Parameter]
        public bool IsWizardEndStep { get; set; } = false;

        [Parameter]
        public bool IsWizardFirstStep { get; set; } = false;

        [Parameter]
        public bool AddtoBreadcrum { get; set; } = true;

        [Parameter]
        public string Mode { get; set; } = "editable";

        [Parameter]
        public EventCallback<(MethodVM, bool, bool)> OnWizardClickSave { get; set; }

        [Parameter]
        public EventCallback<MethodVM> OnWizardClickPrevius { get; set; }

        [Parameter]
        public EventCallback<BaseControl> OnWizardControlChange { get; set; }

        [Parameter]
        public EventCallback OnWizardClickCancel { get; set; }

        [Parameter]
        public EventCallback<string> OnWizardLoadMethod { get; set; }

        [Parameter]
        public EventCallback OnMethodSaved { get; set; }

        [Parameter]
        public EventCallback OnCloseModalAfterSave { get; set; }

        [Parameter]
        public EventCallback OnShowOwnerModal { get; set; }

        [Parameter]
        public EventCallback OnAccordeonMethodSaved { get; set; }

        [Parameter]
        public EventCallback OnAccordeonRefreshRequest { get; set; }

        [Parameter]
        public EventCallback<ActionButton> OnSelectRowAction { get; set; }

        [Parameter]
        public string WizardDisplayKey { get; set; }

        [Parameter]
        public bool OpenFromModal { get; set; } = false;

        [Parameter]
        public string IdModal { get; set; } = string.Empty;

        [Parameter]
        public bool ShowMethodName { get; set; } = true;

        [Parameter]
        public Metis.Domain.Common.Language.Attribute EditableAttribute { get; set; }

        // Is method editable?
        private bool Editable { get; set; } = false;

        [Parameter]
        public string StartKind { get; set; } = "method";

        [Parameter]
        public List<ActionButton> GridRowActions { get; set; }
        #endregion Props
        /// <summary>
        /// Filled by AddMethodToContext and handed to State.SetCurrentContext; the same instance is
        /// reused for every load.
        /// </summary>
        public InfoPageVm _infoPage { get; set; } = new InfoPageVm();
        public DotNetObjectReference<MMMethodControlsManager> DotnetReferenceMethod;
        private string _coSelectorModalLoadingOpen = "#mm-method-loading-modal-open";
        /// <summary>
        /// Selector of the element that MethodNotSaved clicks through JS to close the loading
        /// modal.
        /// </summary>
        private string _coSelectorModalLoadingClose = "#mm-method-loading-modal-close";
        private bool saved = false;
        private bool savedFail = false;
        private bool saveMethodDone = false;
        /// <summary>
        /// Set only when the user leaves edit mode through the toggle. On an editable method it
        /// hides the validation summary wrapper, and while it is set MethodSaveSuccess skips its
        /// own switch to read-only.
        /// </summary>
        private bool _readOnlyMode = false;
        private bool _isSavingState = false;
        private bool refreshContext = false;
        private bool redirectToMyTasks = false;
        private string statusOperation = string.Empty;
        /// <summary>
        /// Query parameters for loading the method. GetQuery overwrites its keys on each call, and
        /// entries set by an earlier call stay in the dictionary.
        /// </summary>
        private Dictionary<string, string> _datosQuery = new Dictionary<string, string>();
        /// <summary>
        /// Query values are dropped when their lower-cased text is one of these. For example, Oid 0
        /// gives no methodOid parameter and an empty context is not sent.
        /// </summary>
        private readonly List<string> _defaults = new List<string>() { "false", "", "0" };
        private bool IsValid = true;
        /// <summary>
        /// Namespace prefix that GetControlType joins with "MM", the control type and "Control" to
        /// find a component type by name.
        /// </summary>
        private readonly string _nameSpaceComponents = "SharedUI.Shared.Methods.Controls.";
        private readonly string _nameSpaceControls = "Metis.Domain.Common.Controls.";
        private bool showLoader = false;
        /// <summary>
        /// False in read-only mode; it hides the save, cancel and row-action buttons.
        /// </summary>
        private bool? _showButtons = true;
        /// <summary>
        /// Re-entrancy guard for OnParametersSetAsync, used together with _methodDone. Loading
        /// starts only while it is false, and it is cleared only after a load has completed.
        /// </summary>
        private bool _methodLoading = false;
        private bool _methodDone = false;
        private string _idTitle = "";
        /// <summary>
        /// Guid for the current save. It is sent with the form as notificationUniqueKey and polled
        /// at api/notifications/{key} by ProcessNotification.
        /// </summary>
        private string _uniqueNotificationKey;
        /// <summary>
        /// Localization key of the message shown when the method has no controls.
        /// </summary>
        private string TraceIfNull = "NoInformationMessage";

        private bool _showInitialAlert { get; set; } = true;
        /// <summary>
        /// Method name used in the screen-reader alert and the edit button label; set after a load.
        /// </summary>
        public string _titleMethod = "";

        [CascadingParameter]
        private Task<AuthenticationState> authenticationState { get; set; }

        private string CustomJSCode { get; set; }
        private bool _customJSCodeIsLoaded { get; set; }


        /// <summary>
        /// Holds the localized "Edit" or "Cancel Edit" text. The class compares against these
        /// strings to know the current mode, so every value must come from the same Localizer.
        /// </summary>
        private string _nameButtonMode = "";

        /// <summary>
        /// Outcome of the last save. It comes from the save response when the status is not
        /// acceptable, otherwise from the polled notification. It is read by the saving modal,
        /// ProcessStatusAndMessagesAsync, and a container collecting accordion results.
        /// </summary>
        public MWorkflowResult WorkflowResult = null;

        /// <summary>
        /// Grid components of this method. The list itself is passed in Parameters.Grids to each
        /// MultipleControl component, then iterated for grid saves, read-only reloads and the debug
        /// panel. It is cleared before a different method is loaded.
        /// </summary>
        private List<MMMultipleControl> _razorGridControls = new List<MMMultipleControl>();

        /// <summary>
        /// True while auto-saved values wait for the user's yes or no answer; meanwhile the render
        /// shows MMUnsavedChangesControl and the form stays hidden.
        /// </summary>
        private bool _hasPrealoadedData = false;

        /*
            for support save flow when the method has grid control
            
            set by GridControlEditorModal when IsExternalSave 

            MMMethodManager: ExternalSave
            MMMultipleControl: ExternalSave(InitPanelSave: si es un grid que por su confNavArrow esta en flujo alterno)
            -> ValidateDirtyValidRows
            -> TrySaveGridDirtyRows
            GridControlEditoModal notify saveDone
            
        */
        public bool ExternalSaveFlag { get; set; }

        /// <summary>
        /// True while TrySaveAndValidateSatateAccordions saves accordions; passed to the saving
        /// modal as WaitingResponses.
        /// </summary>
        private bool WaitNextWFResult { get; set; }

        /// <summary>
        /// If true opened from Next Step.
        /// </summary>
        public bool _toNext { get; set; }

        /// <summary>
        /// Localization key for the save button: "Save" in grid-method editors, otherwise the
        /// model's SaveButtonText.
        /// </summary>
        private string SaveButtonLabel { get; set; }
        /// <summary>
        /// Workflow results that carry messages, collected from accordions saved by this container.
        /// Created on first use and passed to the saving modal.
        /// </summary>
        private List<MWorkflowResult> _workflowResults { get; set; }
        /// <summary>
        /// Every assignment also calls the JS function OpenSavingModal with the new value. The call
        /// is not awaited, so the setter returns before the browser acts.
        /// </summary>
        private bool isSaving
        {
            get
            {
                return _isSavingState;
            }
            set
            {
                _isSavingState = value;
                JS.InvokeVoidAsync("OpenSavingModal", _isSavingState);
            }
        }

        /// <summary>
        /// Parameters for the next DynamicComponent. GetControlType replaces the dictionary for
        /// each control, so it holds only until the next control is resolved.
        /// </summary>
        public IDictionary<string, object> ControlParameters { get; set; }

        [Parameter]
        public bool ChangeViewMode { get; set; }

        /// <summary>
        /// While false, ShowMethod hides the form and button bar. It becomes true once auto-saved
        /// data has been handled or turns out to be absent.
        /// </summary>
        private bool _visibleMethod { get; set; }

        /// <summary>
        /// Restores the auto-saved values accepted with Yes in MMUnsavedChangesControl. Each
        /// control is matched by Key against the stored copy for this method Oid and context
        /// identity, flagged as recovering, and given the stored value.
        /// </summary>
        private async Task RecoveryAutoSaveData()
        {
            // if we are here it means the user want to recover his data.
            var savedMethod = await MethodStorage?.RecoverPreloadedData(Model?.Oid.ToString() ?? "0", ContextIdentity);

            if (savedMethod != null)
            {
                for (var i = 0; i <= Model.Controls.Count - 1; i++)
                {
                    var control = Model.Controls[i];
                    var jsonControl = savedMethod.Controls.Find(c => c.Control == control.Key.ToString());

                    if (jsonControl != null)
                    {
                        var value = jsonControl.ValueString;
                        control.IsRecoveringData = true;
                        control.RecoveredData = value;

                        // When Model.IsObserverOfAnyControl is true for a control, it gets only
                        // RecoveredData and IsRecoveringData; its value is not set or raised here.
                        if (!Model.IsObserverOfAnyControl(control))
                        {
                            // For "Multiple" controls the saved Grid object is serialized to JSON
                            // and used as both the recovered data and the value. Other types take
                            // the stored ValueString directly and also update their own
                            // ValueString.
                            if (control.Type == "Multiple")
                            {
                                value = JsonConvert.SerializeObject(jsonControl.Grid);
                                control.RecoveredData = value;
                                control.ControlValue.item.value = value;
                                control.RaiseValueChanged(value, true);
                            }
                            else
                            {
                                control.ControlValue.item.value = value;
                                control.ValueString = value;
                                control.RaiseValueChanged(value, true);
                            }
                        }
                    }
                }
            }

            // The prompt is dismissed first; storage is re-enabled and the form shown only after a
            // 250 ms pause.
            _hasPrealoadedData = false;

            await Task.Delay(250);
            MethodStorage.Enabled = true;
            _visibleMethod = true;
        }

        /// <summary>
        /// Sets Editable from EditableAttribute. With conditions, Editable is the AND of the
        /// evaluated conditions; without them, it is the attribute's Value, or true when Value is
        /// null. Nothing changes when the attribute is absent.
        /// </summary>
        private void EditableOptionReview()
        {
            if (EditableAttribute != null)
            {
                bool simpleValue = true;
                if (EditableAttribute.Value != null)
                {
                    // bool.Parse accepts only "true" or "false", in any case, and throws for
                    // anything else, such as "yes".
                    simpleValue = bool.Parse(EditableAttribute?.Value);
                }
                List<Condition> conditions = EditableAttribute?.Conditions;

                if (conditions != null && conditions.Count() > 0)
                {
                    bool conditionResult = true;

                    // Only a contextexists condition with the contains operator is evaluated;
                    // other conditions leave conditionResult unchanged. For example, Value "false"
                    // with one condition contains "A,B" and current XPath "ROOT/A" gives Editable
                    // true, and a list of only unknown conditions also gives true.
                    foreach (Condition item in conditions)
                    {
                        string name = item.Name;
                        string op = item.Operator;
                        string value = item.Value;

                        if (name.Equals("contextexists", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (op.Equals("contains", StringComparison.InvariantCultureIgnoreCase))
                            {
                                conditionResult = conditionResult && ProcessConditionContextExists(value);
                            }
                        }
                    }

                    Editable = conditionResult;
                }
                else
                {
                    Editable = simpleValue;
                }
            }
        }

        /// <summary>
        /// Returns true when the current context XPath contains any listed value. Whitespace is
        /// stripped and the text is split on commas, so " A , B " becomes ["A","B"] and XPath
        /// "ROOT/B/C" matches B. An empty input becomes a single empty string, which
        /// String.Contains always finds.
        /// </summary>
        private bool ProcessConditionContextExists(string contextValues)
        {
            bool result = false;
            Regex rx = new Regex(@"\s+");
            string text = rx.Replace(contextValues, string.Empty);
            List<string> listValues = text.Split(",").ToList();

            foreach (string itemValue in listValues)
            {
                if (State.CurrentContext.XPath.Contains(itemValue))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }
        #region LifeCycle Methods

        /// <summary>
        /// Asks the parent, through OnAccordeonRefreshRequest, to refresh this accordion.
        /// </summary>
        public async Task AccordeonRefreshAsync()
        {
            await OnAccordeonRefreshRequest.InvokeAsync();
        }

        /// <summary>
        /// Inline style for the form and the button bar: display:none until _visibleMethod is set.
        /// </summary>
        private string ShowMethod()
        {
            if (!_visibleMethod)
            {
                return "display:none;";
            }

            return "";
        }

        /// <summary>
        /// Handles No in the unsaved-data prompt and the cleanup after a successful save. It
        /// deletes the stored copy for this method and context, then after 250 ms enables storage
        /// and shows the form.
        /// </summary>
        private async Task CleanAutoSave()
        {
            if (MethodStorage != null)
            {
                MethodStorage.CleanPreloadedData(Model?.Oid.ToString() ?? "0", ContextIdentity);
            }

            _hasPrealoadedData = false;

            await Task.Delay(250);
            MethodStorage.Enabled = true;
            _visibleMethod = true;
        }

        /// <summary>
        /// Checks local storage for auto-saved values of this method and context. If there are
        /// none, the form is shown and storage enabled at once; if there are some, the form stays
        /// hidden until the user answers the prompt. Being async void, callers continue before it
        /// completes, and the StateHasChanged at its end refreshes the view.
        /// </summary>
        private async void FindPreloadData()
        {
            _hasPrealoadedData = await MethodStorage?.HasPreloadedData(Model?.Oid.ToString() ?? "0", ContextIdentity);

            if (!_hasPrealoadedData)
            {
                _visibleMethod = true;
                MethodStorage.Enabled = true;
            }
            else
            {
                // the confirm yes or no display this form. we need prepare
                _visibleMethod = false;
            }

            StateHasChanged();
        }

        /// <summary>
        /// Loads the method on the first parameter set and reloads it when the target Oid or Key
        /// changes; _methodLoading makes overlapping calls return early.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // The _methodLoading fixed reload because exists several asyn process that affect this. fixed it OnParametersSetAsync
            if (_methodLoading)
                return;

            try
            {
                _methodLoading = true;
                // EditableAttribute is re-evaluated on every parameter set, before any load.
                EditableOptionReview();

                if (Model == null)
                {
                    await GetMethod();
                }
                else
                {
                    // With ChangeViewMode set, the Mode parameter is applied again to the loaded
                    // model.
                    if (ChangeViewMode)
                    {
                        await ViewModeReview();
                    }

                    if (string.IsNullOrEmpty(StartKind) || StartKind == "method")
                    {
                        // Switching the oid or display key replaces the whole method; a method
                        // opened by oid has no Key to compare. Grid references from the previous
                        // method are cleared so saves do not reach stale grids.
                        if (Model.Oid != Oid && Oid > 0)
                        {
                            Model = null;
                            _razorGridControls.Clear();
                            await GetMethod();
                        }
                        else if (!string.IsNullOrEmpty(Key) && Model.DisplayKey != Key)
                        {
                            Model = null;
                            _razorGridControls.Clear();
                            await GetMethod();
                        }
                    }
                }
            }
            finally
            {
                // _methodDone becomes true after the first completed load and is never reset, so
                // from then on the guard is always cleared here. Before that, a load skipped
                // because another was in progress leaves the guard set.
                if (_methodDone)
                {
                    _methodLoading = false;
                }
            }
        }

        /// <summary>
        /// Id that the error summary links to: the control's ClientId, or for an HtmlControl the
        /// rich text editable area. For example, "c7" becomes "c7-richtext_rte-editable".
        /// </summary>
        private string GetDataField(BaseControl control)
        {
            var key = control?.ClientId;
            if (control is HtmlControl)
            {
                key = control.ClientId + "-richtext_rte-editable";
            }
            return key;
        }

        /// <summary>
        /// Applies the Mode parameter to a model that is already loaded; Mode is compared
        /// case-insensitively and other values change nothing. "readonly" drops any pending
        /// auto-save prompt, shows the form and hides the buttons. "editable" shows the buttons and
        /// looks for auto-saved data, except in a GridMethodEditor or during an external save.
        /// </summary>
        private async Task ViewModeReview()
        {
            if (Model != null)
            {
                if (Mode?.ToLower().Equals("readonly") ?? false)
                {
                    _hasPrealoadedData = false;
                    _visibleMethod = true;

                    Model.ViewMode = MethodViewMode.ReadOnly;
                    _showButtons = false;
                    ChangeControls(MethodViewMode.ReadOnly);
                }

                if (Mode?.ToLower().Equals("editable") ?? false)
                {
                    Model.ViewMode = MethodViewMode.Editable;
                    _showButtons = true;
                    ChangeControls(MethodViewMode.Editable);

                    // StartKind is compared case-sensitively here, so a lower-case
                    // "gridmethodeditor" still checks for preloaded data.
                    if (!StartKind.Equals("GridMethodEditor") && ExternalSaveFlag == false)
                    {
                        FindPreloadData();
                    }
                }
            }
        }

        /// <summary>
        /// Resets per-instance state, copies the auto-save setting into storage and subscribes to
        /// app state changes. Dispose removes the subscription.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (MethodStorage != null && State?.SystemInfo != null)
            {
                MethodStorage.AutoSaveEnabled = State.SystemInfo.AutoSaveEnabled;
            }

            _idTitle = "";
            _razorGridControls.Clear();
            _readOnlyMode = false;
            showLoader = true;

            State.LoadingMethod = false;
            _methodDone = false;
            State.ChangeState += StateHasChanged;

            // Decimal digits are fetched from the server when the stored setting is zero or less,
            // or equals 2. The request runs in the background.
            if (State.SystemInfo.DecimalDigits <= 0 || State.SystemInfo.DecimalDigits == 2)
            {
                EnsureDecimalDigitsFeature();
            }
        }

        /// <summary>
        /// Reads api/systeminfo/getdecimaldigits and stores the number in State.SystemInfo when the
        /// body parses as an integer. Errors and non-success codes are only written to the console,
        /// and since the method is async void nothing waits for it.
        /// </summary>
        private async void EnsureDecimalDigitsFeature()
        {
            try
            {
                HttpResponseMessage response = await HttpClient.GetAsync($"api/systeminfo/getdecimaldigits");

                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();

                    if (int.TryParse(result, out int decimaldigits))
                    {
                        State.SystemInfo.DecimalDigits = decimaldigits;
                    }
                }
                else
                {
                    Console.WriteLine($"Error: {response.StatusCode}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Fetches the method definition, sets the view mode, buttons and save label, and registers
        /// the page. The fetch is skipped while State.LoadingMethod shows another load in progress.
        /// The finally block runs in every case: it leaves Model non-null, checks auto-saved data
        /// and registers the accordion state.
        /// </summary>
        private async Task GetMethod()
        {
            _idTitle = "";

            saveMethodDone = false;
            WorkflowResult = null;
            try
            {
                if (!State.LoadingMethod)
                {
                    if (OpenFromModal == false)
                    {
                        // Outside a modal, the JS control references of the previous page are
                        // cleared before loading.
                        await JS.ControlsReferencesClear("ControlsManager");
                    }

                    _customJSCodeIsLoaded = false;
                    State.LoadingMethod = true;
                    State.StateChanged();
                    var query = GetQuery();
                    // Loads by Oid through api/method, or by Key through api/methodkey for wizards
                    // and LoadByKey; GetQuery builds the matching parameters.
                    var url = (!IsWizard && !LoadByKey) ? $"api/method?{query}" : $"api/methodkey?{query}";
                    _nameButtonMode = @Localizer["Edit"];
                    var response = await Repository.Get<MethodVM>(url);

                    if (response != null)
                    {
                        if (!response.Error)
                        {
                            // A response for the Oid already shown keeps the existing model and
                            // its entered values.
                            if (Model == null || Model.Oid != response.Response.Oid)
                            {
                                Model = response.Response;

                                if (Model != null)
                                {
                                    MethodStorage.Model = Model;
                                    bool hasNullControls = Model.Controls.Any(c => c == null);
                                    if (hasNullControls)
                                    {
                                        Console.WriteLine("Modelo con controles nulos");
                                    }

                                    saved = false;

                                    // Both checks run, and the editable one runs second, so it
                                    // wins when both hold. Mode "readonly" with Model.Editable
                                    // true ends editable with "Cancel Edit", and Mode "editable"
                                    // on a non-editable model also ends editable.
                                    if ((Mode?.ToLower().Equals("readonly") ?? false) || !Model.Editable)
                                    {
                                        Model.ViewMode = MethodViewMode.ReadOnly;
                                        _nameButtonMode = @Localizer["Edit"];
                                        ChangeControls(MethodViewMode.ReadOnly);
                                    }

                                    if ((Mode?.ToLower().Equals("editable") ?? false) || Model.Editable)
                                    {
                                        Model.ViewMode = MethodViewMode.Editable;
                                        _nameButtonMode = @Localizer["Cancel Edit"];
                                        ChangeControls(MethodViewMode.Editable);
                                    }

                                    if (Model.ViewMode == MethodViewMode.ReadOnly)
                                    {
                                        _showButtons = false;
                                    }
                                    else
                                    {
                                        _showButtons = true;
                                    }

                                    // Case-sensitive match: only "GridMethodEditor" gets the
                                    // generic Save label.
                                    if (StartKind == "GridMethodEditor")
                                    {
                                        SaveButtonLabel = @Localizer["Save"];
                                    }
                                    else
                                    {
                                        SaveButtonLabel = Model.SaveButtonText;
                                    }
                                }
                            }

                            if (Model != null)
                            {
                                if (AddtoBreadcrum)
                                {
                                    AddMethodToContext();
                                }

                                // Wires subscriptions between controls from their Triggers and
                                // Listeners once the model is available.
                                ConfigureTriggers();
                            }
                        }
                        else
                        {
                            // An error response leaves Model null, and the finally block then
                            // replaces it with an empty model.
                            Model = null;
                        }
                    }
                    else
                    {
                        Model = null;
                    }

                    // Marks that a load completed, which lets OnParametersSetAsync release its
                    // guard.
                    _methodDone = true;

                    // _idTitle is the heading id, for example "pageTitle-INVOICE", or
                    // "pageTitle-action" when there is no DisplayKey.
                    if (Model != null && Model?.DisplayKey != null)
                    {
                        _idTitle = "pageTitle-" + Model?.DisplayKey;
                    }
                    else
                    {
                        _idTitle = "pageTitle-action";
                    }

                    if (Model != null && Model?.Name != null)
                    {
                        _titleMethod = Model.Name.ToString();
                    }
                }
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // When no access token is available, the authentication library's Redirect sends
                // the user to sign in.
                exception.Redirect();
            }
            finally
            {
                // Inside a modal, JS helpers keyed by IdModal move focus into the dialog.
                if (OpenFromModal)
                {
                    if (string.IsNullOrEmpty(IdModal) == false)
                    {
                        await JS.InvokeVoidAsync("tabModal", IdModal);
                        await JS.InvokeVoidAsync("focusCloseModal", IdModal);
                    }
                }

                // Auto-save falls back to enabled when system info is missing.
                MethodStorage.AutoSaveEnabled = State?.SystemInfo?.AutoSaveEnabled ?? true;

                FindPreloadData();

                State.LoadingMethod = false;

                // An empty model replaces a failed load so the render leaves the loader branch.
                if (Model == null)
                {
                    Model = new MethodVM();
                }

                // Registers this instance with State's accordion tracking under StartKind.
                SetStateAccordionMethodManager();

                StateHasChanged();
            }
        }

        /// <summary>
        /// Describes the loaded method to the app state for breadcrumb and context: its name and
        /// description, the current section, XPath, identity and region, and the method Oid.
        /// </summary>
        private void AddMethodToContext()
        {
            if (Model == null)
            {
                return;
            }

            _infoPage.Name = Model.Name;
            _infoPage.Title = Model.Name;
            _infoPage.Description = Model.Description;
            _infoPage.SectionKey = State.CurrentContext.SectionKey;
            _infoPage.Xpath = State.CurrentContext.XPath;
            _infoPage.Identity = State.CurrentContext.Identity;
            _infoPage.RegionKey = State.CurrentContext.RegionKey;
            _infoPage.IsSection = false;
            // The breadcrumb is replaced only at the root, meaning XPath SYSTEM_ROOT with section
            // NEW or HOME.
            _infoPage.ReplaceBreadcrum = (State.CurrentContext.XPath == "SYSTEM_ROOT" && (State.CurrentContext.SectionKey == "NEW" || State.CurrentContext.SectionKey == "HOME")) ? true : false;
            State.SetCurrentMethodOid(Model.Oid);
            State.SetCurrentContext(_infoPage);
        }

        /// <summary>
        /// Maps a control to its component type by name. As side effects, it stamps the method Oid
        /// on the control and rebuilds ControlParameters for it. Type "Text" resolves to
        /// SharedUI.Shared.Methods.Controls.MMTextControl, while a null model, a null type or an
        /// unknown name gives MMNotImplementedControl. Type.GetType with a bare name looks only in
        /// the calling assembly and the core library.
        /// </summary>
        private Type GetControlType(BaseControl control)
        {
            if (Model == null)
            {
                return Type.GetType(_nameSpaceComponents + "MMNotImplementedControl");
            }

            if (control.Type != null)
            {
                control.MethodOid = Model.Oid;

                // same for all controls
                ControlParameters = new Dictionary<string, object>() {
                { "Parameters", new Common.MMParametersControl() {
                        Control = control,
                        Grids = control is MultipleControl ? _razorGridControls : null,
                        MethodContext = MethodContextInfo,
                        OnControlChange = EventCallback.Factory.Create(this, async () =>
                        {
                        }),
                        OnControlLoading = EventCallback.Factory.Create(this, async () =>
                        {
                        })
                    }
                }};

                var method = Type.GetType(_nameSpaceComponents + "MM" + control.Type + "Control");
                if (method != null)
                {
                    return method;
                }
                else
                {
                    return Type.GetType(_nameSpaceComponents + "MMNotImplementedControl");
                }
            }

            return Type.GetType(_nameSpaceComponents + "MMNotImplementedControl");
        }

        /// <summary>
        /// Builds the load query, dropping values listed in _defaults and URL-encoding the rest. By
        /// Oid it sends methodOid, nodeId, contextXpath and contextIdentity. For example, Oid 15,
        /// NodeId 0, XPath "A B" and identity "X" give methodOid=15, contextXpath=A+B and
        /// contextIdentity=X, with nodeId omitted.
        /// </summary>
        private string GetQuery()
        {
            if (!IsWizard && !LoadByKey)
            {
                if (_datosQuery == null) _datosQuery = new Dictionary<string, string>();

                _datosQuery["methodOid"] = Oid.ToString();
                _datosQuery["nodeId"] = NodeId.ToString();
                _datosQuery["contextXpath"] = ContextXpath;
                _datosQuery["contextIdentity"] = ContextIdentity;

                return string.Join("&", _datosQuery.Where(x => !_defaults.Contains(x.Value.ToLower())).Select(x => x.Key + "=" + System.Web.HttpUtility.UrlEncode(x.Value)).ToArray());
            }

            if (_datosQuery == null) _datosQuery = new Dictionary<string, string>();

            _datosQuery["key"] = Key;
            _datosQuery["nodeId"] = NodeId.ToString();
            _datosQuery["contextXpath"] = ContextXpath;
            _datosQuery["contextIdentity"] = ContextIdentity;
            // The key branch also sends section and region, which default to MYTASKS and ITEMMENU
            // when empty.
            _datosQuery["sectionKey"] = string.IsNullOrEmpty(SectionKey) ? "MYTASKS" : SectionKey;
            _datosQuery["regionKey"] = string.IsNullOrEmpty(RegionKey) ? "ITEMMENU" : RegionKey;

            return string.Join("&", _datosQuery.Where(x => !_defaults.Contains(x.Value.ToLower())).Select(x => x.Key + "=" + System.Web.HttpUtility.UrlEncode(x.Value)).ToArray());
        }
        #endregion LifeCycle Methods

        #region Validations

        /// <summary>
        /// A synchronous check wrapped in a Task. It records in Model.IsValid whether every control
        /// reports IsValidControl and returns the same value, or false when there is no model or no
        /// controls.
        /// </summary>
        private Task<bool> IsValidMethod()
        {
            if (Model == null)
                return Task.FromResult(false);

            if (Model?.Controls == null) return Task.FromResult(false);

            var hasInvalidsControls = Task.FromResult(Model.Controls.Any(c => !c.IsValidControl)).Result;

            if (!hasInvalidsControls)
            {
                Model.IsValid = true;
            }
            else
            {
                Model.IsValid = false;
            }

            return Task.FromResult(!hasInvalidsControls);
        }
        #endregion Validations

        #region Methods

        /// <summary>
        /// Save button handler: marks the form as saving, validates controls, accordions and grid
        /// rows, and posts only when all pass. On failure, savedFail lets OnAfterRenderAsync focus
        /// the error summary.
        /// </summary>
        private async Task OnSubmitMethodAsync()
        {
            isSaving = true;
            StateHasChanged();
            var modelValidation = await OnValidateMethod();
            if (!modelValidation)
            {
                savedFail = true;
                saveMethodDone = false;
                isSaving = false;
                await JS.InvokeVoidAsync("BodyModalstate", false);
                StateHasChanged();
                return;
            }

            await SaveAsync();
            StateHasChanged();
        }

        /// <summary>
        /// Called by a container to save this instance as an accordion. ExternalSaveFlag suppresses
        /// this instance's saving modal, and the result is true only when the controls are still
        /// valid after the save.
        /// </summary>
        public async Task<bool> ExternalSave()
        {
            ExternalSaveFlag = true;
            var resultExternalSave = true;

            await OnSubmitMethodAsync();
            var isValMethod = await IsValidMethod();
            resultExternalSave = isValMethod && Model.IsValid;

            return resultExternalSave;
        }

        /// <summary>
        /// Validation only, for a container checking its accordions. ExternalSaveFlag is set just
        /// for the duration of OnValidateMethod.
        /// </summary>
        public async Task<bool> ExternalValidate()
        {
            ExternalSaveFlag = true;
            await OnValidateMethod();
            var isValMethod = await IsValidMethod();
            ExternalSaveFlag = false;

            return isValMethod && Model.IsValid;
        }

        /// <summary>
        /// Navigates two path segments up from the current address, so "items/orders/edit/5"
        /// becomes "items/orders".
        /// </summary>
        private async Task OnCancelMethodAsync()
        {
            string url = NavigationManager.ToBaseRelativePath(NavigationManager.Uri);
            var partials = url.Split("/");
            IEnumerable<string> cancelpath = partials.SkipLast(2);

            NavigationManager.NavigateTo(string.Join("/", cancelpath), false, false);
        }

        /// <summary>
        /// Edit toggle handler, driven by the button label. From "Edit" it switches all controls to
        /// editable, shows the buttons and checks for auto-saved data. Otherwise it switches to
        /// read-only, drops the auto-save prompt and reloads each grid's data.
        /// </summary>
        private async Task OnChangeModeReadOnlyAsync()
        {
            if (_nameButtonMode == @Localizer["Edit"])
            {
                _nameButtonMode = @Localizer["Cancel Edit"];
                ChangeControls(MethodViewMode.Editable);
                _showButtons = true;
                _readOnlyMode = false;
                Model.Editable = true;
                Model.ViewMode = MethodViewMode.Editable;

                FindPreloadData();
                Console.WriteLine("GetMethod, despues de OnChangeModeReadOnlyAsync");
            }
            else
            {
                _hasPrealoadedData = false;
                _visibleMethod = true;

                _nameButtonMode = @Localizer["Edit"];
                ChangeControls(MethodViewMode.ReadOnly);
                _showButtons = false;
                _readOnlyMode = true;
                Model.Editable = false;
                Model.ViewMode = MethodViewMode.ReadOnly;

                // When leaving edit mode, grids are reloaded one after another.
                if (_razorGridControls != null && _razorGridControls.Count > 0)
                {
                    foreach (MMMultipleControl gc in _razorGridControls)
                    {
                        await gc.LoadDataAsync(false);
                        await gc.ReloadGridControlAsync();
                    }
                }
            }
            SetStateAccordionMethodManager();
        }

        /// <summary>
        /// Sets every control's ViewMode; callers set the model's own ViewMode.
        /// </summary>
        private void ChangeControls(MethodViewMode option)
        {
            if (Model == null)
            {
                return;
            }

            foreach (BaseControl control in Model?.Controls)
            {
                control.ViewMode = option;
            }
        }

        /// <summary>
        /// Validation before saving, in three stages that each run only if the previous one passed.
        /// First each control's IsValid runs, then the sibling accordions when this instance is
        /// their container, then dirty grid rows are validated and saved. The result is also stored
        /// in Model.IsValid.
        /// </summary>
        private async Task<bool> OnValidateMethod()
        {
            if (Model == null)
            {
                return false;
            }

            bool result = true;
            foreach (BaseControl control in Model?.Controls)
            {
                // IsValid is called before the &&, so every control validates and shows its
                // message even after one has failed.
                control.IsValid();
                result = result && control.IsValidControl;
            }

            if (result)
            {
                if (!await TrySaveGridAccordionAsync())
                {
                    result = false;
                }
                else
                {
                    result = result;
                }
            }

            if (result)
            {
                try
                {
                    if (!await TrySaveGridDirtyRowsAsync())
                    {
                        result = false;
                    }
                    else
                    {
                        result = result;
                    }
                }
                catch (Exception)
                {
                    // A failure while saving grid rows counts as invalid.
                    result = false;
                }
            }

            Model.IsValid = result;
            return result;
        }

        /// <summary>
        /// True when the last save returned messages. In a wizard it is also true while the save
        /// has not succeeded, even without messages. It is false when no result exists.
        /// </summary>
        private bool ShowWorkflowMessages()
        {
            if (WorkflowResult == null)
            {
                return false;
            }

            if (!IsWizard && WorkflowResult.Messages.Count() > 0)
            {
                return true;
            }

            return WorkflowResult.Messages.Count() > 0 || !saved;
        }

        /// <summary>
        /// Posts the method. It builds the query, writes wizard values into the wizard XML when
        /// needed and sends the form to api/method/save. It then either keeps a rejected
        /// WorkflowResult for the modal, or polls for the final result and notifies a grid parent.
        /// HTTP failures and exceptions clear isSaving and show a not-saved warning.
        /// </summary>
        private async Task SaveAsync(bool toNext = false)
        {
            saved = false;
            _toNext = toNext;
            WorkflowResult = null;

            // The key must exist before BuildParameters, which sends it; ProcessNotification polls
            // with the same value.
            var uniqueNotificationKey = _uniqueNotificationKey = Guid.NewGuid().ToString();

            try
            {
                StateHasChanged();
                var query = GetQuerySave();
                if (IsWizard)
                {
                    // Must run before BuildParameters, which posts the XML of WizardState.
                    VirtualWizardState();
                }

                var content = await BuildParameters();
                var response = await HttpClient?.PostAsync($"api/method/save?{query}", content);

                if (response == null || !response.IsSuccessStatusCode)
                {
                    throw new Exception(response?.ReasonPhrase ?? "Sorry! Something was wrong.");
                }

                var mWRJson = await response.Content.ReadAsStringAsync();
                MWorkflowResult mWR;

                if (mWRJson.IsUseful())
                {
                    // The body may be wrapped in single quotes, which are trimmed before
                    // deserializing.
                    mWR = JsonConvert.DeserializeObject<MWorkflowResult>(mWRJson.Trim('\''));
                }
                else
                {
                    // An empty body becomes an error result with a localized message.
                    mWR = MWorkflowResult.BuildErrorResult(Localizer["Work Flow Result Empty"]);
                }

                // A rejected status ends the save here; the modal shows WorkflowResult and
                // OnSaving handles it.
                if (!mWR.HasAnAcceptableStatus())
                {
                    WorkflowResult = mWR;
                    return;
                }

                await ProcessNotification(toNext, uniqueNotificationKey);
                await NotifySaveToParent();
            }
            catch (HttpRequestException httpEx) when (httpEx.InnerException is TimeoutException)
            {
                isSaving = false;
                await MethodNotSaved("Warning");
            }
            catch (Exception)
            {
                isSaving = false;
                toastService.ShowError(Localizer["ItWasNotPossibleToExecuteTheRequested", Environment.NewLine], null);
                await MethodNotSaved("Warning");
            }
        }

        /// <summary>
        /// Manage the process to obtain the notification when save method.
        /// </summary>
        /// <param name="toNext"></param>
        /// <param name="uniqueNotificationKey"></param>
        /// <returns></returns>
        private async Task ProcessNotification(bool toNext, string uniqueNotificationKey)
        {
            // Polls every 2 s for at most 120 s of delays, which is up to 60 requests, the first
            // one 2 s after the post. A non-success or empty response keeps polling, and the first
            // notification ends the loop. Time spent on the requests themselves is not counted.
            int delay = 2000; //2 sec delay
            int max = 120000; //2 min of max threshold
            int currentTime = 0;

            NotificationDto notify = null;

            while (notify is null && currentTime < max)
            {
                await Task.Delay(delay);

                var response = await HttpClient.GetAsync("api/notifications/" + uniqueNotificationKey);

                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();

                    if (!string.IsNullOrEmpty(jsonResponse))
                    {
                        notify = JsonConvert.DeserializeObject<NotificationDto>(jsonResponse);
                    }
                }

                currentTime += delay;
            }

            await FinishSave(toNext, notify);
        }

        /// <summary>
        /// Turns the polled notification into WorkflowResult; without one, it shows a
        /// long-processing notice instead. Outside wizards and modals it also ends saving and
        /// leaves through TryNavigate. Inside a modal only the notice is shown, and in a wizard
        /// saving ends without navigation.
        /// </summary>
        private async Task FinishSave(bool toNext, NotificationDto notification)
        {
            try
            {
                if (notification is null)
                {
                    if (!IsWizard)
                    {
                        if (!OpenFromModal)
                        {
                            toastService.ShowToast(ToastLevel.Info, Localizer["The processing is taking longer than expected, but will be addressed shortly. If you have created a new task, please check your email notifications. In the meantime, you are welcome to browse or engage in other activities. We suggest waiting a few minutes before returning to your tasks or another section of your interest, where you will find the information you are expecting."], settings =>
                            {
                                settings.Timeout = 20;
                                settings.ShowProgressBar = true;
                            });
                            isSaving = false;
                            ShowBackDrop = false;
                            TryNavigate();
                        }
                        else
                        {
                            toastService.ShowToast(ToastLevel.Info, Localizer["The processing is taking longer than expected, but will be addressed shortly. If you have created a new task, please check your email notifications. In the meantime, you are welcome to browse or engage in other activities. We suggest waiting a few minutes before returning to your tasks or another section of your interest, where you will find the information you are expecting."], settings =>
                            {
                                settings.Timeout = 20;
                                settings.ShowProgressBar = true;
                            });
                        }
                    }
                    else
                    {
                        isSaving = false;
                        toastService.ShowToast(ToastLevel.Info, Localizer["The processing is taking longer than expected, but will be addressed shortly. Please wait a few minutes before refreshing your screen to access the desired information. It is not necessary to repeat the action already performed for the same information elements."], settings =>
                        {
                            settings.Timeout = 20;
                            settings.ShowProgressBar = true;
                        });
                    }
                }
                else
                {
                    // The notification's Metadata carries the workflow result as JSON; a null
                    // result becomes an empty MWorkflowResult.
                    WorkflowResult = JsonConvert.DeserializeObject<MWorkflowResult>(notification.Metadata) ?? new MWorkflowResult();
                }
            }
            catch (Exception ex)
            {
                await MethodNotSaved("Error");
            }
            finally
            {
                // When the result is acceptable the local auto-save copy is deleted; CleanAutoSave
                // is started without being awaited.
                saveMethodDone = true;

                if (WorkflowResult?.HasAnAcceptableStatus() == true)
                {
                    // for clean localStorage only is neccesary clean if the method was saved
                    CleanAutoSave();
                }
            }
        }

        /// <summary>
        /// After a slow save, returns to the section the user came from, mapped from the current
        /// SectionKey. Unknown or missing sections go to the root.
        /// </summary>
        private void TryNavigate()
        {
            if (!CanReturnBack()) return;

            switch (State?.CurrentContext.SectionKey ?? "NEW")
            {
                case "HELP":
                    NavigationManager.NavigateTo("/help", false, false);
                    break;

                case "MYITEMS":
                    NavigationManager.NavigateTo("/myitems", false, false);
                    break;

                case "EXPLORER":
                    NavigationManager.NavigateTo("/explorer/types", false, false);
                    break;

                case "MYTASKS":
                    NavigationManager.NavigateTo("/MyTasks", false, false);
                    break;

                case "NEW":
                default:
                    NavigationManager.NavigateTo("/", false, false);
                    break;
            }
        }

        /// <summary>
        /// Callback from the saving modal. canContinue lets a wizard move to the next step or a
        /// modal close its owner, while a normal page always passes the stored _toNext. Saving ends
        /// afterwards in every case.
        /// </summary>
        private async Task OnSaving(bool canContinue)
        {
            if (IsWizard)
            {
                if (canContinue)
                {
                    await ProcessStatusAndMessagesAsync(_toNext);
                }
                else
                {
                    await ProcessStatusAndMessagesAsync(false);
                }
            }
            else if (OpenFromModal)
            {
                await ProcessStatusAndMessagesAsync(false);
                if (canContinue)
                {
                    await CloseOwnerModal();
                }
            }
            else
            {
                await ProcessStatusAndMessagesAsync(_toNext);
            }

            isSaving = false;
            ShowBackDrop = false;
        }

        /// <summary>
        /// Tells a grid editor parent that the save finished. An external save clears its flag here
        /// and raises OnAccordeonMethodSaved; a normal save raises OnMethodSaved. Other StartKind
        /// values notify nobody.
        /// </summary>
        private async Task NotifySaveToParent()
        {
            switch (StartKind)
            {
                case "GridEditor":
                case "grideditor":
                case "GridMethodEditor":
                case "gridmethodeditor":

                    if (ExternalSaveFlag)
                    {
                        ExternalSaveFlag = false;
                        await OnAccordeonMethodSaved.InvokeAsync();
                    }
                    else
                    {
                        await OnMethodSaved.InvokeAsync(true);
                    }

                    break;
            }
        }

        /// <summary>
        /// Closes the owning grid editor modal after a save; other StartKind values do nothing.
        /// </summary>
        private async Task CloseOwnerModal()
        {
            switch (StartKind)
            {
                case "GridEditor":
                case "grideditor":
                case "GridMethodEditor":
                case "gridmethodeditor":
                    await OnCloseModalAfterSave.InvokeAsync(false);
                    break;
            }
        }

        /// <summary>
        /// Reacts to WorkflowResult.Status. Success and Warning go to MethodSaveSuccess, with a
        /// missing Oid passed as 0. Error and Validation toast the workflow messages, or a generic
        /// text when there are none, and report not saved. Any other status only reports not saved.
        /// </summary>
        private async Task ProcessStatusAndMessagesAsync(bool toNext = false)
        {
            var startLocalize = Localizer["Operation completed successfully"];
            var noStartLocalize = Localizer["We are sorry. An unexpected error has occurred. Please try the operation later or report the incident through the appropriate option in the system."];

            AuthenticationState result = await authenticationState;
            // Administrators see Warning results as warnings; other users see them as success.
            var isAdmin = result?.User.IsAdministratorUser() ?? false;

            // Stored for MethodSaveSuccess, which reads refreshContext and redirectToMyTasks to
            // choose where to navigate.
            statusOperation = WorkflowResult.Status;
            refreshContext = WorkflowResult.RefreshContext;
            redirectToMyTasks = WorkflowResult.CanNavigateToAssignedTask;

            var status = WorkflowResult.Status;

            switch (status)
            {
                case "Success":
                case "Warning":
                    if (WorkflowResult.Oid != null)
                    {
                        MethodSaveSuccess(startLocalize, toNext, WorkflowResult.Status, isAdmin, WorkflowResult.Oid.GetValueOrDefault(), WorkflowResult.QueueOid);
                    }
                    else if (IsValidSaveStatus())
                    {
                        MethodSaveSuccess(startLocalize, toNext, WorkflowResult.Status, isAdmin, WorkflowResult.Oid.GetValueOrDefault(), WorkflowResult.QueueOid);
                    }
                    else
                    {
                        MethodNotSaved("Warning");
                    }

                    break;

                case "Error":
                    if (WorkflowResult.Messages != null && WorkflowResult.Messages.Any())
                    {
                        ProcessWFMessagesToastr();
                    }
                    else
                    {
                        toastService.ShowError(noStartLocalize, null);
                    }

                    MethodNotSaved("Warning");
                    break;

                case "Validation":
                    if (WorkflowResult.Messages != null && WorkflowResult.Messages.Any())
                    {
                        ProcessWFMessagesToastr();
                    }
                    else
                    {
                        toastService.ShowWarning(noStartLocalize, null);
                    }

                    MethodNotSaved("Warning");
                    break;

                default:
                    MethodNotSaved("Warning");
                    break;
            }
        }

        /// <summary>
        /// Toasts each workflow message: Error as an error, Validation as a warning, and other
        /// statuses not at all. Descriptions are HTML-decoded, so "&amp;amp;" shows as "&amp;".
        /// </summary>
        private void ProcessWFMessagesToastr()
        {
            foreach (Message e in WorkflowResult.Messages)
            {
                var description = WebUtility.HtmlDecode(e.Description?.OrEmpty());

                if (e.Status == "Error")
                {
                    toastService.ShowError(description, null);
                }

                if (e.Status == "Validation")
                {
                    toastService.ShowWarning(description, null);
                }
            }
        }

        private bool IsValidSaveStatus()
        {
            return WorkflowResult.Status.Equals("Success") || WorkflowResult.Status.Equals("Warning");
        }

        /// <summary>
        /// Closes the loading modal through a JS click, then shows "The method was not saved." as a
        /// warning, or as an error for any other status.
        /// </summary>
        private async Task MethodNotSaved(string status = "Warning")
        {
            await JS.ElementClick(_coSelectorModalLoadingClose);

            if (status == "Warning")
            {
                toastService.ShowWarning(Localizer["The method was not saved."], null);
            }
            else
            {
                toastService.ShowError(Localizer["The method was not saved."], null);
            }

            saved = false;
        }

        /// <summary>
        /// Wraps one status and description in a single-element Message array.
        /// </summary>
        private Message[] GetMessage(string status, string description)
        {
            var msg = new Message() { Description = description, Status = status };
            return new Message[] { msg };
        }

        /// <summary>
        /// After an accepted save it toasts the message and switches an editable form back to
        /// read-only unless the user already did. Then it either navigates, to the assigned task or
        /// back in the breadcrumb with or without refresh, or in a wizard raises OnWizardClickSave
        /// with the step flags. For example, redirectToMyTasks with queueOid 7 and oid 12 goes to
        /// "/mytasks/7/12".
        /// </summary>
        private void MethodSaveSuccess(string msgSave, bool toNext, string status, bool isAdmin, int oid, int queueOid)
        {
            if (status == "Success") toastService.ShowSuccess(Localizer[msgSave], null);

            if (status == "Warning")
            {
                if (isAdmin)
                {
                    toastService.ShowWarning(Localizer[msgSave], null);
                }
                else
                {
                    toastService.ShowSuccess(Localizer[msgSave], null);
                }
            }

            saved = true;

            // Only an editable form still in edit mode is toggled back; OnChangeModeReadOnlyAsync
            // is started without being awaited.
            if (Model?.Editable == true || Editable == true)
            {
                if (!_readOnlyMode)
                {
                    OnChangeModeReadOnlyAsync();
                }
            }

            if (!IsWizard)
            {
                if (CanReturnBack())
                {
                    if (redirectToMyTasks)
                    {
                        NavigationManager.NavigateTo($"/mytasks/{queueOid}/{oid}", false, false);
                    }
                    else if (refreshContext)
                    {
                        State?.Breadcrumb.NavigateToPreviousContext(true);
                    }
                    else
                    {
                        State?.Breadcrumb.NavigateToPreviousContext(false);
                    }
                }
            }

            if (IsWizard)
            {
                OnWizardClickSave.InvokeAsync((Model, toNext, IsWizardEndStep));
            }
        }

        /// <summary>
        /// Only a page in the breadcrumb, and not inside a view or modal, navigates after saving.
        /// </summary>
        private bool CanReturnBack() => AddtoBreadcrum && !IsFromView && !OpenFromModal;

        /// <summary>
        /// Save query with methodOid, contextXpath and contextIdentity, dropping _defaults values.
        /// For example, Oid 15, XPath "ROOT" and an empty identity give methodOid=15 and
        /// contextXpath=ROOT. Returns an empty string when there is no model.
        /// </summary>
        private object GetQuerySave()
        {
            if (Model == null)
            {
                return "";
            }

            var datosQuery = new Dictionary<string, string>();

            datosQuery["methodOid"] = Model.Oid.ToString();
            datosQuery["contextXpath"] = ContextXpath;
            datosQuery["contextIdentity"] = ContextIdentity;

            return string.Join("&", datosQuery.Where(x => !_defaults.Contains(x.Value.ToLower())).Select(x => x.Key + "=" + System.Web.HttpUtility.UrlEncode(x.Value)).ToArray());
        }

        // TRAMITE and MY TASKS epects to receive
        // case:Wizard     = wizardState, stepKey, wizardState
        // case:MyTask     = procedureOid, stepOid
        private void VirtualWizardState()
        {
            // PreloadMetadata runs before any value is written, and ResetXmlManager is called at
            // the end, after all values are written; BuildParameters then posts WizardState's XML.
            WizardState?.PreloadMetadata();
            var step = WizardState?.Steps[CurrentIndexWizard];

            // actual step id
            WizardState?.SetMetadataValue("stepKey", Key);
            WizardState?.SetMetadataValue("CurrentIndex", CurrentIndexWizard);

            // Extract controls from state according with the ControlId on step metadata
            var controlsToSave = WizardState?.Steps[CurrentIndexWizard].Metadata.Controls;
            if (controlsToSave != null)
            {
                for (var i = 0; i < controlsToSave.Count; i++)
                {
                    // Only step controls that also exist in this method are copied. Numeric data
                    // types go through GetValueByType, so the stored text is the ToString of the
                    // typed value; other types keep ValueString.
                    var index = Model.Controls.FindIndex(c => c.Key == controlsToSave[i].Key);
                    if (index >= 0)
                    {
                        var control = Model.Controls[index];
                        if (control != null)
                        {
                            string value = control.ValueString;

                            if (control != null)
                            {
                                switch (control.DataType.ToUpperInvariant())
                                {
                                    case "MONEY":
                                    case "NUMERIC":
                                    case "INTEGER":
                                        value = control.GetValueByType().ToString();
                                        break;

                                    default:
                                        value = control.ValueString;
                                        break;
                                }

                                step?.SetMetadataValue(control.Key, value);
                            }
                        }
                    }
                }
            }

            // Check if the step is saved
            WizardState?.Steps[CurrentIndexWizard].SetMetadataValue("SavedStep", "true");

            // Validate mandatory after save
            FindMandatorySteps(WizardState, CurrentIndexWizard);

            WizardState.ResetXmlManager();
        }

        /// <summary>
        /// Steps listed in the current step's MandatoryAfterSave attribute, such as "S2,S3", are
        /// marked unsaved, and each one that was saved raises a warning that it must be processed
        /// again. Keys are compared exactly, so a space after a comma prevents a match.
        /// </summary>
        private void FindMandatorySteps(Metis.Domain.Common.Language.Wizard wizard, int currentIndex)
        {
            var mandatoryAfterSave = wizard?.Steps[currentIndex]?.GetAttributeValue("MandatoryAfterSave", null);

            if (mandatoryAfterSave != null && mandatoryAfterSave.Length > 0)
            {
                string[] arrayKeyStep = mandatoryAfterSave.Split(',');

                foreach (var keyStep in arrayKeyStep)
                {
                    foreach (var step in wizard.Steps)
                    {
                        if (step.Key == keyStep)
                        {
                            string stepSaved = step.Metadata.GetOrAddControl("SavedStep").Value ?? "false";

                            if (stepSaved.ToLowerInvariant() == "true")
                            {
                                toastService.ShowWarning(step.Name + Localizer[" step must be processed again"], null);
                            }

                            step.SetMetadataValue("SavedStep", "false");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the form body for the save: method Oid, context, the notification key and, in
        /// wizards, the escaped wizard XML and display key. It then adds one field per control,
        /// keyed by control Key. Returns null when there is no model.
        /// </summary>
        private async Task<FormUrlEncodedContent> BuildParameters()
        {
            if (Model == null)
            {
                return null;
            }

            var datosQuery = new List<KeyValuePair<string, string>>();

            datosQuery.Add(new KeyValuePair<string, string>("methodOid", Model.Oid.ToString()));
            datosQuery.Add(new KeyValuePair<string, string>("contextXpath", ContextXpath));
            datosQuery.Add(new KeyValuePair<string, string>("contextIdentity", ContextIdentity));

            if (_uniqueNotificationKey != null)
            {
                datosQuery.Add(new KeyValuePair<string, string>("notificationUniqueKey", _uniqueNotificationKey));
            }

            if (IsWizard)
            {
                // The wizard XML is URI-escaped before form encoding.
                datosQuery.Add(new KeyValuePair<string, string>("wizardState", Uri.EscapeUriString(WizardState.XmlManager.Xml)));
                datosQuery.Add(new KeyValuePair<string, string>("wizardDisplayKey", WizardDisplayKey));
            }

            foreach (BaseControl control in Model.Controls)
            {
                string value = null;

                // Input and read-only controls send text: MONEY and NUMERIC use ValueDecimalStr,
                // and everything else uses ValueString.
                if (control is InputControlBase || control is ReadOnlyControl)
                {
                    var dType = control.DataType;

                    switch (dType)
                    {
                        case "MONEY":
                        case "NUMERIC":
                            value = control.ValueDecimalStr;
                            break;
                        default:
                            value = control.ValueString;
                            break;
                    }

                    datosQuery.Add(new KeyValuePair<string, string>(control?.Key, value));

                    continue;
                }

                // Radio controls with no selection are left out of the form.
                if (control is RadioControl)
                {
                    if (string.IsNullOrEmpty(control.ValueString)) continue;
                }

                var auxControl = control;

                // For file controls, files flagged for deletion are reported to the JS helper
                // before the value is sent. A file value with no files is cleared to an empty
                // string, so an empty result is saved.
                if (auxControl is FileControl)
                {
                    if (!string.IsNullOrEmpty(control.ValueString))
                    {
                        FileValueManager? fileValue = FileValueManager.GetItem(control.ValueString);

                        if (fileValue != null)
                        {
                            if (fileValue.Files.Count > 0)
                            {
                                var counter = 0;

                                foreach (FileValueInfo item in fileValue.Files)
                                {
                                    // Each file marked ToBeDelete is passed to the JS helper with
                                    // the control's ClientId and the method prefix.
                                    if (item.ToBeDelete)
                                    {
                                        await JS.InvokeVoidAsync("mmJs.dotNetHelper.fileChangeRemove", control.ClientId, Model.Prefix, item);
                                    }

                                    counter++;
                                }
                            }
                            else
                            {
                                // this help to save empty result 
                                control.ValueString = "";
                            }
                        }

                        fileValue = null;
                    }

                    // File, XML and HTML values are URL-encoded here and then again by
                    // FormUrlEncodedContent, so after form decoding the server still receives them
                    // encoded once.
                    value = System.Net.WebUtility.UrlEncode(control?.ValueString);
                }
                else if (auxControl is XmlControl || auxControl is HtmlControl)
                {
                    value = System.Net.WebUtility.UrlEncode(control?.ValueString);
                }
                else
                {
                    // Other controls send GetValueByType().ToString().
                    value = control?.GetValueByType().ToString();
                }

                datosQuery.Add(new KeyValuePair<string, string>(control?.Key, value));
            }

            return new FormUrlEncodedContent(datosQuery);
        }

        /// <summary>
        /// Change callback for headings: marks the form as unsaved and refreshes Model.IsValid.
        /// </summary>
        protected async Task ControlChange()
        {
            saved = false;
            await IsValidMethod();
        }

        /// <summary>
        /// Handles wizard Save and Next. Finishing requires every visible step except the last to
        /// have SavedStep "true"; with three visible steps, the first two are checked. The method
        /// is then validated and saved with toNext, and any exception becomes a warning toast with
        /// its localized message.
        /// </summary>
        private async Task onWizardSave(MethodVM model, bool toNext = false, bool isWizardEndStep = false)
        {
            if (isWizardEndStep && toNext)
            {
                var steps = WizardState?.GetVisibleSteps().ToList();

                if (steps != null)
                {
                    for (var i = 0; i < steps.Count - 1; i++)
                    {
                        var saved = steps[i].Metadata.GetOrAddControl("SavedStep").Value ?? "";

                        if (saved.ToLowerInvariant() != "true")
                        {
                            toastService.ShowWarning(Localizer["All steps must be completed to finish the wizard"], null);
                            return;
                        }
                    }
                }
            }

            if (model == null)
                return;

            try
            {
                isSaving = true;
                if (!await OnValidateMethod())
                {
                    savedFail = true;
                    saveMethodDone = false;
                    isSaving = false;
                    await JS.InvokeVoidAsync("BodyModalstate", false);
                    return;
                }

                await SaveAsync(toNext);
            }
            catch (Exception ex)
            {
                toastService.ShowWarning($"{Localizer[ex.Message]}", settings =>
                {
                    settings.Timeout = 5;
                    settings.ShowProgressBar = true;
                });
            }
        }

        /// <summary>
        /// Forwards Previous to the wizard parent without saving; nothing happens when there is no
        /// model.
        /// </summary>
        private void onWizardPrevius(MethodVM model)
        {
            if (model == null)
            {
                return;
            }

            OnWizardClickPrevius.InvokeAsync(model);
        }

        private void onWizardCancel()
        {
            OnWizardClickCancel.InvokeAsync();
        }

        /// <summary>
        /// Wires cascades between controls. For each entry in a control's Triggers, the named
        /// control calls Subscribe with this control; for each Listeners entry, this control calls
        /// Subscribe with the named one. Keys that match no control are skipped, and errors are
        /// logged to the console.
        /// </summary>
        private void ConfigureTriggers()
        {
            try
            {
                foreach (BaseControl control in Model?.Controls)
                {
                    var triggersList = control.Triggers;
                    if (triggersList != null)
                    {
                        foreach (CascadeEvent trigger in triggersList)
                        {
                            var controlTrigger = Model.Controls.Find(c => c.Key == trigger.ControlKey);
                            if (controlTrigger != null)
                            {
                                controlTrigger.Subscribe(control);
                            }
                        }
                    }

                    var listenerList = control.Listeners;
                    if (listenerList != null)
                    {
                        foreach (CascadeEvent listener in listenerList)
                        {
                            var controlListener = Model.Controls.Find(c => c.Key == listener.ControlKey);
                            if (controlListener != null)
                            {
                                control.Subscribe(controlListener);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Gives input controls without a positive MaxLength a default by type: 255 for e-mail and
        /// text, 2000 for URL, 10,000,000 for HTML and 10,000 for anything else. The first matching
        /// case wins, so case order matters for derived types.
        /// </summary>
        private void ReviewMaxLength(InputControlBase input)
        {
            if (input.MaxLength > 0) return;

            switch (input)
            {
                case EmailControl: case TextControl:
                    input.MaxLength = 255;
                    break;

                case UrlControl:
                    input.MaxLength = 2000;
                    break;

                case HtmlControl:
                    input.MaxLength = 10000000; //10MB
                    break;

                case TextAreaControl: case XmlControl:
                default:
                    input.MaxLength = 10000;
                    break;
            }
        }

        /// <summary>
        /// Builds one script for the method. For each control it declares two global variables
        /// bound to the control's element by ClientId and tagged with Oid, Key, type, data type,
        /// view mode and prefix, then appends every control's CustomJSCode. It runs only if some
        /// control has script and none has been loaded yet; loading through mmMethodLoadJs sets
        /// _customJSCodeIsLoaded.
        /// </summary>
        private async Task ConfigureCustomJs()
        {
            CustomJSCode = "";
            var areJsCode = Model.Controls.Any(c => !string.IsNullOrWhiteSpace(c.CustomJSCode));

            if (Model?.Controls?.Count > 0)
            {
                if (areJsCode)
                {
                    if (!_customJSCodeIsLoaded)
                    {
                        var variables = Environment.NewLine ?? "";
                        foreach (BaseControl control in Model?.Controls)
                        {
                            // For example, Key "Amount" and ClientId "c3" give "var $Amount =
                            // document.querySelector('#c3');" plus a matching ctrlAmount. Keys are
                            // inserted into the JS unchanged.
                            var dolarVar = $"var ${control.Key} = document.querySelector('#{control.ClientId}');{Environment.NewLine}";
                            dolarVar += $"${control.Key}.Oid = {control.Oid};{Environment.NewLine}";
                            dolarVar += $"${control.Key}.Key = '{control.Key}';{Environment.NewLine}";
                            dolarVar += $"${control.Key}.type = '{control.Type}';{Environment.NewLine}";
                            dolarVar += $"${control.Key}.dType = '{control.DataType}';{Environment.NewLine}";
                            dolarVar += $"${control.Key}.viewMode = '{control.ViewMode}';{Environment.NewLine}";
                            dolarVar += $"${control.Key}.methodPrefix = '{control.Prefix}';{Environment.NewLine}";

                            var ctrlVar = $"var ctrl{control.Key} = document.querySelector('#{control.ClientId}');{Environment.NewLine}";
                            ctrlVar += $"ctrl{control.Key}.Oid = {control.Oid};{Environment.NewLine}";
                            ctrlVar += $"ctrl{control.Key}.Key = '{control.Key}';{Environment.NewLine}";
                            ctrlVar += $"ctrl{control.Key}.type = '{control.Type}';{Environment.NewLine}";
                            ctrlVar += $"ctrl{control.Key}.dType = '{control.DataType}';{Environment.NewLine}";
                            ctrlVar += $"ctrl{control.Key}.viewMode = '{control.ViewMode}';{Environment.NewLine}";
                            ctrlVar += $"ctrl{control.Key}.methodPrefix = '{control.Prefix}';{Environment.NewLine}";

                            variables += dolarVar + Environment.NewLine + ctrlVar + Environment.NewLine;
                        }
                        CustomJSCode = variables + "\n";
                        var jsCode = string.Empty;
                        foreach (BaseControl control in Model?.Controls)
                        {
                            jsCode += control.CustomJSCode + "\n";
                        }
                        CustomJSCode += jsCode + "\n";
                    }
                }
            }


            if (areJsCode && !string.IsNullOrEmpty(CustomJSCode))
            {
                await JS.mmMethodLoadJs(Model?.Prefix, CustomJSCode);

                _customJSCodeIsLoaded = true;
            }
        }

        /// <summary>
        /// Fires JS change events on related controls: on each control's trigger selects that
        /// already have a choice other than "-1", "" or "0", and on every listener control. It runs
        /// only while no custom script is loaded, so after ConfigureCustomJs has loaded one it does
        /// nothing.
        /// </summary>
        private async Task TriggerAssosiateChanges()
        {
            if (_customJSCodeIsLoaded == false && Model.Controls.Count > 0)
            {
                foreach (BaseControl control in Model?.Controls)
                {
                    var triggersList = control.Triggers;
                    if (triggersList?.Count > 0)
                    {
                        var triggerControlList = new Dictionary<string, string>();
                        foreach (CascadeEvent trigger in triggersList)
                        {
                            var triggerControl = Model.Controls.Where(c => c.Key == trigger.ControlKey).FirstOrDefault();
                            if (triggerControl != null && (triggerControl.Type.ToLower() == "select"))
                            {
                                if (triggerControl.ValueString != "-1" && triggerControl.ValueString != "" && triggerControl.ValueString != "0")
                                {
                                    // Keyed by control, so two triggers may share a selected value.
                                    triggerControlList[triggerControl.ClientId] = triggerControl.ValueString;
                                }
                            }
                        }

                        if (triggerControlList.Count > 0)
                        {
                            foreach (var item in triggerControlList)
                            {
                                if (!string.IsNullOrEmpty(item.Value))
                                {
                                    await JS.InvokeVoidAsync("mmJs.dotNetHelper.trigger", $"#{item.Key}", "change");
                                }
                            }
                        }
                    }

                    var listenerList = control.Listeners;
                    if (listenerList != null)
                    {
                        foreach (CascadeEvent listener in listenerList)
                        {
                            var controlListener = Model.Controls.Where(c => c.Key == listener.ControlKey).FirstOrDefault();
                            if (controlListener != null)
                            {
                                await JS.InvokeVoidAsync("mmJs.dotNetHelper.trigger", $"#{controlListener.ClientId}", "change");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Focuses the validation summary whose id carries this instance's hash code; JS errors are
        /// ignored.
        /// </summary>
        private async Task OnFocusValidationSummaryAsync() {
            try
            {
                await JS.FocusValidationSummary(this.GetHashCode().ToString());
            }
            catch (Exception e)
            {               
            }
        }
        
        /// <summary>
        /// Runs after every render. It clears the loader, focuses the error summary after a failed
        /// save, keeps trying to load the custom script until that succeeds, and sets the page
        /// title. The first render also focuses the heading and registers this component with
        /// MethodStorage.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            showLoader = false;
    
            var hasValidationError = Model?.IsValid == false;

            // A stored false is rechecked against the controls before it counts as an error.
            if (hasValidationError) hasValidationError = await IsValidMethod() == false;
        
            // savedFail is set only by a failed save attempt, so ordinary invalid input does not
            // move focus.
            if (hasValidationError && savedFail) {

                await OnFocusValidationSummaryAsync();

                savedFail = false;
                saveMethodDone = false;
            }

            if (!_customJSCodeIsLoaded)
            {
                await LoadCustomJs();
            }


            if (Model != null)
            {
                if (!string.IsNullOrEmpty(Model.Name))
                {
                    _idPageTitle = Model.Name;
                }
            }
            else if (State != null)
            {
                if (!string.IsNullOrEmpty(State.AppName))
                {
                    _idPageTitle = State.AppName;
                }
            }

            // Falls back to a fixed application title.
            if (string.IsNullOrEmpty(_idPageTitle))
            {
                _idPageTitle = "ErgoBPM";
            }

            if (firstRender)
            {
                // Focus is attempted only when _idTitle has a value, and the JS call is not
                // awaited.
                if (_idTitle.IsUseful())
                {
                    // In SPAs, we can only use this lib native focus. (we do not use the file that ignore this lib process)
                    JS?.InvokeVoidAsync("generics.focusHeader", _idTitle);
                }
                MethodStorage.MethodRazor = this;
            }
        }

        private string _idPageTitle;

        /// <summary>
        /// Registers this instance in State's accordion tracking under StartKind; nothing happens
        /// without State.
        /// </summary>
        private void SetStateAccordionMethodManager()
        {
            if (State == null)
            {
                return;
            }
            State.AddAccordionState(this, StartKind);
        }

        // Method to handle action button activity from the action buttons in the row
        private async Task RowActionsHandleButton(ActionButton action)
        {
            // Stamps the node and context onto the action, then passes it to the parent through
            // OnSelectRowAction without awaiting.
            action.Oid = NodeId;
            action.Identity = ContextIdentity;
            action.XPath = ContextXpath;

            OnSelectRowAction.InvokeAsync(action);
        }

        #endregion Methods

        /// <summary>
        /// Clears this method's JS control references, unsubscribes from State.ChangeState and asks
        /// State to reset the accordion state for StartKind and Key.
        /// </summary>
        public void Dispose()
        {
            if (Model != null)
            {
                JS.ControlsReferencesClear2(Model?.Prefix);
            }
            State.ChangeState -= StateHasChanged;
            State.RessetAccordionsState(StartKind, Key);
        }

        /// <summary>
        /// Loads the method's custom script and initial change events once the controls are
        /// rendered. It waits 100 ms, asks JS how many control references exist for the prefix,
        /// then runs ConfigureCustomJs and TriggerAssosiateChanges. Without controls it only logs.
        /// </summary>
        private async Task LoadCustomJs()
        {
            if (Model == null)
            {
                return;
            }

            if (Model is not null)
            {
                if (Model?.Controls != null && Model.Controls.Count > 0)
                {
                    // for some reason wait time can improve controlling the loading controls
                    await Task.Delay(100);

                    var areLoadingControls = Model?.Controls.Any(c => c.IsLoading) ?? false;
                    // Number of control references the JS side holds for this prefix.
                    var countControlStatus = await JS.ControlsReferencesCount(Model?.Prefix);

                    // second chance in case the conditional statement is executed just before adding the controls
                    if (Model?.Controls.Count != countControlStatus && _customJSCodeIsLoaded)
                    {
                        return;
                    }

                    // ConfigureCustomJs loads script only when some control has its own;
                    // TriggerAssosiateChanges then fires change events only if no script was
                    // loaded.
                    await ConfigureCustomJs();

                    await TriggerAssosiateChanges();

                    // The change events fire once: a method without script of its own is done here too.
                    _customJSCodeIsLoaded = true;

                    showLoader = false;
                }
                else
                {
                    Console.WriteLine($"{_titleMethod} LocalCode: Not loading");
                }
            }
        }

        #region Save Grid Controls

        /// <summary>
        /// Save all dirty rows and validate valid rows
        /// </summary>
        private async Task<bool> TrySaveGridDirtyRowsAsync()
        {
            // Only methods with a "Multiple" control touch grids. All grids validate their dirty
            // rows first, then save them, and if any save fails every grid refreshes its data.
            // Looping over ToList copies lets the grid list change during the awaits.
            var hasGrids = Model.Controls.Any(c => c.Type == "Multiple");

            var result = true;
            if (hasGrids)
            {
                foreach (MMMultipleControl multple in _razorGridControls.ToList())
                {
                    if (multple is not null)
                    {
                        // && short-circuits: once a grid returns false, the remaining grids are
                        // not called in that pass.
                        result = result && await multple.ValidateDirtyValidRows();
                    }
                }

                if (result)
                {
                    foreach (MMMultipleControl multple in _razorGridControls.ToList())
                    {
                        if (multple is not null)
                        {
                            result = result && await multple.TrySaveGridDirtyRows();
                        }
                    }

                    if (result == false)
                    {
                        foreach (MMMultipleControl multple in _razorGridControls.ToList())
                        {
                            if (multple is not null)
                            {
                                await multple.RefreshDataAsync();
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Validate and Save on Accordions. useful when we want save on the base Procedure.
        /// </summary>
        private async Task<bool> TrySaveGridAccordionAsync()
        {
            // Runs the accordion save only when this instance is the registered container, matched
            // by Key when both keys pass IsUseful and otherwise by hash code. A missing state,
            // accordion state or container counts as success.
            bool result = true;
            if (State == null)
            {
                return result;
            }

            if (State.AccordionState == null)
            {
                return result;
            }

            if (State.AccordionState.Contaier == null)
            {
                return result;
            }

            if (State.AccordionState.Contaier.Key.IsUseful() && Key.IsUseful())
            {
                if (State.AccordionState.Contaier.Key == Key)
                {
                    result = await TrySaveAndValidateSatateAccordions(result);
                }
            }
            else
            {
                if (State.AccordionState.Contaier.GetHashCode() == this.GetHashCode())
                {
                    result = await TrySaveAndValidateSatateAccordions(result);
                }
            }

            return result;
        }

        /// <summary>
        /// Multiple accordions by method procedure usage, are handled in state
        /// </summary>
        private async Task<bool> TrySaveAndValidateSatateAccordions(bool result)
        {
            // Validates every accordion and stops at the first invalid one. If all are valid, it
            // saves each one externally, collects the results that carry messages, asks each
            // accordion to refresh, and then clears WaitNextWFResult. It returns the validation
            // outcome; save outcomes do not change it.
            List<MMMethodControlsManager> accordions = State.AccordionState.Accordions;
            if (accordions == null || accordions.Count == 0)
            {
                return result;
            }

            foreach (MMMethodControlsManager accordion in accordions)
            {
                // Each accordion validates through ExternalValidate. The first false ends the loop
                // after re-rendering that accordion and focusing its summary.
                result = await accordion.ExternalValidate();
                if (result == false)
                {
                    result = false;
                    accordion.StateHasChanged();

                    await accordion.OnFocusValidationSummaryAsync();

                    // Second time focus
                    await accordion.OnFocusValidationSummaryAsync();
                    break;
                }
                else
                {
                    result &= result;
                }
            }

            if (result)
            {
                if (_workflowResults == null)
                {
                    _workflowResults = new List<MWorkflowResult>();
                }
                
                WaitNextWFResult = true;

                // Every accordion is saved, even if an earlier save failed.
                foreach (MMMethodControlsManager accordion in State.AccordionState.Accordions)
                {
                    accordion.ExternalSaveFlag = true;
                    var accordionSave = await accordion.ExternalSave();

                    if (accordion?.WorkflowResult != null)
                    {
                        if (accordion?.WorkflowResult?.Messages != null)
                        {
                            if (accordion.WorkflowResult.Messages.Count() > 0)
                            {
                                _workflowResults.Add(accordion.WorkflowResult);
                            }
                        }
                    }

                    accordion.StateHasChanged();
                }

                // Refresh requests go out only after all accordions have been saved.
                for (var i = 0; i < State?.AccordionState.Accordions.Count; i++)
                {
                    await (State?.AccordionState.Accordions[i].OnAccordeonRefreshRequest.InvokeAsync());
                }

                WaitNextWFResult = false;
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Class for the lower edit button: hidden for six controls or fewer, so 7 controls show
        /// it.
        /// </summary>
        public string ShowSecondEditButton()
        {
            string classes = "";

            return Model.Controls.Count <= 6 ? "d-none" : "";
        }

        /// <summary>
        /// Debug helper that builds the same form body as a save and copies it as one "key:value"
        /// line per field. For example, "methodOid=15&amp;contextXpath=ROOT" becomes "methodOid:15"
        /// and "contextXpath:ROOT".
        /// </summary>
        protected async Task CopyAsSaveValues()
        {
            try
            {
                var values = await BuildParameters();
                string parametros = await values.ReadAsStringAsync();
                var valores = new StringBuilder();
                foreach (var par in parametros.Split('&'))
                {
                    string[] partes = par.Split('=');
                    string valor = partes.Length > 1 ? partes[1] : string.Empty;
                    valores.AppendLine($"{partes[0]}:{Uri.UnescapeDataString(valor)}");
                }

                await JS.InvokeVoidAsync("generics.copyClipboard", valores.ToString());
                ToastService.ShowInfo("Values as save copied");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }

        protected async Task CopyProcedureKey()
        {
            await JS.InvokeVoidAsync("generics.copyClipboard", Model.ProcedureKey);
            ToastService.ShowInfo("ProcedureKey copied");
        }

        protected async Task CopyDisplayKey()
        {
            await JS.InvokeVoidAsync("generics.copyClipboard", Model.DisplayKey);
            ToastService.ShowInfo("ProcedureKey copied");
        }

        protected async Task CopyCtxInfo()
        {
            // Copies the context as two quoted values, for example "ROOT","X".
            await JS.InvokeVoidAsync("generics.copyClipboard", $"\"{ContextXpath}\",\"{ContextIdentity}\"");
            ToastService.ShowInfo("Context info copied");
        }

        protected async Task CopyScriptJs()
        {
            // Copies the method's script through the JS helper for its prefix.
            await JS.CopyMehtodScriptJs(Model.Prefix);
            ToastService.ShowInfo("Js script copied");
        }

        /// <summary>
        /// Node view link for a positive NodeId, so 42 gives "/nodeview/42"; otherwise "#".
        /// </summary>
        private string SourceNodeDetailUrl()
        {
            if (NodeId > 0)
            {
                return $"/nodeview/{NodeId}";
            }
            return "#";
        }

        /// <summary>
        /// Sets each control's IsLoading to true and straight back to false, with nothing in
        /// between.
        /// </summary>
        private async Task FiilAndTriggersValues()
        {
            foreach (BaseControl control in Model.Controls)
            {
                control.IsLoading = true;

                control.IsLoading = false;
            }
        }
        /// <summary>
        /// Debug action that runs the accordion save path directly and writes its result to the
        /// console.
        /// </summary>
        private async Task SaveGAcc() {
            var result = await TrySaveGridAccordionAsync();
            System.Console.WriteLine($"result::::::::::::: {result}");
        }
    }
}
