/*
 * Renders the current node of the shared breadcrumb on explorer, task, search, item, help and node
 * routes, and only to authorized users. OnInitializedAsync completes without awaiting, so it
 * subscribes StateHasChanged to State.ChangeState and sets initialized before the first
 * OnParametersSetAsync. As a result, LoadPath runs on every parameter set, including the first.
 * LoadPath clears _node, awaits the inherited BuildConcreteBreadcrum, then takes
 * State.Breadcrumb.CurrentNode. Dispose removes the subscription. The render chooses between help
 * content, an empty-information message and the views container, based on the node's TypeKey and
 * ProcessName.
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
    [Route("/mytasks/{QueueOid:int}/{ContextIdentity}")]
    [Route("/mytasks/{QueueOid:int}/{NodeOid:int}")]
    [Route("/mytasks/{QueueOid:int}/{ContextIdentity}/{ViewKey}")]
    [Route("/mytasks/{QueueOid:int}/{NodeOid:int}/{ViewKey}")]
    [Route("/explorer/types/{TypeKey}/{NodeOid:int}")]
    [Route("/explorer/types/{TypeKey}/{ContextIdentity}")]
    [Route("/explorer/types/{TypeKey}/{ContextIdentity}/{ViewKey}")]
    [Route("/explorer/{ContextIdentity}")]
    [Route("/explorer/{ContextIdentity}/{ViewKey}")]
    [Route("/explorer/{NodeOid:int}")]
    [Route("/searchresults/category/{Category}/terms/{Phrase}/{NodeOid:int}")]
    [Route("/searchresults/category/{Category}/terms/{Phrase}/{ContextIdentity}")]
    [Route("/searchresults/category/{Category}/terms/{Phrase}/{ContextIdentity}/{ViewKey}")]
    [Route("/searchresults/category/{Category}/terms/{Phrase}/types/{TypeKey}/{NodeOid:int}")]
    [Route("/searchresults/category/{Category}/terms/{Phrase}/types/{TypeKey}/{ContextIdentity}")]
    [Route("/searchresults/category/{Category}/terms/{Phrase}/types/{TypeKey}/{ContextIdentity}/{ViewKey}")]
    [Route("/searchresults/{NodeOid:int}")]
    [Route("/searchresults/{ContextIdentity}")]
    [Route("/searchresults/{ContextIdentity}/{ViewKey}")]
    [Route("/myitems/{NodeOid:int}")]
    [Route("/myitems/{ContextIdentity}")]
    [Route("/myitems/{ContextIdentity}/{ViewKey}")]
    [Route("/help/{NodeOid:int}")]
    [Route("/help/{ContextIdentity}")]
    [Route("/nodeview/{NodeOid:int}")]
    [Route("/nodeview/{ContextIdentity}")]

    public class NodeView : MPageManager, IDisposable
    {
        [Parameter] public int NodeOid { get; set; }

        [Parameter] public string Category { get; set; }

        [Parameter] public string Phrase { get; set; }

        [Parameter] public string TypeKey { get; set; }

        [Parameter] public string ContextIdentity { get; set; }

        [Parameter] public int QueueOid { get; set; }

        [Parameter] public string ViewKey { get; set; }

        [Inject] MMAppState State { get; set; }
        /// <summary>
        /// Already true when OnParametersSetAsync first runs, because OnInitializedAsync sets it
        /// synchronously.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Null while LoadPath rebuilds the breadcrumb, and only an empty main element renders
        /// during that time.
        /// </summary>
        MNodeDto _node { get; set; }


        protected override async Task OnParametersSetAsync()
        {
            if (initialized)
            {
                await LoadPath();
            }
        }





        protected async override Task OnInitializedAsync()
        {
            // Re-renders whenever the shared state raises ChangeState. The handler must be removed
            // in Dispose, or the state keeps calling into this component after it is gone.
            State.ChangeState += StateHasChanged;
            initialized = true;
        }

        async Task LoadPath()
        {

            // Cleared first so the previous node is not shown while the new breadcrumb is being
            // built.
            _node = null;
            await BuildConcreteBreadcrum();

            // Read only after the breadcrumb build has completed, so it reflects the current
            // route.
            _node = State.Breadcrumb.CurrentNode;
            StateHasChanged();
            initialized = true;
        }


        public void Dispose()
        {
            State.ChangeState -= StateHasChanged;
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Authorization.AuthorizeView>(0);
            __builder.AddAttribute(1, "Authorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder2) => {
                __builder2.OpenElement(2, "main");
                // A node with an Oid of 0 or less is treated like no node, and only an empty main
                // element renders.
                if (_node != null && _node.Oid > 0)
                {
                    // TypeKey must be non-null here. Any key that begins with "HELP", such as
                    // "HELP_TOPIC", gets the help view before ProcessName is checked.
                    if (_node.TypeKey.StartsWith("HELP"))
                    {
                        __builder2.OpenComponent<SharedUI.Shared.Help.HelpInfo>(3);
                        __builder2.AddAttribute(4, "Node", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MNodeDto>(_node));
                        __builder2.CloseComponent();
                    }
                    else if (_node.ProcessName == "")
                    {
                        __builder2.OpenComponent<SharedUI.Shared.Common.NoInformationMessage>(5);
                        __builder2.CloseComponent();
                    }
                    else
                    {
                        // The route's ViewKey is passed along with the node; it is null on routes
                        // that have no ViewKey segment.
                        __builder2.OpenComponent<SharedUI.Shared.Views.MMViewsContainer>(6);
                        __builder2.AddAttribute(7, "Node", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MNodeDto>(_node));
                        __builder2.AddAttribute(8, "ViewKey", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.ViewKey));
                        __builder2.CloseComponent();
                    }
                }
                __builder2.CloseElement();
            }
            ));
            __builder.AddAttribute(9, "NotAuthorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder2) => {
                __builder2.OpenComponent<SharedUI.Shared.RedirectToLogin>(10);
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
    }
}
