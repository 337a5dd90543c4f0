/*
 * Code-behind that fills Model from the api/Welcome endpoint once, when the component first
 * initializes. If no access token can be obtained, the user is sent to the redirect target carried
 * by the exception and Model keeps its empty default.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Metis.WebUI.Shared.Welcome;
using System.Net.Http.Json;

namespace SharedUI.Shared.Welcome
{
    public partial class WelcomeInfo : ComponentBase
    {
        [Inject]
        public HttpClient Http { get; set; } = null!;
        public WelcomeSystemInfoVM Model { get; set; } = new WelcomeSystemInfoVM();
        protected override async Task OnInitializedAsync()
        {
            try
            {
                Model = await Http.GetFromJsonAsync<WelcomeSystemInfoVM>("api/Welcome");
            }
            catch (AccessTokenNotAvailableException exception)
            {
                exception.Redirect();
            }
        }
    }
}
