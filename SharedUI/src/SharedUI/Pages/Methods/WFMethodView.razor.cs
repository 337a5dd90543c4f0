/*
 * Shows a method form inside a workflow path, given by a workflow key with optional step and rule
 * keys. On every parameter set it clears the node, builds the workflow breadcrumb from those keys
 * and reads the resulting current node from the shared MMAppState. The form is rendered through
 * MMMethodControlsManager only when the state context has a non-blank section key and MethodOid is
 * positive. Otherwise the main element is rendered empty.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SharedUI.Helpers;
using SharedUI.Shared.Common.Utilities;
using SharedUI.Shared.Methods.Controls;

namespace SharedUI.Pages.Methods
{
    [Route("/wfview/{WFKey}/method/{MethodOid:int}")]
    [Route("/wfview/{WFKey}/{WFStepKey}/method/{MethodOid:int}")]
    [Route("/wfview/{WFKey}/{WFStepKey}/{WFRuleKey}/method/{MethodOid:int}")]
    public class WFMethodView : MPageManager, IDisposable
    {
        [Parameter] public int MethodOid { get; set; }
        /// <summary>
        /// NodeOid is not part of any route template, so it only has a value when supplied as a
        /// component parameter and is otherwise 0.
        /// </summary>
        [Parameter] public int NodeOid { get; set; }
        [Parameter] public string? WFKey { get; set; }
        [Parameter] public string? WFStepKey { get; set; }
        [Parameter] public string? WFRuleKey { get; set; }
        [Parameter] public string? ViewKey { get; set; }
        [Inject] MMAppState State { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }
        private Metis.WebUI.Shared.Nodes.MNodeDto? _node { get; set; }
        protected override async Task OnParametersSetAsync()
        {
            await LoadPath();
        }
        private async Task LoadPath()
        {
            // Cleared first so that no node from the previous workflow path remains visible while
            // the breadcrumb build is awaited.
            _node = null;
            await BuildWFBreadcrum(WFKey, WFStepKey, WFRuleKey);
            _node = State.Breadcrumb.CurrentNode;
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "main");
            // Both conditions are required. For example, MethodOid 5 with a blank section key
            // renders an empty main element.
            if (State.CurrentContext != null && !string.IsNullOrWhiteSpace(State.CurrentContext.SectionKey) && MethodOid > 0)
            {
                builder.OpenComponent<MMMethodControlsManager>(1);
                builder.AddAttribute(2, "Oid", MethodOid);
                builder.AddAttribute(3, "IsWizard", false);
                builder.AddAttribute(4, "NodeId", NodeOid);
                builder.AddAttribute(5, "ContextIdentity", State.CurrentContext.Identity);
                builder.AddAttribute(6, "ContextXpath", State.CurrentContext.XPath);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
    }
}
