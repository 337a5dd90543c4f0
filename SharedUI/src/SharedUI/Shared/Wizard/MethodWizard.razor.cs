/*
 * Loads a method's definition from the API, turns its XML display configuration into a
 * step-by-step wizard, restores the saved position for the node, and renders a step list beside a
 * controls manager for the current step. On initialization GetWizard builds a query and fetches
 * the MethodVM. If it has XML, AddMEthodToContext publishes page context, LoadXMl parses the
 * wizard, and LoadWizardState picks the step to resume on. The pair currentIndex/currentKey is the
 * shared position: child components call StepSelected, OnStepSave, OnPreviusClic and
 * OnWizardCancel, which move it or navigate away, and BuildRenderTree renders from it.
 */
using Blazored.Toast.Services;
using Metis.Domain.Common.Extensions;
using Metis.Domain.Common.Language;
using Metis.WebUI.Shared.Common.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Syncfusion.Blazor.Inputs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
namespace SharedUI.Shared.Wizard
{
    /// <summary>
    /// Route parameters match case-insensitively, so {methodoid} still binds MethodOid; on that
    /// route NodeOid stays 0, which GetQuery then drops from the query because "0" is a default
    /// value.
    /// </summary>
    [Route("/mytasks/{ContextIdentity}/wizard/{MethodOid:int}")]
    [Route("/mytasks/{QueueOid:int}/{NodeOid:int}/wizard/{MethodOid:int}")]
    [Route("/wizard/{methodoid:int}")]
    public class MethodWizard : SharedUI.Shared.Common.Utilities.MPageManager
    {
        [Parameter]
        public int MethodOid { get; set; }
        [Parameter]
        public string TypeKey { get; set; }
        [Parameter]
        public string ContextIdentity { get; set; }
        [Parameter]
        public int NodeOid { get; set; }
        [Parameter]
        public int QueueOid { get; set; }
        /// <summary>
        /// Filled by AddMEthodToContext from the loaded model and the current context, then handed
        /// to State.SetCurrentContext.
        /// </summary>
        public InfoPageVm _infoPage { get; set; } = new InfoPageVm();
        [Inject]
        private SharedUI.Helpers.MMAppState State { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private HttpClient HttpClient { get; set; }
        [Inject]
        private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null;
        [Inject]
        private IToastService toastService { get; set; } = null;
        [Inject]
        private SharedUI.Repositories.IHttpWrapper Repository { get; set; }
        private Metis.WebUI.Shared.Nodes.MNodeDto _node { get; set; }
        private string _section { get; set; }
        /// <summary>
        /// Holds the manager parsed from xmlDisplayControl in LoadXMl; the wizard is read from it.
        /// </summary>
        private Metis.Domain.Common.Language.IDisplayInfoManager manager;
        private List<Metis.WebUI.Shared.Nodes.MNodeDto> _nodes { get; set; } = new List<Metis.WebUI.Shared.Nodes.MNodeDto>();
        // parametros reservados aparte del method vm...
        private string WizardDisplayKey = "";
        /// <summary>
        /// Starts as an empty instance so BuildRenderTree can read Wizard.XmlConfig before the API
        /// call finishes; LoadXMl and LoadWizardState replace it.
        /// </summary>
        private Metis.Domain.Common.Language.Wizard Wizard = new Metis.Domain.Common.Language.Wizard();
        /// <summary>
        /// Stays empty until LoadXMl reads the "description" parameter; while empty,
        /// BuildRenderTree skips the whole title block.
        /// </summary>
        private string descriptionWizard = "";
        /// <summary>
        /// Key of the step being shown; the controls manager is rendered only when this is
        /// non-empty, so nothing appears until LoadWizardState sets it.
        /// </summary>
        private string currentKey = "";

        private int _currentIndex = 0;
        private bool IsEndStep = false;
        private bool IsFirstStep = false;
        private List<Step> steps { get; set; }

        private string WizardVersion { get; set; }

        private string pageReferrer = "/";

        /// <summary>
        /// Setting the index recomputes the first/end flags, so steps must already be assigned:
        /// with 4 visible steps, setting 3 gives IsEndStep true and IsFirstStep false; with one
        /// step, 0 sets both true; with steps null the end test compares against null and IsEndStep
        /// is false.
        /// </summary>
        private int currentIndex
        {
            get
            {
                return _currentIndex;
            }
            set
            {
                _currentIndex = value;
                if (_currentIndex == steps?.Count - 1)
                {
                    IsEndStep = true;
                }
                else
                {
                    IsEndStep = false;
                }
                if (_currentIndex == 0)
                {
                    IsFirstStep = true;
                }
                else
                {
                    IsFirstStep = false;
                }
            }
        }
        // AQUI LOS PARAMETROS CAPTURADOS EN EL REQUEST
        // estos parametros son obtenidos desde el queryString
        [Parameter]
        [SupplyParameterFromQuery]
        public string Oid { get; set; }
        [Parameter]
        [SupplyParameterFromQuery]
        public string ContextXpath { get; set; }
        [Parameter]
        [SupplyParameterFromQuery]
        public string NodeId { get; set; }
        [Parameter]
        public string Key { get; set; }
        public Metis.WebUI.Shared.Method.MethodVM Model { get; set; } = new Metis.WebUI.Shared.Method.MethodVM();
        private string xmlDisplayControl = "";
        /// <summary>
        /// Reused on every GetQuery call; the four keys are overwritten each time rather than
        /// appended.
        /// </summary>
        private Dictionary<string, string> _datosQuery = new Dictionary<string, string>();

        [Inject]
        private IJSRuntime JS { get; set; }
        /// <summary>
        /// Values compared after lowercasing, so "False", "0" and empty values are all left out of
        /// the query string.
        /// </summary>
        private readonly List<string> _defaults = new List<string>()
        {
            "false", "","0"
        };

        /// <summary>
        /// Breadcrumb work is awaited before GetWizard so the context it sets up is in place when
        /// GetQuery and AddMEthodToContext read State.CurrentContext.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // AQUI VAMOS A LA CONSULTA LOS PASOS DEL WIZARD MEDIANTE XML !
            await BuildConcreteBreadcrum();
            await GetWizard();

        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only on first render; it passes the id that the h1 in BuildRenderTree carries, and
            // the call is not awaited.
            if (firstRender)
                JS?.InvokeVoidAsync("generics.focusHeader", "titleWizard");
        }

        /// <summary>
        /// Called back by MethodWizardSteps; the value indexes the visible steps list, and
        /// currentIndex is set first so the first/end flags update before the key changes.
        /// </summary>
        void StepSelected(int step)
        {
            currentIndex = Convert.ToInt32(step);
            currentKey = steps[Convert.ToInt32(step)].Key;
        }
        private void WizardStepsCollapsed()
        {
            // Flips a flag held in shared app state; BuildRenderTree uses it to switch the columns
            // between col-1/col-11 and col-4/col-8 and to pick the chevron icon and aria label.
            State.WizardStepsCollapsed = !State.WizardStepsCollapsed;
        }
        // a este nivel se carga el xml pero no se carga el formulario, solo la consulta

        private async Task LoadXMl()
        {
            // Parses the XML, then checks the wizard's XPath syntax before the visible steps are
            // taken from it.
            manager = Metis.Domain.Common.Language.DisplayInfoManager.LoadXml(xmlDisplayControl);
            var wizard = manager.Wizard;
            wizard.CheckXpathSyntax();
            Wizard = wizard;
            steps = Wizard?.GetVisibleSteps().ToList();
            // May replace Wizard and steps with the saved state, so the description and version
            // read below come from whichever wizard it leaves in place.
            await LoadWizardState();
            descriptionWizard = Wizard.GetParameterValue("description", null);
            WizardDisplayKey = Model.DisplayKey;
            // Falls back to "1.0" when the wizard has no Version attribute.
            WizardVersion = Wizard?.GetAttributeValue("Version", "1.0");
        }

        private async Task LoadWizardState()
        {
            try
            {
                // Saved state is looked up per node and display key, so the same method on another
                // node starts fresh.
                string url = "api/method/wizardstate?nodeID=" + NodeOid.ToString() + "&dKey=" + Model.DisplayKey;
                var response = await Repository.Get<Metis.Domain.Common.Language.Wizard>(url);
                if (!response.Error)
                {
                    var WizardInitialState = response.Response;
                    // Reads the "stepKey" and "CurrentIndex" metadata, matched case-insensitively;
                    // these are the values OnStepSave writes.
                    var _currentkey = WizardInitialState.Metadata.Controls.Find(p => p.Key.Equals("stepKey", StringComparison.InvariantCultureIgnoreCase))?.Value;
                    var _currentindex = WizardInitialState.Metadata.Controls.Find(i => i.Key.Equals("CurrentIndex", StringComparison.InvariantCultureIgnoreCase))?.Value;
                    // No saved index means nothing has been saved yet, so the wizard starts at the
                    // first visible step.
                    if (_currentindex == null)
                    {
                        currentIndex = 0;
                        currentKey = steps[0].Key;
                    }
                    else
                    {
                        // The saved wizard replaces the parsed one; its XML manager is reset and
                        // the visible steps recomputed before the index is used against them.
                        Wizard = WizardInitialState;
                        // ESTO PORQUE ENTRA A SER EVALUADO SIEMPRE POR LOS CAMPOS REDEFINIDOS METADATA.
                        Wizard.ResetXmlManager();
                        steps = Wizard.GetVisibleSteps().ToList();
                        // Resumes one step past the last saved one: saved index 1 with 4 visible
                        // steps gives 2; saved index 3 is already the last, so it stays at 3.
                        if (Convert.ToInt32(_currentindex.OrEmpty()) < (steps.Count - 1))
                        {
                            currentIndex = Convert.ToInt32(_currentindex.OrEmpty()) + 1;
                            currentKey = steps[Convert.ToInt32(_currentindex.OrEmpty()) + 1].Key;
                        }
                        else
                        {
                            currentIndex = steps.Count - 1;
                            currentKey = steps[steps.Count - 1].Key;
                        }
                    }
                }
                else
                {
                    // An API error leaves the parsed wizard and starts at the first step.
                    currentIndex = 0;
                    currentKey = steps[0].Key;
                }
            }
            catch (Exception ex)
            {
                // Any exception also falls back to the first step, with only the message written
                // to the console.
                currentIndex = 0;
                currentKey = steps[0].Key;
                Console.WriteLine(ex.Message);
            }
        }
        // Aqui comienza en realidad...
        private async Task GetWizard()
        {
            try
            {
                // The query comes from route values and the current context, not from the
                // query-string parameters declared above.
                var query = GetQuery();
                var url = "api/method?" + query;
                var response = await Repository.Get<Metis.WebUI.Shared.Method.MethodVM>(url);
                if (!response.Error)
                {
                    this.Model = response.Response;
                    if (this.Model != null)
                    {
                        // ToLower() != "" is just a non-empty test; with no XML config no steps
                        // are loaded and the page shows only the empty layout.
                        if (this.Model.XmlConfig != null && this.Model.XmlConfig.ToLower() != "")
                        {
                            xmlDisplayControl = Model.XmlConfig;
                            AddMEthodToContext();
                            await LoadXMl();
                        }
                    }
                }
                else
                {
                    // A failed lookup clears the breadcrumb and sends the user to /notfound.
                    State.CleanBreadCrum();
                    NavigationManager.NavigateTo($"/notfound", false, false);
                }
            }
            catch (InvalidOperationException)
            {
                State.CleanBreadCrum();
                NavigationManager.NavigateTo($"/notfound", false, false);
            }
            catch (Microsoft.AspNetCore.Components.WebAssembly.Authentication.AccessTokenNotAvailableException exception)
            {
                // Redirect sends the browser to sign in when no access token can be obtained.
                exception.Redirect();
            }
        }
        // funcion para crear querystrings .....
        private string GetQuery()
        {
            if (_datosQuery == null) _datosQuery = new Dictionary<string, string>();
            _datosQuery["methodOid"] = MethodOid.ToString();
            _datosQuery["nodeId"] = NodeOid.ToString();
            // Context values come from shared state; if one is null, ToLower in the filter throws
            // and the catch below returns the exception message in place of the query.
            _datosQuery["contextXpath"] = State.CurrentContext.XPath;
            _datosQuery["contextIdentity"] = State.CurrentContext.Identity;
            string urlQuery;
            try
            {

                // For example MethodOid 12, NodeOid 0, XPath "a/b" and an empty identity give
                // methodOid=12 and contextXpath=a%2fb joined by "&", with nodeId and
                // contextIdentity filtered out.
                urlQuery = string.Join("&", _datosQuery
                          .Where(x => !_defaults.Contains(x.Value.ToLower()))
                          .Select(x => x.Key + "=" + HttpUtility.UrlEncode(x.Value))
                          .ToArray());
            }
            catch (Exception exx)
            {
                urlQuery = exx.Message;
            }
            return urlQuery;
        }

        //// ACA SE DEFINE LA PROPIEDAD DE LA PAGINA
        private void AddMEthodToContext()
        {
            _infoPage.Name = Model.Name;
            _infoPage.Title = Model.Name;
            _infoPage.Description = Model.Description;
            _infoPage.SectionKey = State.CurrentContext.SectionKey;
            _infoPage.Xpath = State.CurrentContext.XPath;
            _infoPage.Identity = State.CurrentContext.Identity;
            _infoPage.RegionKey = State.CurrentContext.RegionKey;
            _infoPage.IsSection = false;
            // The breadcrumb is replaced only when the context is the system root and its section
            // is NEW or HOME.
            _infoPage.ReplaceBreadcrum = State.CurrentContext.XPath == "SYSTEM_ROOT" && (State.CurrentContext.SectionKey == "NEW" || State.CurrentContext.SectionKey == "HOME") ? true : false;
            State.SetCurrentContext(_infoPage);
        }

        /// <summary>
        /// Handles a save from the controls manager: records the position in wizard metadata,
        /// copies the step's control values from the posted model, marks the step saved, clears
        /// dependent steps, recomputes the visible steps and, when toNext is true, advances or
        /// leaves.
        /// </summary>
        private void OnStepSave(Metis.WebUI.Shared.Method.MethodVM modelo, bool toNext, bool isWizardEndStep)
        {
            this.Wizard?.PreloadMetadata();
            var currentstep = this.Wizard?.Steps[currentIndex];
            this.Wizard?.SetMetadataValue("stepKey", currentstep?.Key);
            this.Wizard?.SetMetadataValue("CurrentIndex", currentIndex);

            var controlsToSave = this.Wizard?.Steps[this.currentIndex].Metadata.Controls;
            if (controlsToSave != null)
            {
                for (int i = 0; i < controlsToSave.Count; i++)
                {
                    // Controls are matched by Key; step metadata controls with no match in the
                    // posted model keep their old value.
                    var coindex = modelo.Controls.FindIndex(c => c.Key == controlsToSave[i].Key);
                    if (coindex >= 0)
                    {
                        var currentcontrol = modelo.Controls[coindex];
                        if (currentcontrol != null)
                        {
                            string _newVal;
                            // Numeric data types are stored through GetValueByType().ToString();
                            // every other type stores ValueString as posted.
                            switch (currentcontrol.DataType.ToUpperInvariant())
                            {
                                case "MONEY":
                                case "NUMERIC":
                                case "INTEGER":
                                    _newVal = currentcontrol.GetValueByType().ToString() ?? "";
                                    break;
                                default:
                                    _newVal = currentcontrol.ValueString;
                                    break;
                            }
                            // Herecamos el parametro corrupto de haber podido cargarlo y lo sustituimos para evitar poblemas en el control.li
                            currentstep?.SetMetadataValue(currentcontrol.Key, _newVal);
                        }
                    }
                }
            }


            this.Wizard?.Steps[this.currentIndex].SetMetadataValue("SavedStep", "true");
            // Runs after SavedStep is set so the saved step's own MandatoryAfterSave list can
            // clear other steps.
            FindMandatorySteps(this.Wizard, currentIndex);
            Wizard.ResetXmlManager(); // desde otro componente cuando este en estado de capturar los datos a grabar llama la funcion de actualizacion del control... y la puede llamar antes de poner el metadata.
            steps = Wizard.GetVisibleSteps().ToList();
            // The position is found again by key because the visible list may change once the XML
            // manager is reset.
            var index = steps.FindIndex(s => s.Key == currentKey);
            if (toNext)
            {
                // Saving forward on the last visible step finishes the wizard by navigating away
                // through OnWizardCancel.
                if (index == steps.Count - 1)
                {
                    OnWizardCancel();
                }
                else
                {
                    currentIndex = index + 1;
                    currentKey = steps[index + 1].Key;
                }
            }
        }
        // recibe el pase local que se ha grabado
        // si el atributo de este step tiene el atributo con otros pasos los puede encontrar y marcalos los steps a volver a salvar
        // desmarcando el SavedStep
        private void FindMandatorySteps(Metis.Domain.Common.Language.Wizard wizard, int currentIndex)
        {
            // Reads the step's comma-separated MandatoryAfterSave attribute; for "stepA,stepB"
            // every step keyed exactly stepA or stepB gets SavedStep "false". Parts are not
            // trimmed, and any error reading the attribute counts as no list.
            string _mandatoryAfterSaveArray;
            try
            {
                _mandatoryAfterSaveArray = wizard?.Steps[currentIndex].GetAttributeValue("MandatoryAfterSave", null);
            }
            catch (Exception)
            {
                _mandatoryAfterSaveArray = null;
            }
            if (_mandatoryAfterSaveArray != null && _mandatoryAfterSaveArray.Length > 0)
            {
                var _keynames = _mandatoryAfterSaveArray.Split(',');
                foreach (var _keyname in _keynames)
                {
                    foreach (var _step in wizard.Steps)
                    {
                        if (_step.Key == _keyname)
                        {
                            _step.SetMetadataValue("SavedStep", "false");
                        }
                    }
                }
            }
        }

        private void OnPreviusClic(Metis.WebUI.Shared.Method.MethodVM modelo)
        {
            // Moves back by one from the current key's place in the visible list; this assumes the
            // key is found at an index above 0.
            var index = steps.FindIndex(s => s.Key == currentKey);
            currentIndex = index - 1;
            currentKey = steps[index - 1].Key;

        }
        private void OnWizardCancel()
        {
            try
            {
                // Cuts the URI at "/wizard": .../mytasks/5/7/wizard/12 becomes .../mytasks/5/7.
                // Without "/wizard" IndexOf returns -1, Substring throws, and the catch goes to
                // "/".
                string urlactual = NavigationManager.Uri;
                int _checkuri = NavigationManager.Uri.IndexOf("/wizard");
                string puri = urlactual.Substring(0, _checkuri);
                NavigationManager.NavigateTo(puri, false, false);
            }
            catch (Exception)
            {
                NavigationManager.NavigateTo("/", false, false);
            }
        }

        /// <summary>
        /// Hand-written render tree: an optional title block, then a row with the steps column and
        /// the controls column. The sequence numbers must stay unique, fixed literals per call site
        /// for Blazor's diffing, so keep them in order when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The title, description and step descriptor render only once a description has been
            // read from the wizard.
            if (descriptionWizard != "")
            {
                builder.OpenComponent<PageTitle>(0);
                builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Model.Name)));
                builder.CloseComponent();

                builder.OpenElement(3, "h1");
                builder.AddAttribute(4, "tabindex", "-1");
                builder.AddAttribute(5, "id", "titleWizard");
                builder.AddContent(6, Model.Name);
                builder.CloseElement();

                builder.AddMarkupContent(7, "\r\n    ");
                builder.OpenElement(8, "span");
                builder.AddContent(9, descriptionWizard);
                builder.CloseElement();
                builder.AddMarkupContent(10, "\r\n    <p></p>\r\n    ");

                builder.OpenComponent<SharedUI.Shared.Common.MMStepDescriptor>(11);
                builder.AddAttribute(12, "NodeType", Model.Name);
                builder.AddAttribute(13, "ProcessName", State?.CurrentProcessName);
                builder.AddAttribute(14, "StepName", State?.CurrentStepName);
                builder.CloseComponent();
                builder.AddMarkupContent(15, "\r\n    <p></p>");
            }
            builder.AddMarkupContent(16, "<br>\r\n");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "row");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", State.WizardStepsCollapsed ? "col-1" : "col-4");
            builder.AddAttribute(21, "id", "generalContainer");
            // The collapse toggle appears only after the steps have been loaded.
            if (steps != null)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "style", "margin-left: 1.2rem;margin-bottom: 1px;");
                builder.OpenElement(24, "button");
                builder.AddAttribute(25, "id", "toggleButton");
                builder.AddAttribute(26, "class", "mm-button--secondary");
                // Stops the button's default browser action so a click only runs
                // WizardStepsCollapsed.
                builder.AddEventPreventDefaultAttribute(27, "onclick", true);
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(WizardStepsCollapsed)));
                builder.AddAttribute(29, "aria-label", State.WizardStepsCollapsed
                    ? Localizer["Expand Method Wizard Steps"].Value
                    : Localizer["Collapse Method Wizard Steps"].Value);
                builder.OpenElement(30, "i");
                builder.AddAttribute(31, "id", "toggleIcon");
                builder.AddAttribute(32, "class", State.WizardStepsCollapsed ? "fas fa-chevron-right" : "fas fa-chevron-left");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "id", "stepsWizardContainer");
            // The step list gets the position, visible steps and wizard, and reports clicks
            // through StepSelected.
            builder.OpenComponent<MethodWizardSteps>(35);
            builder.AddAttribute(36, "CurrentIndex", (int?)currentIndex);
            builder.AddAttribute(37, "Steps", steps);
            builder.AddAttribute(38, "XmlWizard", Wizard.XmlConfig);
            builder.AddAttribute(39, "NodeType", Model.Name);
            builder.AddAttribute(40, "OnStepSelected", EventCallback.Factory.Create<int>(this, new Action<int>(StepSelected)));
            builder.AddAttribute(41, "Wizard", Wizard);
            builder.AddAttribute(42, "CurrentKey", currentKey);
            builder.AddAttribute(43, "State", State);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(44, "\r\n    ");
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", State.WizardStepsCollapsed ? "col-11" : "col-8");
            builder.AddAttribute(47, "id", "containerMethodControlsManager");
            // The controls manager loads the current step by key and reports save, previous and
            // cancel back to this component, with the first/end flags set by the currentIndex
            // setter.
            if (currentKey != "")
            {
                builder.OpenComponent<SharedUI.Shared.Methods.Controls.MMMethodControlsManager>(48);
                builder.AddAttribute(49, "IsWizard", true);
                builder.AddAttribute(50, "LoadByKey", true);
                builder.AddAttribute(51, "Key", currentKey);
                builder.AddAttribute(52, "NodeId", NodeOid);
                builder.AddAttribute(53, "ContextIdentity", State.CurrentContext.Identity);
                // The tuple carries the posted model, whether to move to the next step, and the
                // end-step flag, and is unpacked into OnStepSave.
                builder.AddAttribute(54, "OnWizardClickSave", EventCallback.Factory.Create<(Metis.WebUI.Shared.Method.MethodVM, bool, bool)>(this,
                    new Action<(Metis.WebUI.Shared.Method.MethodVM, bool, bool)>(args => OnStepSave(args.Item1, args.Item2, args.Item3))));
                builder.AddAttribute(55, "OnWizardClickPrevius", EventCallback.Factory.Create<Metis.WebUI.Shared.Method.MethodVM>(this,
                    new Action<Metis.WebUI.Shared.Method.MethodVM>(args => OnPreviusClic(args))));
                builder.AddAttribute(56, "OnWizardClickCancel", EventCallback.Factory.Create(this, new Action(OnWizardCancel)));
                builder.AddAttribute(57, "ContextXpath", State.CurrentContext.XPath);
                builder.AddAttribute(58, "RegionKey", State.CurrentContext.RegionKey);
                builder.AddAttribute(59, "SectionKey", State.CurrentContext.SectionKey);
                builder.AddAttribute(60, "IsWizardFirstStep", IsFirstStep);
                builder.AddAttribute(61, "IsWizardEndStep", IsEndStep);
                builder.AddAttribute(62, "CurrentIndexWizard", currentIndex);
                builder.AddAttribute(63, "WizardState", Wizard);
                builder.AddAttribute(64, "WizardDisplayKey", WizardDisplayKey);
                builder.AddAttribute(65, "AddtoBreadcrum", false);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

    }
}
