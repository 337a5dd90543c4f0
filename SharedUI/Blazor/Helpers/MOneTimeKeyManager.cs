using System.Net.Http.Json;
using Metis.WebUI.Shared.Common.Models.Security;

namespace SharedUI.Helpers
{
    /// <summary>
    /// Asks the server API for a one-time key, which the report server takes once in place of the
    /// user's sign-in (the report page puts it in the report's address).
    /// </summary>
    public class MOneTimeKeyManager
    {
        private readonly HttpClient _http;

        public MOneTimeKeyManager(HttpClient http)
        {
            _http = http;
        }

        public async Task<OneTimeKey> GetOTKAsync()
        {
            var response = await _http.PostAsync("api/onetimekey", null);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<OneTimeKey>() : new OneTimeKey();
        }
    }
}
