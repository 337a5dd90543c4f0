/*
 * Hosts a method form for a node. It is reached from task queues, the type explorer, help, node
 * views or /new through route shapes that carry either a method Oid or a display key, plus a node
 * Oid or a context identity. Each time parameters are set, it clears the current section key,
 * rebuilds the concrete breadcrumb in the shared MMAppState and takes that breadcrumb's current
 * node. BuildRenderTree then loads MMMethodControlsManager either by Oid, which needs a section
 * key in the state context, or by DisplayKey, and passes the context identity and XPath in both
 * cases. Unauthorized users get RedirectToLogin.
 */
using Metis.WebUI.Shared.Common.Enumerations;
using Metis.WebUI.Shared.Common.Models;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using SharedUI.DTO.Nodes;
using SharedUI.Helpers;
using SharedUI.Shared;
using SharedUI.Shared.Common.Utilities;
using SharedUI.Shared.Methods.Controls;

namespace SharedUI.Pages.Methods
{
    /// <summary>
    /// Each template binds a different set of the parameters below. For example,
    /// /mytasks/3/15/method/7 sets QueueOid 3, NodeOid 15 and MethodOid 7. A second segment that
    /// fails the :int constraint, such as a text identity, matches the {ContextIdentity} variant
    /// instead, because constrained segments win over plain ones.
    /// </summary>
    [Microsoft.AspNetCore.Components.Route("/new/{MethodOid:int}")]
    [Microsoft.AspNetCore.Components.Route("/mytasks/{QueueOid:int}/{NodeOid:int}/method/{MethodOid:int}")]
    [Microsoft.AspNetCore.Components.Route("/mytasks/{QueueOid:int}/{ContextIdentity}/method/{MethodOid:int}")]
    [Microsoft.AspNetCore.Components.Route("/mytasks/{QueueOid:int}/{NodeOid:int}/method/{DisplayKey}")]
    [Microsoft.AspNetCore.Components.Route("/mytasks/{QueueOid:int}/{ContextIdentity}/method/{DisplayKey}")]
    [Microsoft.AspNetCore.Components.Route("/explorer/types/{TypeKey}/{NodeOid:int}/method/{MethodOid:int}")]
    [Microsoft.AspNetCore.Components.Route("/explorer/types/{TypeKey}/{ContextIdentity}/method/{MethodOid:int}")]
    [Microsoft.AspNetCore.Components.Route("/explorer/{ContextIdentity}/method/{MethodOid:int}")]
    [Microsoft.AspNetCore.Components.Route("/help/{ContextIdentity}/method/{MethodOid:int}")]
    [Microsoft.AspNetCore.Components.Route("/help/{NodeOid:int}/method/{MethodOid:int}")]
    [Microsoft.AspNetCore.Components.Route("/nodeview/{NodeOid:int}/method/{MethodOid:int}")]
    [Microsoft.AspNetCore.Components.Route("/nodeview/{ContextIdentity}/method/{MethodOid:int}")]
    public class Method : MPageManager
    {
        [Parameter] public string? TypeKey { get; set; }
        [Parameter] public string? DisplayKey { get; set; }
        [Parameter] public string? ContextIdentity { get; set; }
        [Parameter] public int NodeOid { get; set; }
        [Parameter] public int QueueOid { get; set; }
        [Parameter] public int MethodOid { get; set; }
        [Inject] MMAppState State { get; set; }
        public InfoPageVm _infoPage { get; set; } = new();
        private MNodeDto? _node{ get; set; }
        private string? _section{ get; set; }
        private List<MNodeDto> _nodes { get; set; } = new List<MNodeDto>();
       

        protected override async Task OnParametersSetAsync()
        {
            // Cleared before the breadcrumb rebuild so that a section key left over from a
            // previous route cannot satisfy the Oid branch in BuildRenderTree. That branch renders
            // only if a key is set again afterwards, for example during the breadcrumb build.
            State.CurrentContext.SectionKey = null;
            await BuildConcreteBreadcrum();
            // _node follows the breadcrumb's current node for the parameters just set.
            _node = State.Breadcrumb.CurrentNode;
            StateHasChanged();
        }
        protected override Task OnInitializedAsync()
        {
            return base.OnInitializedAsync();
        }
        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            return base.OnAfterRenderAsync(firstRender);
        }

        private bool first = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, nameof(AuthorizeView.Authorized), (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenElement(2, "main");
                // The Oid branch needs a non-blank section key and a positive MethodOid. The
                // display-key branch is the fallback, and when neither applies the main element
                // stays empty.
                if (State.CurrentContext != null && !string.IsNullOrWhiteSpace(State.CurrentContext.SectionKey) && MethodOid > 0)
                {
                    content.OpenComponent<MMMethodControlsManager>(3);
                    content.AddAttribute(4, "Oid", MethodOid);
                    content.AddAttribute(5, "IsWizard", false);
                    content.AddAttribute(6, "NodeId", NodeOid);
                    content.AddAttribute(7, "ContextIdentity", State.CurrentContext.Identity);
                    content.AddAttribute(8, "ContextXpath", State.CurrentContext.XPath);
                    content.CloseComponent();
                }
                else if (DisplayKey != null)
                {
                    content.OpenComponent<MMMethodControlsManager>(9);
                    content.AddAttribute(10, "Key", DisplayKey);
                    content.AddAttribute(11, "LoadByKey", true);
                    content.AddAttribute(12, "IsWizard", false);
                    content.AddAttribute(13, "NodeId", NodeOid);
                    content.AddAttribute(14, "ContextIdentity", State.CurrentContext.Identity);
                    content.AddAttribute(15, "ContextXpath", State.CurrentContext.XPath);
                    content.CloseComponent();
                }
                content.CloseElement();
            }));
            builder.AddAttribute(16, nameof(AuthorizeView.NotAuthorized), (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenComponent<RedirectToLogin>(17);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
