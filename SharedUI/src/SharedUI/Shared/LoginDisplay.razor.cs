/*
 * Switches between a user panel and a login link, with AuthorizeView choosing one of two render
 * fragments from the current authentication state. The authorized branch shows a rounded, elevated
 * profile image that links to the profile route.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Blazor.AdminLte;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Authorization;
using Metis.Domain.Common.Identity;

namespace SharedUI.Shared
{
    public class LoginDisplay : ComponentBase
    {
        [Inject] NavigationManager Navigation { get; set; }


        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<AuthorizeView>(0);
            // Each fragment receives the AuthenticationState as its context.
            __builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => __builder2 =>
            {
                __builder2.OpenComponent<SideBarUserPanel>(2);
                __builder2.AddAttribute(3, "ImageEffect", ImageEffect.Rounded);
                __builder2.AddAttribute(4, "Link", "authentication/profile");
                __builder2.AddAttribute(5, "Elevation", Elevation.Z3);
                __builder2.AddAttribute(6, "UserImage", "_content/SharedUI/dist/img/userprofile.jpg");
                // Display text comes from the mm_fullname claim lookup, with the identity's Name
                // as the second argument; null-conditional access makes a missing Identity yield
                // null.
                __builder2.AddAttribute(7, "ChildContent", (RenderFragment)(__builder3 => { __builder3.AddContent(8, context.User.Identity?.GetClaimValue<string>("mm_fullname", context.User.Identity?.Name)); }));
                __builder2.CloseComponent();
            }));
            __builder.AddAttribute(9, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => __builder2 =>
            {
                __builder2.AddMarkupContent(10, "<a href=\"authentication/login\">Log in</a>");
            }));
            __builder.CloseComponent();
        }

        private void BeginLogOut()
        {
            // NavigateToLogout marks this navigation as a requested sign-out before going to the
            // logout route.
            Navigation.NavigateToLogout("authentication/logout");
        }
    }
}
