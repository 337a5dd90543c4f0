/*
 * Renders a logout link in the nav bar through AuthorizeView, so only authenticated users see it;
 * anonymous users get an empty fragment. The link does not sign out by itself: its Bootstrap data
 * attributes open the element with id mm-logout-modal. The two private methods keep a confirmation
 * flag in step with the shared MMAppState and start the logout navigation.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;

namespace SharedUI.Shared.Authentication
{
    public class NavBarLogout : ComponentBase
    {
        [Inject]
        private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; }
        [Inject]
        private IJSRuntime js { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// When null, a default Font Awesome exit icon is rendered; any other value becomes the
        /// class attribute of the icon element.
        /// </summary>
        [Parameter]
        public string Icon { get; set; } = null;

        [Inject]
        private MMAppState State { get; set; }

        private bool modalVisible = false;

        /// <summary>
        /// Flips the shared State flag and the local flag together, so they stay equal only if they
        /// start equal; modalVisible begins false.
        /// </summary>
        private void ShowHideConfirmation()
        {
            State.ShorLogOutModal = !State.ShorLogOutModal;
            modalVisible = !modalVisible;
        }

        /// <summary>
        /// Clears the local flag before navigating to the logout route with an empty return URL.
        /// </summary>
        private void BeginLogOut()
        {
            modalVisible = false;
            NavigationManager.NavigateToLogout("authentication/logout", "");
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedBuilder =>
            {
                authorizedBuilder.OpenElement(2, "a");
                authorizedBuilder.AddAttribute(3, "class", "nav-link dropdown-item");
                authorizedBuilder.AddAttribute(4, "href", "#");
                authorizedBuilder.AddAttribute(5, "data-bs-toggle", "modal");
                authorizedBuilder.AddAttribute(6, "data-bs-target", "#mm-logout-modal");
                authorizedBuilder.AddAttribute(7, "aria-label", (string)Localizer["Logoff"]);
                authorizedBuilder.AddAttribute(8, "role", "listitem");
                // The two branches use different sequence numbers (9–10 and 11), so the renderer's
                // diff can tell the custom icon from the default markup when Icon changes.
                if (Icon != null)
                {
                    authorizedBuilder.OpenElement(9, "i");
                    authorizedBuilder.AddAttribute(10, "class", Icon);
                    authorizedBuilder.CloseElement();
                }
                else
                {
                    authorizedBuilder.AddMarkupContent(11, "<i class=\"fa-solid fa-right-from-bracket\"></i>");
                }
                authorizedBuilder.OpenElement(12, "span");
                authorizedBuilder.AddContent(13, "\u00A0");
                authorizedBuilder.AddContent(14, (string)Localizer["Logoff"]);
                authorizedBuilder.CloseElement();
                authorizedBuilder.CloseElement();
            }));
            builder.AddAttribute(15, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorizedBuilder =>
            {
            }));
            builder.CloseComponent();
        }
    }
}
