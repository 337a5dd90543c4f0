/*
 * Shows the views container for the breadcrumb's current node on workflow routes, which carry a
 * workflow key and optional step and rule keys. Every parameter set calls LoadPath. LoadPath
 * clears _node, awaits the inherited BuildWFBreadcrum with the three keys, reads
 * State.Breadcrumb.CurrentNode and re-renders. Unlike the other views, the render has no
 * AuthorizeView.
 */
using Blazor.AdminLte;
using Blazored.Toast.Services;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Pages.Workflows;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.Utilities;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;

namespace SharedUI.Pages.Views
{
    [Route("/wfview/{WFKey}")]
    [Route("/wfview/{WFKey}/{WFStepKey}")]
    [Route("/wfview/{WFKey}/{WFStepKey}/{WFRuleKey}")]

    public class WFView : MPageManager, IDisposable
    {
        [Parameter] public int NodeOid { get; set; }

        [Parameter] public string WFKey { get; set; }

        [Parameter] public string WFStepKey { get; set; }

        [Parameter] public string WFRuleKey { get; set; }

        [Parameter] public string ViewKey { get; set; }

        [Inject]  MMAppState State { get; set; }
        [Inject]  NavigationManager NavigationManager { get; set; }

        MNodeDto _node { get; set; }


        protected override async Task OnParametersSetAsync()
        {
            await LoadPath();
        }



        async Task LoadPath()
        {

            _node = null;
            // WFStepKey and WFRuleKey are null on the shorter routes and are passed on as null.
            await BuildWFBreadcrum(WFKey,WFStepKey,WFRuleKey);

            _node = State.Breadcrumb.CurrentNode;
            StateHasChanged();
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "main");
            // Until LoadPath sets a node with a positive Oid, only an empty main element renders.
            if (_node != null && _node.Oid > 0)
            {
                __builder.OpenComponent<SharedUI.Shared.Views.MMViewsContainer>(1);
                __builder.AddAttribute(2, "Node", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MNodeDto>(_node));
                // None of these routes has a ViewKey segment, so it is null unless supplied as a
                // component parameter.
                __builder.AddAttribute(3, "ViewKey", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.ViewKey));
                __builder.CloseComponent();
            }
            __builder.CloseElement();
        }
    }
}
