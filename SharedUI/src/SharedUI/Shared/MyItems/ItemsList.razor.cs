/*
 * Loads one page of items from the server for the criteria object the parent passes in, and keeps
 * that object's paging, loading and flag fields in step with each request. OnParametersSetAsync
 * fetches when the requested page differs from the last loaded one, or when NewFilter or NewOrder
 * is raised. GetItems uses LoadingFlag to refuse overlapping requests and sends the whole criteria
 * as JSON. It clears every flag after the request, in the finally block if the request threw.
 * Selecting an item, directly or with the Enter key, stores it in shared state and navigates to
 * its page.
 */
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Metis.WebUI.Shared.Nodes;
using System.Net.Http.Json;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Components.Web;
using SharedUI.Localization;
using SharedUI.Helpers;
using Microsoft.Extensions.Localization;
using Blazor.AdminLte.StatusAlert;
using Metis.WebUI.Shared.MyItems;

namespace SharedUI.Shared.MyItems
{
    public partial class ItemsList
    {
        /// <summary>
        /// Null until the first load, and set back to null by a new filter before the refetch.
        /// </summary>
        public List<MNodeDto> Items;
        private IDictionary<string, object> _additionalParameters;

        [Inject] public HttpClient Http { get; set; }
        [Inject] private MMAppState State { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        public MyItemsVM Nodes { get; set; } = new();
        /// <summary>
        /// Page last loaded; it starts at 0, so the first parameter pass after OnInitializedAsync
        /// sets page 1 always finds a difference and fetches.
        /// </summary>
        private int CurrentPage { get; set; } = 0;
        public bool _showInitialAlert = false;

        [Parameter, EditorRequired]
        public NodesCriteriaDto ItemsCriteria { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // Any page the parent set is overwritten, so the list always opens on page 1.
            ItemsCriteria.Page = 1;
            State.StateChanged();
        }

        protected async override Task OnParametersSetAsync()
        {
            // Example: with page 2 loaded, CurrentPage is 2; the pager setting Page to 3 makes
            // them differ and fetches, while a new filter on page 2 goes through the else branch.
            if (CurrentPage != ItemsCriteria.Page)
            {
                await GetItems();
            }
            else if (ItemsCriteria.NewFilter || ItemsCriteria.NewOrder)
            {
                // Only a new filter drops the shown items; a new order keeps them until the
                // reordered page arrives.
                if (ItemsCriteria.NewFilter)
                    Items = null;

                await GetItems();
            }
        }

        private async Task GetItems()
        {
            // The flag lives on the shared criteria object, so a parameter pass during a running
            // request does not start a second one.
            if (!ItemsCriteria.LoadingFlag)
            {
                try
                {
                    ItemsCriteria.LoadingFlag = true;
                    ItemsCriteria.isLoadingSearch = true;
                    ItemsCriteria.isSearchButtonDisabled = true;
                    ItemsCriteria.Processing = true;

                    // Publishing the raised flags before the request lets subscribers show loading
                    // and disable search; the whole criteria, flags included, is then sent as
                    // escaped JSON.
                    State.StateChanged();

                    (Nodes) = await Http.GetFromJsonAsync<MyItemsVM>("api/myitems/getmyitems?" +
                        $"criteria={Uri.EscapeDataString(JsonConvert.SerializeObject(ItemsCriteria))}");

                    Items = Nodes.Items;

                    // Recording the loaded page stops OnParametersSetAsync from fetching the same
                    // page again.
                    CurrentPage = ItemsCriteria.Page;
                    ItemsCriteria.CurrentPageItems = Items.Count;
                    ItemsCriteria.TotalItems = Nodes.TotalItems;

                    // With LoadingFlag cleared here, the finally block skips its reset after a
                    // successful load.
                    ItemsCriteria.NewFilter = false;
                    ItemsCriteria.NewOrder = false;
                    ItemsCriteria.LoadingFlag = false;
                    ItemsCriteria.isLoadingSearch = false;
                    ItemsCriteria.isSearchButtonDisabled = false;
                    ItemsCriteria.Processing = false;


                    State.StateChanged();

                    // Reached only after a successful load.
                    _showInitialAlert = true;


                }
                catch (AccessTokenNotAvailableException exception)
                {
                    // Redirect sends the user to sign in; the finally block still clears the
                    // flags.
                    exception.Redirect();
                }
                finally
                {
                    // LoadingFlag still being true means the try block threw before its own reset.
                    if (ItemsCriteria.LoadingFlag)
                    {
                        // A failed fetch counts as done for this page, filter and order, so the
                        // state change below does not start it again at once.
                        CurrentPage = ItemsCriteria.Page;
                        ItemsCriteria.NewFilter = false;
                        ItemsCriteria.NewOrder = false;
                        ItemsCriteria.LoadingFlag = false;
                        ItemsCriteria.isLoadingSearch = false;
                        ItemsCriteria.isSearchButtonDisabled = false;
                        ItemsCriteria.Processing = false;
                        State.StateChanged();
                    }
                }
            }
        }

        private void SelectNode(MNodeDto node)
        {
            State?.SetCurrentNode(node);
            // Navigates within the app to the item's route keyed by Oid, with no forced reload and
            // a new history entry.
            Navigation.NavigateTo($"/myitems/{node.Oid}", false, false);
        }

        public void Enter(KeyboardEventArgs e, MNodeDto node)
        {
            // Both the main Enter key and the keypad Enter key select the item.
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                SelectNode(node);
            }
        }
    }
}
