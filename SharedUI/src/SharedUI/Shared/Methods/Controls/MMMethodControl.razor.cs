/*
 * Renders a row of action buttons, one for each method resolved from the control's XML
 * configuration, and opens a modal that hosts the chosen method. BuildControls reads the "method"
 * parameters and resolves each one through LoadMethod, which calls the methodBykey API with a
 * query built by GetQuery. Each resolved method is appended to Actions. Clicking a button stores
 * that action as current and sets the modal fields. Closing clears script references for the
 * control's prefix and hides the modal again. The node oid parsed at initialization is passed,
 * together with the current context, to the hosted method manager.
 */
using Metis.Domain;
using Metis.Domain.Common;
using Metis.Domain.Common.Language;
using Metis.Domain.Entities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Repositories;
using SharedUI.Shared.Methods.Controls.Common;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static SharedUI.Shared.Methods.Controls.Common.MethodControl;
using SharedUI.Helpers;
using System;
using System.Web;
using Metis.WebUI.Shared.Method;

namespace SharedUI.Shared.Methods.Controls
{
    public class MMMethodControl : MMBaseControl
    {
        /// <summary>
        /// Written as an attribute on every element built here, and literally into the backdrop
        /// markup, so the component's scoped styles match these elements.
        /// </summary>
        private const string CssScope = "b-1692azdplg";
        [Inject]
        private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null!;
        private bool IsOpen = false;
        private List<ControlMethod> Actions = new List<ControlMethod>();
        /// <summary>
        /// Reused by every GetQuery call, which overwrites its three keys each time. Values from an
        /// earlier call therefore never leak into a new query.
        /// </summary>
        private Dictionary<string, string> _datosQuery = new Dictionary<string, string>();
        /// <summary>
        /// Values, compared in lower case, that GetQuery leaves out of the query string. A "False",
        /// empty or "0" section, for example, is simply not sent.
        /// </summary>
        private readonly List<string> _defaults = new List<string>() { "false", "", "0" };
        public DotNetObjectReference<MMMethodControl> RefControl;
        private Metis.Domain.Common.Controls.MethodControl Control { get; set; }
        private bool _isLoading = false;
        private int _currentMethodOid { get; set; }
        private int _currentNodeOid { get; set; }
        private MethodVM Model { get; set; }
        private ControlMethod _currentAction { get; set; }
        /// <summary>
        /// modalDisplay, modalClass and _showModal change together. SetCurrentMethod sets them to
        /// block, show and true, and CloseMethodModalHanlder resets them to none, empty and false.
        /// </summary>
        private string modalDisplay = "none;";
        private string modalClass = string.Empty;
        private bool _showModal = false;
        private bool _saving = false;
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            Control = (Metis.Domain.Common.Controls.MethodControl)BControl;
            // Takes the text after the last underscore of the context identity, so "node_42" gives
            // 42. If that text is not a number, TryParse leaves nodeOid at 0.
            int.TryParse(State.CurrentContext.Identity.Split("_").LastOrDefault(), out var nodeOid);
            _currentNodeOid = nodeOid;
        }
        private void SetCurrentMethod(ControlMethod method)
        {
            _currentAction = method;
            modalDisplay = "block";
            modalClass = "show";
            _showModal = true;
        }
        private async Task CloseMethodModalHanlder()
        {
            // Script references for this control's prefix are cleared first, and only then is the
            // modal state reset for the next render.
            await JS.ControlsReferencesClear2(Control.Prefix);
            modalDisplay = "none";
            modalClass = string.Empty;
            _showModal = false;
        }
        /// <summary>
        /// Lee el control y va cargando los botones de acciones
        /// </summary>
        /// <returns></returns>
        private async Task BuildControls()
        {
            if (Control != null)
            {
                string xml = "";
                string section = "";
                string region = "";

                // section and region start empty, so when a current context exists these checks
                // take its keys as defaults. Parameter attributes can still override them below.
                if (string.IsNullOrEmpty(section))
                {
                    if (State.CurrentContext != null)
                    {
                        section = State.CurrentContext.SectionKey;
                    }
                }

                if (string.IsNullOrEmpty(region))
                {
                    if (State.CurrentContext != null)
                    {
                        region = State.CurrentContext.RegionKey;
                    }
                }

                List<Parameter> methodParameters = new List<Parameter>();
                
                xml = Control.XmlConfig;

                // XmlConfig takes precedence, and XmlActionInfo is read only when XmlConfig is
                // empty. If both are empty, methodParameters stays empty and no actions are added.
                if (!string.IsNullOrEmpty(xml))
                {
                    IConfigurationManager<Parameter> manager = ControlJavaScriptManager.LoadXml(xml);
                    methodParameters = manager.GetParameters("method");
                }
                else
                {
                    xml = Control?.XmlActionInfo;
                    
                    if (!string.IsNullOrEmpty(xml))
                    {
                        var actionManager = ActionInfoManager.LoadXml(xml);
                        methodParameters = actionManager.GetParameters("method");
                    }
                }

                foreach (var mp in methodParameters)
                {
                    if (mp.Attributes != null)
                    {
                        foreach (Metis.Domain.Common.Language.Attribute attribute in mp.Attributes)
                        {
                            // section and region are not reset between parameters. A value set by
                            // one parameter's attributes therefore carries over to every following
                            // parameter.
                            if (attribute.Name.Equals("section"))
                            {
                                section = attribute.Value;
                            }

                            if (attribute.Name.Equals("region"))
                            {
                                region = attribute.Value;
                            }
                        }
                    }

                    // The loop stops at the first parameter that lacks a key, or whose resolved
                    // section or region is empty. Parameters after it are not loaded, even if they
                    // are complete.
                    if (!string.IsNullOrEmpty(mp.Key) && !string.IsNullOrEmpty(section) && !string.IsNullOrEmpty(region))
                    {
                        MMethod method = await LoadMethod(mp.Key, section, region);

                        if (method != null)
                        {
                            // An empty alias falls back to the method name. StateHasChanged after
                            // each add lets buttons appear one by one as each awaited lookup
                            // completes.
                            string alias = !string.IsNullOrEmpty(mp.Alias) ? mp.Alias : method.Name;
                            Actions.Add(new ControlMethod { Alias = alias, Key = mp.Key, MethodOid = method.Oid, ContextXPath = method.ContextKey });
                            StateHasChanged();
                        }
                    }
                    else
                    { break; }
                }
            }
        }
        /// <summary>
        /// Example: key "K", section "S" and region "0" give "key=K&amp;section=S", because "0" is
        /// one of the defaults. Kept values are URL-encoded and joined with ampersands.
        /// </summary>
        private string GetQuery(string key, string section, string region)
        {
            if (_datosQuery == null) _datosQuery = new Dictionary<string, string>();
            _datosQuery["key"] = key;
            _datosQuery["section"] = section;
            _datosQuery["region"] = region;
            return string.Join("&", _datosQuery.Where(x => !_defaults.Contains(x.Value.ToLower()))
                .Select(x => x.Key + "=" + HttpUtility.UrlEncode(x.Value)).ToArray());
        }
        private async Task<MMethod> LoadMethod(string key, string section, string region)
        {
            // An error response or any exception leaves this freshly constructed object as the
            // result. Callers only get null when a response without error carries a null Response.
            MMethod method = new MMethod();
            try
            {
                var query = GetQuery(key, section, region);
                ResponseHttpWrapper<MMethod> response = await Repository.Get<Metis.Domain.Entities.MMethod>($"api/methodBykey?{query}");
                if (response != null)
                {
                    if (!response.Error)
                    {
                        method = response.Response;
                    }
                }
            }
            catch (Exception)
            {
            }
            return method;
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                RefControl = DotNetObjectReference.Create(this);
                await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
                // Registers this instance for script calls, under the control's client id and
                // prefix, on the first render only.
                base.OnAfterRenderAsync(firstRender);
            }
        }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            base.BuildRenderTree(builder);
            if (Control != null)
            {
                builder.OpenComponent<MMNonInteractiveContainer>(0);
                builder.AddAttribute(1, "Control", (Metis.Domain.Common.Controls.NoInteractiveControl)Control);
                builder.AddAttribute(2, "IsLoading", Control.IsLoading);
                builder.AddAttribute(3, "MethodControl", (RenderFragment)(content =>
                {
                    content.OpenElement(4, "div");
                    content.AddAttribute(5, "class", "mm-method-control " + (Control.IsLoading ? "d-none" : ""));
                    content.AddAttribute(6, "id", Control.ClientId);
                    content.AddAttribute(7, CssScope);
                    // With no actions, neither buttons nor the modal are rendered, and a localized
                    // message is shown instead.
                    if (Actions.Count > 0)
                    {
                        foreach (var action in Actions)
                        {
                            content.OpenElement(8, "button");
                            content.AddAttribute(9, "type", "button");
                            content.AddAttribute(10, "class", "mm-button mm-button--secondary");
                            // Each lambda captures its own loop action, so a click stores that
                            // specific action as current and opens the modal on the next render.
                            content.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetCurrentMethod(action)));
                            content.AddAttribute(12, CssScope);
                            content.AddContent(13, action.Alias);
                            content.CloseElement();
                        }
                        if (_showModal)
                        {
                            // The backdrop is raw markup, so the scope attribute is spelled out
                            // inside the string rather than taken from CssScope.
                            content.AddMarkupContent(14, "<div data-bs-backdrop=\"static\" data-bs-keyboard=\"false\" class=\"modal-backdrop fade show\" b-1692azdplg></div>");
                            content.OpenElement(15, "div");
                            content.AddAttribute(16, "id", "action");
                            // The id "action" is the same value passed below as IdModal to the
                            // hosted manager.
                            content.AddAttribute(17, "class", "modal " + modalClass);
                            content.AddAttribute(18, "tabindex", "-1");
                            content.AddAttribute(19, "role", "dialog");
                            content.AddAttribute(20, "style", "display:" + modalDisplay + "; overflow-y: auto;");
                            content.AddAttribute(21, "aria-labelledby", "action-label");
                            content.AddAttribute(22, "aria-hidden", "true");
                            content.AddAttribute(23, CssScope);
                            content.OpenElement(24, "div");
                            content.AddAttribute(25, "class", "modal-dialog modal-lg");
                            content.AddAttribute(26, CssScope);
                            content.OpenElement(27, "div");
                            content.AddAttribute(28, "class", "modal-content");
                            content.AddAttribute(29, CssScope);
                            content.OpenElement(30, "div");
                            content.AddAttribute(31, "class", "modal-header");
                            content.AddAttribute(32, CssScope);
                            content.OpenElement(33, "button");
                            content.AddAttribute(34, "id", "btnCloseModal");
                            content.AddAttribute(35, "type", "button");
                            content.AddAttribute(36, "class", "btn-close mm-btn-close-modal");
                            content.AddAttribute(37, "data-bs-dismiss", "modal");
                            content.AddAttribute(38, "aria-label", "Close");
                            // This button goes through CloseMethodModalHanlder, which resets the
                            // fields that decide whether this block is rendered at all.
                            content.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMethodModalHanlder));
                            content.AddAttribute(40, CssScope);
                            content.CloseElement();
                            content.CloseElement();
                            content.OpenElement(42, "div");
                            content.AddAttribute(43, "class", "modal-body");
                            content.AddAttribute(44, CssScope);
                            // The body stays empty until an action is chosen. The manager then
                            // gets that action's method oid, the current context identity and
                            // XPath, and flags saying it opens from a modal and should not add to
                            // the breadcrumb.
                            if (_currentAction != null)
                            {
                                content.OpenComponent<MMMethodControlsManager>(45);
                                content.AddAttribute(46, "Oid", _currentAction.MethodOid);
                                // NodeOid is never assigned when actions are built in
                                // BuildControls, so the node oid parsed from the context is used.
                                content.AddAttribute(47, "NodeId", _currentNodeOid);
                                content.AddAttribute(48, "ContextIdentity", State.CurrentContext.Identity);
                                content.AddAttribute(49, "ContextXpath", State.CurrentContext.XPath);
                                content.AddAttribute(50, "AddtoBreadcrum", false);
                                content.AddAttribute(51, "OpenFromModal", true);
                                content.AddAttribute(52, "IdModal", "action");
                                content.CloseComponent();
                            }
                            content.CloseElement();
                            content.CloseElement();
                            content.CloseElement();
                            content.CloseElement();
                        }
                    }
                    else
                    {
                        content.OpenElement(53, "p");
                        content.AddAttribute(54, CssScope);
                        content.AddContent(55, Localizer["No actions defined"].Value);
                        content.CloseElement();
                    }
                    content.CloseElement();
                }));
                builder.CloseComponent();
            }
            else
            {
                // Shown until OnInitializedAsync has cast the base control into Control.
                builder.OpenComponent<MMControlLoading>(56);
                builder.CloseComponent();
            }
        }
    }
}
