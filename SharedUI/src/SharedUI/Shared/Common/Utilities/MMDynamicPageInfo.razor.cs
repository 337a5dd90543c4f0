/*
 * Fills the page-info model supplied by the parent with the current page's address relative to the
 * app's base URI, and marks it as not a section. This runs every time parameters are set.
 */
using Microsoft.AspNetCore.Components;
using SharedUI.Helpers;
using System.Net.Http.Json;
using DtoU = Metis.WebUI.Shared.Common.Models;

namespace SharedUI.Shared.Common.Utilities
{
    public partial class MMDynamicPageInfo : ComponentBase
    {
        [Inject]
        NavigationManager NavigationManager { get; set; }
        [Parameter]
        public DtoU.InfoPageVm PageInfo { get; set; } = new DtoU.InfoPageVm();
        [Inject]
        HttpClient HttpClient { get; set; } = null;
        [Inject]
        MMAppState State { get; set; }

        protected override void OnParametersSet()
        {
            SetContext();
        }

        private void SetContext()
        {
            // A page at the base URI plus "docs/1" gives Url "docs/1".
            PageInfo.Url = NavigationManager?.ToBaseRelativePath(NavigationManager.Uri);
            PageInfo.IsSection = false;

            if (State != null)
            {
            }

        }
    }
}
