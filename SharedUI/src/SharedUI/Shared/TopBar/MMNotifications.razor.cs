/*
 * Shows a notification bell with a dropdown list, but only when the server reports the real-time
 * feature as on. At initialization, the feature flag is fetched first. If it is on, existing
 * notifications are loaded over HTTP, and then a SignalR hub connection adds new ones as they
 * arrive. `_notifications` is shared by the initial fetch, the hub handler and `SetReaded`, and
 * the rendered badge, list and highlights all read from it. The dropdown is opened and closed by
 * adding or removing the `show` CSS class, not by a script.
 */
using Blazored.Toast.Services;
using Metis.WebUI.Shared.Notifications;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using SharedUI.Shared.Notifications;
using System.Net.Http.Json;

namespace SharedUI.Shared.TopBar
{
    public class MMNotifications : ComponentBase
    {
        /// <summary>
        /// `_isDropdownOpen` holds the open state. `_showDropdown` and `_ariaExpanded` are the
        /// matching strings written into the markup, and every handler sets all three together.
        /// </summary>
        private bool _isDropdownOpen = false;
        private string _showDropdown = "";
        private string _ariaExpanded = "false";
        private HubConnection? _hubConnection;
        private List<NotificationDto> _notifications = new();
        /// <summary>
        /// Starts false, so nothing renders until `EnsureRealTimeFeatureIsOn` reads a true value
        /// from the server.
        /// </summary>
        private bool realTimeFeatureIsOn = false;

        [Inject]
        private IJSRuntime? js { get; set; }

        [Inject]
        private NavigationManager? NavigationManager { get; set; }

        [Inject]
        private IToastService? toastService { get; set; }

        [Inject]
        private IStringLocalizer<SharedUI.Localization.Resources>? Localizer { get; set; }

        [Inject]
        private IAccessTokenProvider? TokenProvider { get; set; }

        [Inject]
        private Helpers.MMAppState? State { get; set; }

        /// <summary>
        /// The feature check uses `HttpClient`, while the notification fetch and the mark-as-read
        /// post use `Http`.
        /// </summary>
        [Inject] public HttpClient? HttpClient { get; set; } = null;

        [Inject] public HttpClient? Http { get; set; } = null;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (realTimeFeatureIsOn)
            {
                __builder.OpenElement(0, "li");
                __builder.AddAttribute(1, "class", "dropdown nav-item");
                __builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, new Action<KeyboardEventArgs>(HandleKeyDown)));
                __builder.AddAttribute(3, "b-r8jnun1v8o");
                __builder.OpenElement(4, "button");
                __builder.AddAttribute(5, "class", "nav-link dropdown-toggle mm-custom-dropdown-button");
                __builder.AddAttribute(6, "type", "button");
                __builder.AddAttribute(7, "data-toggle", "dropdown");
                __builder.AddAttribute(8, "id", "dropdownButtonLoginInfo");
                __builder.AddAttribute(9, "aria-label", (string)((IStringLocalizer)Localizer)["Notific"]);
                __builder.AddAttribute(10, "aria-haspopup", "true");
                __builder.AddAttribute(11, "aria-expanded", _ariaExpanded);
                __builder.AddAttribute(12, "style", "border-color: transparent; background: transparent;max-height:2.5rem;");
                __builder.AddAttribute(13, "role", "button");
                __builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(ToggleDropdown)));
                __builder.AddAttribute(15, "b-r8jnun1v8o");
                __builder.AddMarkupContent(16, "<i class=\"fa fa-bell\" b-r8jnun1v8o></i>\r\n\r\n            ");
                __builder.OpenElement(17, "span");
                __builder.AddAttribute(18, "class", "label label-danger");
                __builder.AddAttribute(19, "b-r8jnun1v8o");
                // The badge counts every item in the list, whether read or not, because
                // `SetReaded` only marks items and never removes them.
                __builder.AddContent(20, _notifications.Count());
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(21, "\r\n\r\n\r\n        ");
                __builder.OpenElement(22, "div");
                // `_showDropdown` is either empty or `show`, so toggling changes only this class
                // to reveal or hide the menu.
                __builder.AddAttribute(23, "class", "dropdown-menu dropdown-menu-lg dropdown-menu-right notifications-drop-down " + _showDropdown);
                __builder.AddAttribute(24, "role", "list");
                __builder.AddAttribute(25, "b-r8jnun1v8o");
                __builder.OpenElement(26, "a");
                __builder.AddAttribute(27, "role", "listitem");
                __builder.AddAttribute(28, "class", "nav-link dropdown-item d-flex justify-content-between align-items-center");
                __builder.AddAttribute(29, "b-r8jnun1v8o");
                __builder.AddMarkupContent(30, "<span style=\"font-size: 1rem; font-weight:600\" b-r8jnun1v8o>Notifications</span>\r\n\r\n                ");
                __builder.OpenElement(31, "i");
                __builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(ToggleDropdown)));
                __builder.AddAttribute(33, "class", "fa-solid fa-xmark");
                __builder.AddAttribute(34, "style", "cursor:pointer");
                __builder.AddAttribute(35, "b-r8jnun1v8o");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(36, "\r\n\r\n            <div class=\"dropdown-divider\" b-r8jnun1v8o></div>");
                foreach (NotificationDto item in _notifications)
                {
                    __builder.OpenElement(37, "a");
                    __builder.AddAttribute(38, "href", item.Path);
                    __builder.AddAttribute(39, "role", "listitem");
                    // Unread items get the `green-highlighted` class. Once `SetReaded` marks an
                    // item as read, the prefix becomes empty on the next render.
                    __builder.AddAttribute(40, "class", (item.IsRead ? "" : "green-highlighted") + " nav-link dropdown-item d-flex justify-content-between align-items-center\t");
                    __builder.AddAttribute(41, "style");
                    __builder.AddAttribute(42, "b-r8jnun1v8o");
                    __builder.OpenElement(43, "span");
                    __builder.AddAttribute(44, "data-oid", item.Oid);
                    __builder.AddAttribute(45, "b-r8jnun1v8o");
                    __builder.AddContent(46, GetMax20LenghtString(item.Title));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(47, "\r\n\r\n                    ");
                    __builder.OpenElement(48, "i");
                    __builder.AddAttribute(49, "class", "fa-solid fa-trash");
                    __builder.AddAttribute(50, "title", "Delete");
                    __builder.AddAttribute(51, "data-oid", item.Oid);
                    // Each loop iteration captures its own `item`, so every trash icon posts the
                    // `Oid` of its own row.
                    __builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => SetReaded(item.Oid))));
                    __builder.AddAttribute(53, "b-r8jnun1v8o");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(54, "<div class=\"dropdown-divider\" b-r8jnun1v8o></div>");
                }
                __builder.AddMarkupContent(55, "<a href role=\"listitem\" class=\"nav-link dropdown-item; d-flex justify-content-center align-items-center\" style=\"height: 50px; text-decoration: none;\" b-r8jnun1v8o><span style=\"cursor:pointer; text-decoration:underline\" b-r8jnun1v8o>Clear all</span></a>");
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        /// <summary>
        /// The order matters: the feature flag gates everything, and the fetch runs before the hub
        /// connects. If the token request or hub start throws, the message is logged and the
        /// already fetched notifications remain.
        /// </summary>
        protected override  async void OnInitialized()
        {
            try
            {
                // Errors inside the feature check are caught there, so a failure simply leaves the
                // feature off.
                await EnsureRealTimeFeatureIsOn();
                if (realTimeFeatureIsOn)
                {
                    await FetchNotifications();
                    _hubConnection = await HubSubscription(NavigationManager, TokenProvider);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private async Task EnsureRealTimeFeatureIsOn()
        {
            try
            {
                // The body must parse as a .NET boolean: `true` or `True` turns the feature on. A
                // JSON-quoted `"true"` or any other text fails `TryParse` and leaves the flag
                // unchanged.
                HttpResponseMessage response = await HttpClient.GetAsync("api/filefeature/RealTimeFeatureValue");
                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    if (bool.TryParse(result, out bool isOn))
                    {
                        realTimeFeatureIsOn = isOn;
                    }
                }
                else
                {
                    Console.WriteLine($"Error: {response.StatusCode}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }    
        }

        private async Task FetchNotifications()
        {
            // Exceptions from this request are not caught here; they reach `OnInitialized`'s
            // catch, which then skips the hub subscription.
            NotificationsVM? res = await Http.GetFromJsonAsync<NotificationsVM>("/api/Notifications");
            if(res != null && res.Items != null)
            {
                // Items are appended to whatever the list already holds. A null response or a null
                // `Items` collection adds nothing.
                foreach(NotificationDto item in res.Items)
                {
                    _notifications.Add(item);
                }
            }
            // The render is requested explicitly because this runs inside `OnInitialized` after
            // the initial render, once the feature flag may have just turned on.
            StateHasChanged();
        }


        private void ToggleDropdown()
        {
            // For example, closed becomes open and sets `show` and `true`; a second call restores
            // the empty class and `false`.
            _isDropdownOpen = !_isDropdownOpen;
            if (_isDropdownOpen)
            {
                _showDropdown = "show";
                _ariaExpanded = "true";
            }
            else
            {
                _showDropdown = "";
                _ariaExpanded = "false";
            }
        }

        /// <summary>
        /// Escape closes the menu whatever its current state, then asks the page script to move
        /// focus back to the toggle button.
        /// </summary>
        private void HandleKeyDown(KeyboardEventArgs e)
        {
            // Check if the Escape key is pressed
            if (e.Key == "Escape")
            {
                _isDropdownOpen = false;
                _showDropdown = "";
                _ariaExpanded = "false";

                // Call the JavaScript function to set focus to the toggle button
                js.InvokeVoidAsync("setFocusToToggleButton");
            }
        }

        /// <summary>
        /// Builds the connection to the `notifications` path, resolved against the app's base URI.
        /// It authenticates with a token requested once up front. The connection is started before
        /// being returned, so a start failure throws to the caller.
        /// </summary>
        protected async Task<HubConnection> HubSubscription(
            NavigationManager navigationManager,
            IAccessTokenProvider TokenProvider)
        {
            Uri uri = navigationManager.ToAbsoluteUri("notifications");
            AccessTokenResult tokenResult = await TokenProvider.RequestAccessToken();
            if (!tokenResult.TryGetToken(out var token))
            {
                // Without a token the connection is never built, and `OnInitialized` catches and
                // logs this message.
                throw new Exception("Could not get token for HubConnection");
            }
            var hubConnection = new HubConnectionBuilder()
                    .WithUrl(
                        uri,
                        options =>
                        {
                            // The callback returns the token captured above, so automatic
                            // reconnects send that same value.
                            options.AccessTokenProvider = () => Task.FromResult<string?>(token.Value);
                        })
                    .WithAutomaticReconnect()
                    .Build();
            // Each `NOTIFY` message is a JSON string deserialized into a `NotificationDto`. A
            // message whose `Oid` is already listed is ignored, which also blocks repeats of items
            // loaded by the initial fetch.
            hubConnection.On<string>("NOTIFY", async notification =>
            {
                NotificationDto? notif = JsonConvert.DeserializeObject<NotificationDto>(notification);
                if (notif is not null)
                {
                    NotificationDto? res = _notifications.FirstOrDefault(n => n.Oid == notif.Oid);
                    if (res == null)
                    {
                        _notifications.Add(notif);
                        toastService.ShowWarning($"You got a notification: " + notif.Title);
                        // After the append, the list is replaced by a copy sorted by descending
                        // `Oid`. For example, existing items with `Oid` 7 and 3 plus a new 5 give
                        // the order 7, 5, 3.
                        _notifications = _notifications.OrderByDescending(x => x.Oid).ToList();
                        StateHasChanged();
                    }
                }
            });

            await hubConnection.StartAsync();
            return hubConnection;
        }

        private string GetMax20LenghtString(string str)
        {
            // A 25-character title returns its first 20 characters plus `...`, 23 characters in
            // all. A title of exactly 20 characters is returned unchanged.
            if(str.Length > 20)
            {
                return str.Substring(0,20) + "...";
            }
            else
            {
                return str;
            }
        }

        private async Task SetReaded(int nodeOid)
        {

            // The endpoint takes an array, and here it gets a single-element array holding the
            // clicked `Oid`.
            HttpResponseMessage res = await Http.PostAsJsonAsync<int[]>("/api/Notifications/SetReaded", new int[] { nodeOid });
            if (res.IsSuccessStatusCode)
            {
                // The item is only flagged as read, not removed, so it stays in the list and in
                // the badge count. If the post fails, nothing local changes.
                NotificationDto? res2 = _notifications.FirstOrDefault(n => n.Oid == nodeOid);
                if(res2 != null)
                {
                    res2.IsRead = true;
                }
                StateHasChanged();
            }
        }

    }
}
