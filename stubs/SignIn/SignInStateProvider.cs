// Stand-in for the sign-in service (no identity server): the signed-in user is a user name and a
// role; the web API stand-in hands out the token that the API calls and the hub carry.
using System.Net.Http.Json;
using System.Security.Claims;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace SignIn
{
    public class SignInStateProvider : AuthenticationStateProvider, IAccessTokenProvider
    {
        private const string StorageKey = "standin.signin";
        private readonly IJSRuntime _js;
        private readonly NavigationManager _navigation;
        private readonly HttpClient _http;

        public SignInStateProvider(IJSRuntime js, NavigationManager navigation)
        {
            _js = js;
            _navigation = navigation;
            _http = new HttpClient { BaseAddress = new Uri(navigation.BaseUri) };
        }

        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            var session = await ReadSession();
            if (session == null)
                return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
            var identity = new ClaimsIdentity(new[]
            {
                new Claim(ClaimTypes.Name, session.UserName),
                new Claim("mm_fullname", session.FullName ?? session.UserName),
                new Claim(ClaimTypes.Role, session.Role ?? "")
            }, "StandIn", ClaimTypes.Name, ClaimTypes.Role);
            return new AuthenticationState(new ClaimsPrincipal(identity));
        }

        /// <summary>Signs in at the web API stand-in; false when it refuses.</summary>
        public async Task<bool> SignInAsync(string userName, string role)
        {
            var response = await _http.PostAsJsonAsync("api/account/login", new SignInSession { UserName = userName, Role = role });
            if (!response.IsSuccessStatusCode) return false;
            var session = await response.Content.ReadFromJsonAsync<SignInSession>();
            await _js.InvokeVoidAsync("localStorage.setItem", StorageKey, System.Text.Json.JsonSerializer.Serialize(session));
            NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
            return true;
        }

        public async Task SignOutAsync()
        {
            // The browser forgets the token first, so no call goes out with a token the server has dropped.
            var session = await ReadSession();
            await _js.InvokeVoidAsync("localStorage.removeItem", StorageKey);
            NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
            if (session != null)
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, "api/account/logout");
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", session.Token);
                await _http.SendAsync(request);
            }
        }

        public ValueTask<AccessTokenResult> RequestAccessToken() => RequestAccessToken(new AccessTokenRequestOptions());

        public async ValueTask<AccessTokenResult> RequestAccessToken(AccessTokenRequestOptions options)
        {
            var session = await ReadSession();
            if (session == null)
                return new AccessTokenResult(AccessTokenResultStatus.RequiresRedirect, null, "authentication/login",
                    new InteractiveRequestOptions { Interaction = InteractionType.GetToken, ReturnUrl = _navigation.Uri });
            return new AccessTokenResult(AccessTokenResultStatus.Success,
                new AccessToken { Value = session.Token, Expires = DateTimeOffset.MaxValue, GrantedScopes = Array.Empty<string>() }, null, null);
        }

        private async Task<SignInSession> ReadSession()
        {
            var json = await _js.InvokeAsync<string>("localStorage.getItem", StorageKey);
            return string.IsNullOrEmpty(json) ? null : System.Text.Json.JsonSerializer.Deserialize<SignInSession>(json);
        }
    }

    public class SignInSession
    {
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string Role { get; set; }
        public string Token { get; set; }
    }

    public static class SignInServiceCollectionExtensions
    {
        /// <summary>Registers the stand-in as the app's authentication state and token provider.</summary>
        public static IServiceCollection AddStandInSignIn(this IServiceCollection services)
        {
            services.AddAuthorizationCore();
            services.AddScoped<SignInStateProvider>();
            services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<SignInStateProvider>());
            services.AddScoped<IAccessTokenProvider>(sp => sp.GetRequiredService<SignInStateProvider>());
            services.AddScoped<BaseAddressAuthorizationMessageHandler>();
            return services;
        }
    }
}
