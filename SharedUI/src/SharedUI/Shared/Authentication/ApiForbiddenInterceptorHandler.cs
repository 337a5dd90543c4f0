/*
 * Sits in an HttpClient handler chain and checks each response for 403 Forbidden. When one arrives
 * while the current user is signed in, it sends the browser to the logout route, but still returns
 * the response unchanged so the caller handles it as usual.
 */
using System.Net;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace SharedUI.Shared.Authentication;

public class ApiForbiddenInterceptorHandler : DelegatingHandler
{
    private readonly NavigationManager _navigationManager;
    private readonly AuthenticationStateProvider _authenticationStateProvider;

    public ApiForbiddenInterceptorHandler(NavigationManager navigationManager,
        AuthenticationStateProvider authenticationStateProvider)
    {
        _navigationManager = navigationManager;
        _authenticationStateProvider = authenticationStateProvider;
    }

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        var response = await base.SendAsync(request, cancellationToken);

        // Only 403 is acted on; 401 and every other status pass straight through.
        if (response.StatusCode == HttpStatusCode.Forbidden)
        {
            AuthenticationState autState = await _authenticationStateProvider.GetAuthenticationStateAsync();
            // A signed-out user who gets a 403 is not redirected, since there is no session to
            // end.
            if (autState?.User.Identity?.IsAuthenticated == true)
            {
                _navigationManager.NavigateToLogout("authentication/logout", "");
            }
        }

        return response;
    }
}
