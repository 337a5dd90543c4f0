/*
 * Base component that builds breadcrumbs for pages and copies the results into the shared
 * MMAppState. Each Build method first checks that the user is authenticated. It then creates an
 * MBreadcrumBuilder on first use and hands it the state, runs one builder method, and calls
 * FillState. FillState copies the breadcrumb, context, queue, section and step data into State, or
 * navigates to /notfound when no breadcrumb was produced. The component rerenders on ChangeState,
 * subscribing on initialization and unsubscribing in Dispose.
 */
using Blazored.LocalStorage;
using Metis.WebUI.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using SharedUI.Authorization;
using SharedUI.Helpers;
using System.Net.Http;

namespace SharedUI.Shared.Common.Utilities
{
    public partial class MPageManager : ComponentBase, IDisposable
    {
        [Inject]
        AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        [Inject]
        NavigationManager NavigationManager { get; set; }

        [Inject]
        HttpClient HttpClient { get; set; }

        [Inject]
        MMAppState State { get; set; }

        protected MBreadcrumBuilder BBuilder { get; set; }

        protected override async Task OnInitializedAsync()
        {
            State.ChangeState += StateHasChanged;
        }

        public void Dispose()
        {
            State.ChangeState -= StateHasChanged;
        }
        protected virtual async Task VerifyAuthentication()
        {
            // Unauthenticated users go to /notfound without a full page reload, and authenticated
            // users stay where they are.
            if (!await IsAuthorized())
            {
                NavigationManager.NavigateTo("/notfound", forceLoad: false);
            }
        }
        private async Task<bool> IsAuthorized()
        {
            var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();

            // Checks authentication only, not roles.
            return authState.User.Identity.IsAuthenticated;
        }
        private async Task<bool> IsAdminUser()
        {
            var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();

            // True when the user has a role claim whose value is exactly GROUP_ADMINISTRATORS. The
            // comparison is ordinal and case-sensitive.
            return authState.User.HasClaim(c => c.Type == System.Security.Claims.ClaimTypes.Role && c.Value == "GROUP_ADMINISTRATORS");
        }
        protected virtual async Task BuildBreadcrumb()
        {
            // When the user is not authenticated, nothing is built and State is left untouched.
            if (await IsAuthorized())
            {
                await InitBreadcrumIfApply();

                await BBuilder.BuildSectionBreadcrum();
                FillState();
            }
        }
        public virtual async Task BuildConcreteBreadcrum()
        {
            if (await IsAuthorized())
            {
                await InitBreadcrumIfApply();
                await BBuilder.BuildBreadcrum();
                FillState();
                // Only this variant calls State.StateChanged itself; the other Build methods leave
                // State updated without that call.
                State.StateChanged();
            }
        }
        public async Task BuildSectionBreadcrum()
        {
            if (await IsAuthorized())
            {
                await InitBreadcrumIfApply();

                await BBuilder.BuildSectionBreadcrum();
                FillState();
            }
        }
        public async Task BuildExplorerTypesSimpleBreadcrum()
        {
            if (await IsAuthorized())
            {
                await InitBreadcrumIfApply();

                await BBuilder.BuildExplorerTypesSimpleBreadcrum();
                FillState();
            }
        }
        public async Task BuildWFBreadcrum(string wfKey, string wfStepKey, string wfRuleKey)
        {
            if (await IsAuthorized())
            {
                await InitBreadcrumIfApply();

                // The three keys are passed unchanged to the builder.
                await BBuilder.BuildWFInfoBreadcrum(wfKey, wfStepKey, wfRuleKey);
                FillState();
            }
        }
        public async Task BuildSearchCategoryBreadcrum()
        {
            if (await IsAuthorized())
            {
                await InitBreadcrumIfApply();

                await BBuilder.BuildSearchCategoryBreadcrum();
                FillState();
            }
        }
        private async Task InitBreadcrumIfApply()
        {
            // The builder is created once and reused across calls. SetState still runs on every
            // call, so the builder always receives the injected state.
            if (BBuilder == null)
            {
                BBuilder = new MBreadcrumBuilder(HttpClient, NavigationManager);
            }
            BBuilder.SetState(State);
        }
        private void FillState()
        {
            // Must run after a builder method. A null Breadcrumb means the page could not be
            // resolved, and nothing is copied.
            if (BBuilder.Breadcrumb == null)
            {
                NavigationManager.NavigateTo("/notfound", forceLoad: false);
            }
            else
            {
                State.Breadcrumb = BBuilder.Breadcrumb;
                // State.CurrentContext must be non-null, since it is written field by field rather
                // than replaced.
                State.CurrentContext.SectionKey = BBuilder.SectionKey;
                State.CurrentContext.XPath = BBuilder.ContextXPath;
                State.CurrentContext.Identity = BBuilder.Identity;
                State.StepKey = BBuilder?.StepKey;
                State.TargetQueueKey = BBuilder?.TargetQueueKey;
                State.QueueOid = BBuilder.QueueOid;
                // When the builder has no Sections, State.Sections becomes null.
                State.Sections = BBuilder.Sections?.SectionMenuDto;
                State.CurrentProcessName = BBuilder.ProcessName;
                State.CurrentStepName = BBuilder.StepName;
                State.CurrentNode = BBuilder.Breadcrumb.CurrentNode;
                State.SetSectionSelected(BBuilder.CurrentSection);
            }

        }
    }
}
