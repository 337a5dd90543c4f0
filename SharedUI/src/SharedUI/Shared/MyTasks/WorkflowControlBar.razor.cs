/*
 * Lets the user route a set of selected tasks onward ("Done"), back ("Send back") or to another
 * queue of their current step ("Reassign") through a modal dialog, talking to the api/Workflow
 * endpoints over HTTP. Assigning Tasks recomputes which of the three buttons are enabled. Load
 * resets the shared MMAppState selection and fetches the candidate steps, the queues of the chosen
 * step and the task history. The chosen target queue id, step key and comment live in MMAppState,
 * not in this component. SaveWorkflowRoute reads them back, posts the route for every task and
 * then closes the modal or shows the server's messages, depending on the result status and whether
 * the user has the administrator role.
 */
using System.Net.Http.Json;
using System.Security.Claims;

using AnyClone;

using Blazored.Toast.Services;

using BlazorMonaco;

using Metis.Domain.Common;
using Metis.Domain.Constants;
using Metis.WebUI.Shared.ContextIndicator;
using Metis.WebUI.Shared.MyCases;
using Metis.WebUI.Shared.MyTasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

using Newtonsoft.Json;

using SharedUI.Components;
using SharedUI.Helpers;
using SharedUI.Models;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.Utilities;
using SharedUI.Shared.MyCases;

using static Metis.Domain.Constants.MetisConstants;

namespace SharedUI.Shared.MyTasks
{
    public partial class WorkflowControlBar : ComponentBase, IDisposable
    {
        /// <summary>
        /// Backing store for Tasks; the other methods read it directly, and several of them use
        /// only its first element as representative of the whole selection.
        /// </summary>
        private List<TaskDto> _tasks = new();
        public WorkflowControlBar()
        {
            StepModel = new List<TargetStep>();
            StepQueuesModel = new List<StepQueue>();
            HistorySteps = new List<RouteStepInfoVM>();
            WorkflowNameMethod = string.Empty;
            Tasks = new List<TaskDto>();
            _tasks = new List<TaskDto>();
        }

        public string WorkflowNameMethod { get; set; }
        public List<TargetStep> StepModel { get; set; }
        public List<StepQueue> StepQueuesModel { get; set; }
        public List<RouteStepInfoVM> HistorySteps { get; set; }
        public string? StepKey { get; set; }

        [CascadingParameter] private Task<AuthenticationState>? authenticationState { get; set; }

        [Parameter]
        public List<TaskDto> Tasks
        {
            get => _tasks;
            // Every assignment, including the one Blazor makes when the parent passes parameters,
            // recomputes the button states at once.
            set
            {
                _tasks = value;
                ValidateTasks();
            }
        }

        /// <summary>
        /// Receives the freshly loaded queue list each time OnChangeTargetQueues switches the
        /// target step.
        /// </summary>
        [Parameter] public EventCallback<List<StepQueue>> SetTargetQueues { get; set; }

        /// <summary>
        /// Shared state holding TargetQueueId, TargetQueueKey and StepComment; this component and
        /// other components read and write it, and it raises ChangeState after each StateChanged
        /// call.
        /// </summary>
        [Inject] private MMAppState State { get; set; } = default!;

        [Inject] private IToastService toastService { get; set; } = default!;

        [Inject] private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = default!;

        [Inject] private IJSRuntime JS { get; set; } = default!;

        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] public HttpClient Http { get; set; } = default!;
        private bool ShowModal { get; set; } = false;

        private bool DisabledButtonSendBack { get; set; } = false;
        private bool DisabledButtonReassign { get; set; } = false;
        private bool DisabledButtonDone { get; set; } = false;
        private string DisplayAlertWarning { get; set; } = "display:none";

        private string ControlTab { get; set; } = "0";

        /// <summary>
        /// Result of the last save; its Messages are replaced with a generic localized error for
        /// non-administrators when the status is "Error".
        /// </summary>
        private MWorkflowResult MessageSave = new MWorkflowResult();
        private bool saved = false;
        private bool savedFail = false;
        /// <summary>
        /// Set only after a save request returned a response, whether that response was successful
        /// or not; Load clears it again.
        /// </summary>
        private bool saveMethodDone = false;
        private bool _showLoader = false;
        private bool disabledButtonOk = false;
        private bool disabledButtonCancel = false;
        private bool showButtonClose = false;
        /// <summary>
        /// Copied from the save result; CloseWorkflowSaved uses these two flags to decide where to
        /// navigate.
        /// </summary>
        private bool refreshContext = false;
        private bool refreshMyTasks = false;
        //Parameters JS
        public string idContentModal = "mmContentModal";
        public string idTitleModal = "mmTitleModal";

        [Parameter] public bool IsBrowserSection { get; set; } = false;

        // For ally
        private string directionMessage = "";
        /// <summary>
        /// A fresh GUID per component instance, so closing the modal through JavaScript targets
        /// only this bar's dialog when several bars are on one page.
        /// </summary>
        private readonly string modalUniqueId = $"mm-wf-process-{Guid.NewGuid().ToString()}";

        /// <summary>
        /// Paired with the subscription in OnInitialized; without it the shared state would keep
        /// calling StateHasChanged on a disposed component.
        /// </summary>
        public void Dispose()
        {
            State.ChangeState -= StateHasChanged;
        }   
        

        /// <summary>
        /// Re-renders this component whenever any code calls State.StateChanged().
        /// </summary>
        protected override void OnInitialized()
        {
            State.ChangeState += StateHasChanged;
        }

        /// <summary>
        /// Enables every button for a non-empty selection and then narrows it down. For example,
        /// tasks with TypeKeys A, A, B form two groups, so all three buttons are disabled; an empty
        /// or null list disables them too.
        /// </summary>
        private void ValidateTasks()
        {
            if (_tasks is not null && _tasks.Count > 0)
            {
                //Enable all buttons
                DisabledButtonSendBack = false;
                DisabledButtonDone = false;
                DisabledButtonReassign = false;
                // Runs after the reset so that a first step can switch Send back off again.
                ChangeStatusButtonSendBack();
                //Validate steps different
                var tasksSet = _tasks.Select(t => t.TypeKey).GroupBy(t => t, t => t).Count();
                // If multiple steps, disabled all buttons
                if (tasksSet > 1) DisabledButtons();
            }
            else
            {
                DisabledButtons(); //Validate if tasks are empty
            }
        }

        private void DisabledButtons()
        {
            DisabledButtonSendBack = true;
            DisabledButtonDone = true;
            DisabledButtonReassign = true;
        }
        /// <summary>
        /// Looks only at the first task's StepKey. When ValidateTasks calls it the list is never
        /// empty, so only the first branch can change anything.
        /// </summary>
        private void ChangeStatusButtonSendBack()
        { 
            if (_tasks is not null && _tasks.FirstOrDefault() is not null)
            {
                var task = _tasks.FirstOrDefault();
                // For example a StepKey like "X_1_REVIEW" or one containing "_START" matches, and
                // its tasks cannot be sent back.
                if ((task?.StepKey?.Contains("_START") ?? false) || (task?.StepKey?.Contains("_1_") ?? false))
                {
                    DisabledButtonSendBack = true; //disabled for start steps and step 1
                }
            }
            else
            {
                DisabledButtonSendBack = false;
            } 
        }
        /// <summary>
        /// The OK button stays disabled until the shared state holds both a non-zero queue id and a
        /// non-empty step key, e.g. TargetQueueId 12 with TargetQueueKey "" still disables it.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            //Validate button ok by state
            if (State.TargetQueueId == 0)
            {
                disabledButtonOk = true;
            }
            else if (State.TargetQueueKey == string.Empty)
            {
                disabledButtonOk = true;
            }
            else
            {
                disabledButtonOk = false;
            }
            StateHasChanged();
        }

        /// <summary>
        /// Start method for forward or backward
        /// </summary>
        protected async Task Load(string workflowDirection)
        {
            // GetRouteDirection later compares this exact text, so "Done" maps to forward,
            // "Reassign" to move, and any other value, such as "Send back", to backward.
            WorkflowNameMethod = workflowDirection;
            // Runs before idTitleModal is rebuilt below, so it targets the id left by the previous
            // call or the default one.
            await FocusCloseButon();
            StateHasChanged();
            // The comparison is case-insensitive; any other name leaves directionMessage as it
            // was.
            if (workflowDirection.ToLower() == "done")
            {
                directionMessage = "forward";
            }
            else if (workflowDirection.ToLower() == "send back")
            {
                directionMessage = "backward";
            }

            try
            {
                // With no tasks selected nothing is reset or fetched and the modal is not toggled.
                if (_tasks is not null && _tasks.Count > 0)
                {
                    _showLoader = true;
                    saveMethodDone = false;
                    StepQueuesModel = new List<StepQueue>();
                    StepModel = new List<TargetStep>();
                    // Clears the target and comment chosen in any earlier dialog so that a stale
                    // queue cannot be submitted.
                    State.TargetQueueId = 0;
                    State.TargetQueueKey = string.Empty;
                    State.StepComment = string.Empty;
                    State.StateChanged();
                    // Toggles rather than sets the flag, so each call flips the dialog's
                    // visibility.
                    ShowModal = !ShowModal;
                    ControlTab = "-1";
                    idContentModal = $"mmContentModal{WorkflowNameMethod}";
                    idTitleModal = $"mmTitleModal{WorkflowNameMethod}";
                    // The first task stands in for the whole selection; ValidateTasks has already
                    // disabled the buttons when the tasks span different step types.
                    int queueOid = _tasks.First().QueueOid;
                    string direction = _tasks.First().Direction;
                    string identity = _tasks.First().Identity;
                    string xpath = _tasks.First().XPath;
                    string stepKey = _tasks.First().StepKey;
                    // Re-enabled only through OnParametersSetAsync, once a queue and step are
                    // chosen.
                    disabledButtonOk = true;  
                    showButtonClose = false;
                    // If method, get queue information
                    if (WorkflowNameMethod != "Reassign")
                    {
                        // Passes the raw workflow name (e.g. "Done") as the direction query value.
                        // Queues are loaded here only when exactly one step comes back; with
                        // several steps, no queues are loaded at this point.
                        await GetWorkflowSteps(queueOid, workflowDirection, identity, xpath);
                        if (!string.IsNullOrEmpty(StepKey) && StepModel.Count == 1)
                        {
                            // Load queues
                            await GetStepQueues(StepKey);
                        }
                    }
                    else
                    {
                        // Reassign keeps the task's current step as the target, so its queues are
                        // fetched directly under the "move" direction.
                        State.StepComment = string.Empty;
                        State.TargetQueueKey = stepKey;
                        State.StateChanged();
                        StepKey = stepKey;
                        await GetStepQueues(stepKey);
                    }
                    // History is fetched for the first task's Oid only.
                    await GetTaskStepsHistory(queueOid, stepKey, _tasks.First().Oid);
                    _showLoader = false;
                    await FocusCloseButon();
                }
            }
            catch (AccessTokenNotAvailableException exception)
            {
                exception.Redirect();
            }
        }
        // Tecla de regreso para la ventana modal
        private async Task FocusCloseButon()
        {
            // Calls a page-level JavaScript helper that moves focus to the modal's close button,
            // whose id is derived from idTitleModal.
            await JS.InvokeVoidAsync("generics.focusCloseButtonModal", "close-modal-" + idTitleModal);
        }

        // List Steps
        protected async Task GetWorkflowSteps(int queueOid, string direction, string identity, string xpath)
        {
            try
            {
                // A null body is turned into an empty list. Other HTTP failures are not caught
                // here and propagate to Load.
                var result =
                    await Http.GetFromJsonAsync<List<TargetStep>>($"api/Workflow?queueOid={queueOid}&direction={direction}&identity={identity}");
                StepModel = result ?? Enumerable.Empty<TargetStep>().ToList();
                if (StepModel.Count > 0)
                {
                    // The first step becomes StepKey. It is also written to the shared state only
                    // when it is the only choice, which lets OnParametersSetAsync enable OK
                    // without the user picking a step.
                    StepKey = StepModel.FirstOrDefault()?.StepKey;
                    // validate if it has only one step
                    if (StepModel.Count == 1)
                    {
                        State.TargetQueueKey = StepKey;
                        State.StateChanged();
                    }
                }
                else
                {
                    StepKey = string.Empty;
                }
            }
            catch (AccessTokenNotAvailableException exception)
            {
                exception.Redirect();
            }
        }
        // Load Queues by Steps
        protected async Task GetStepQueues(string stepKey)
        {
            // Computed outside the try block so the error entry can name the direction that
            // failed.
            string direction = GetRouteDirection();
            try
            {
                // Emptied first so that after a failure the list shows only the error entry, not
                // the queues of the previous step.
                StepQueuesModel.Clear();
                var result = await Http.GetFromJsonAsync<List<StepQueue>>("api/Workflow/queues/" + stepKey + "/" + direction);
                StepQueuesModel = result ?? Enumerable.Empty<StepQueue>().ToList();
            }
            catch (AccessTokenNotAvailableException exception)
            {
                exception.Redirect();
            }
            catch (Exception ex)
            {
                // Any failure other than a missing token becomes a visible entry in the queue list
                // instead of an exception.
                AddErrorQueue(ex, direction);
            }
            finally
            {
                // validate if it has only one step
                if (StepQueuesModel.Count == 1)
                {
                    // A single queue is selected automatically; the error entry from AddErrorQueue
                    // also counts toward this total.
                    State.TargetQueueId = StepQueuesModel.First().QueueOid;
                    State.StateChanged();
                }
                else
                {
                    // With zero or several queues the user must choose. This branch does not call
                    // StateChanged.
                    State.TargetQueueId = 0;
                }
            }
        }

        /// <summary>
        /// Message for types errors
        /// </summary>
        private void AddErrorQueue(Exception ex, string direction)
        {
            // The message travels in UserName so it appears where queue entries are listed, and
            // the negative QueueOid marks it as an error entry.
            var item = new StepQueue
            {
                QueueKey = "NONE",
                QueueOid = -500,
                UserName = $"Error getting queues in '{direction}' direction: {ex.Message}",
            };
            if (StepQueuesModel is null) StepQueuesModel = new List<StepQueue>();
            StepQueuesModel.Add(item);
        }

        /// <summary>
        /// Change state and event from parent
        /// </summary>
        private async void OnChangeTargetQueues(string stepKey)
        {
            // Handler for choosing a different target step. It stores the step key, reloads its
            // queues and then passes the new list to the parent. Being async void, its exceptions
            // do not reach a caller.
            _showLoader = true;
            State.TargetQueueKey = stepKey; // STore
            State.StateChanged();
            await GetStepQueues(stepKey);
            await SetTargetQueues.InvokeAsync(StepQueuesModel);
            _showLoader = false;
            StateHasChanged();
        }

        /// <summary>
        /// List of history steps
        /// </summary>
        protected async Task GetTaskStepsHistory(int queueOid, string stepKey, int Oid)
        {
            try
            {
                var result =
                    await Http.GetFromJsonAsync<List<RouteStepInfoVM>>($"api/Workflow/GetTaskStepsHistory?stepKey={stepKey}&oid={Oid}");
                HistorySteps = result ?? Enumerable.Empty<RouteStepInfoVM>().ToList();
            }
            catch (AccessTokenNotAvailableException exception)
            {
                exception.Redirect();
            }
        }
        /// <summary>
        /// Workflow save method
        /// </summary>
        protected async Task SaveWorkflowRoute()
        {
            //Locked save button
            saved = false;
            // Both dialog buttons stay locked while the request runs, so the route cannot be
            // posted twice.
            disabledButtonOk = true;
            disabledButtonCancel = true;
            _showLoader = true;
            //Trasnllates
            var operationCompletedSuccesfully = Localizer["Operation completed successfully"];
            var unExpectedErrorAtServer = Localizer["We are sorry. An unexpected error has occurred. Please try the operation later or report the incident through the appropriate option in the system."];

            MessageSave = new MWorkflowResult();
            int targetQueueId = State.TargetQueueId; // target queue
            string targetQueueKey = State.TargetQueueKey; // target step
            string comment = State.StepComment; // comment

            // With no target queue chosen nothing is posted and the method returns here.
            if (targetQueueId == 0) { return; }
            try
            {
                var authState = await authenticationState;
                var user = authState?.User;
                // Holds a claim only for members of GROUP_ADMINISTRATORS. Those users keep the
                // dialog open to read the server messages, while everyone else gets it closed and
                // a toast instead.
                var roleClaim = authState?.User.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Role && c.Value == "GROUP_ADMINISTRATORS");
                // The source queue comes from the first task; the identities of all tasks go in
                // the form body.
                int sourceQueueId = _tasks.First().QueueOid; // Origin step  
                var direction = GetRouteDirection();
                var projectParameters = BuildParameters(targetQueueKey, comment);
              
                // Produces a query such as
                // ?sourceQueueId=3&targetQueueId=12&routeDirection=forward, with the step key and
                // comment sent as form fields.
                var responseApi = await Http?.PostAsync($"api/Workflow/WorkflowRoute?sourceQueueId={sourceQueueId}" +
                    $"&targetQueueId={targetQueueId}&routeDirection={direction}", projectParameters);
                if (responseApi is not null)
                {
                    if (responseApi.IsSuccessStatusCode)
                    {
                        var content = responseApi.Content.ReadAsStringAsync().Result;
                        // An empty or null body yields a default result, whose Status then matches
                        // none of the cases below.
                        MessageSave = JsonConvert.DeserializeObject<MWorkflowResult>(content) ?? new MWorkflowResult();
                        saved = true;
                        // Kept in fields because CloseWorkflowSaved reads them after this method
                        // has moved on.
                        refreshContext = MessageSave.RefreshContext;
                        refreshMyTasks = MessageSave.RefreshMyTasks;
                        var status = MessageSave.Status;
                        switch (status)
                        {
                            case "Success": // Success
                                // A non-administrator's dialog closes with a success toast only
                                // when the server returned no messages; otherwise it stays open to
                                // show them.
                                if (roleClaim is null)
                                {
                                    if (MessageSave.Messages.Count() == 0)
                                    {
                                        CloseWorkflowSaved();
                                        toastService.ShowSuccess(operationCompletedSuccesfully);
                                    }
                                }
                                showButtonClose = true;
                                break;
                            case "Warning": // Warning
                                // Warnings close the dialog for non-administrators without any
                                // toast.
                                if (roleClaim is null) CloseWorkflowSaved();
                                showButtonClose = true;
                                break;
                            case "Error": // Error
                                // The server's own messages are shown only to administrators;
                                // other users see the generic localized error.
                                if (roleClaim is null) MessageSave.Messages = GetMessage(MessageSave.Status, unExpectedErrorAtServer);
                                showButtonClose = false;
                                break;
                        }
                    }
                    else
                    {
                        // For a non-success HTTP status, non-administrators get the dialog closed
                        // and an error toast, while administrators see no change apart from the
                        // re-enabled buttons.
                        if (roleClaim is null)
                        {
                            CloseWorkflowSaved();
                            toastService.ShowError(unExpectedErrorAtServer);
                        }
                    }
                    // Set for any response, successful or not, so the dialog can switch to its
                    // result view.
                    saveMethodDone = true;
                }
                else
                {
                    // No response object at all is handled like a failed status, but the close
                    // button is also shown.
                    if (roleClaim is null)
                    { 
                        CloseWorkflowSaved();
                        toastService.ShowError(unExpectedErrorAtServer);

                    }
                    showButtonClose = true;
                }
                // Renders before the loader flag is cleared and the buttons are unlocked, so those
                // three changes show up only on a later render.
                StateHasChanged();
                _showLoader = false;
                disabledButtonOk = false;
                disabledButtonCancel = false;
            }
            catch (AccessTokenNotAvailableException exception)
            {
                exception.Redirect();
            }
            catch (Exception)
            {
                // Any other exception, including a JSON error, unlocks the dialog and reports the
                // generic error.
                _showLoader = false;
                showButtonClose = true;
                disabledButtonOk = false;
                disabledButtonCancel = false;
                toastService.ShowError(unExpectedErrorAtServer);
            }
        }

        // When workflow is saved, close the modal and trigger to call method events
        protected async Task CloseWorkflowSaved()
        {
            // Closes the dialog through JavaScript using this instance's unique id.
            await JS.InvokeVoidAsync("generics.CerrarModal", modalUniqueId);
            if (IsBrowserSection) 
            {
                // Navigation happens only inside the browser section. When both flags are set, the
                // second navigation to the task's own route follows the first.
                if (refreshContext == true)
                    Navigation.NavigateTo("/mytasks", false, false);
                // Builds a route such as /mytasks/3/57 from the first task's queue and Oid.
                if (refreshMyTasks == true)
                    Navigation.NavigateTo($"/mytasks/{_tasks.First().QueueOid}/{_tasks.First().Oid}", false, false);
            }
            // Tells other listeners of the shared state that a route was completed.
            State.WorkflowChange = true;
            State.StateChanged();
        }

        /// <summary>
        /// List of dynamics messages
        /// </summary>
        private Message[] GetMessage(string status, string description)
        {
            // Wraps one status and description in a one-element array, which replaces the server's
            // message list.
            var result = new Message()
            {
                Description = description,
                Status = status,
            };
            return new Message[] { result };
        }

        /// <summary>
        /// Route direction by workflow
        /// </summary>
        private string GetRouteDirection()
        {
            // Must match the names Load receives: "Reassign" gives "move" and only the exact text
            // "Done" gives "forward".
            if (WorkflowNameMethod == "Reassign") return "move";
            // Every other name, including "Send back" or a different casing of "Done", yields
            // "backward".
            return WorkflowNameMethod == "Done" ? "forward" : "backward";
        }

        /// <summary>
        /// Parameve to save workflow
        /// </summary>
        private FormUrlEncodedContent BuildParameters(string targetQueueKey, string commentStep)
        {
            // A list of pairs rather than a dictionary, because the key "identities" repeats once
            // per task.
            var keyValues = new List<KeyValuePair<string, string>>();
            foreach (var task in _tasks)
            {
                // For tasks with Oid 5 and 7 this gives identities=5&identities=7, so the server
                // receives the whole selection under a single key.
                keyValues.Add(new KeyValuePair<string, string>("identities", task.Oid.ToString()));
            }
            keyValues.Add(new KeyValuePair<string, string>("TargetQueueKey", targetQueueKey));
            keyValues.Add(new KeyValuePair<string, string>("Comment", commentStep));
            // The body is form-url-encoded, so the step key and comment are escaped for transport.
            return new FormUrlEncodedContent(keyValues);
        }
    }
}
