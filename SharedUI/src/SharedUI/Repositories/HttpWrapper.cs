/*
 * Sends GET requests through a named HttpClient from the factory and wraps each outcome in a
 * ResponseHttpWrapper holding the value, an error flag and the raw response. A successful response
 * body is read as a string and deserialized from JSON into T. Any other outcome, or a
 * deserialization exception, yields default(T) with the error flag set.
 */
using Metis.Domain.DTOs;
using Microsoft.AspNetCore.Components;
using SharedUI.RazorEntityTableGenerator.ReusableGenericComponents;
using SharedUI.Toast;
using System.Text.Json;


namespace SharedUI.Repositories {
    public class HttpWrapper : IHttpWrapper {
        private readonly HttpClient _httpClient;

        public HttpWrapper(IHttpClientFactory httpFactory)
        {
            // The client is created once per wrapper instance, so base address and handlers come
            // from the named client's registration.
            _httpClient = httpFactory.CreateClient("Metis.WebUI.ServerAPI");
        }

        private JsonSerializerOptions JsonSerializerOptionsDefault {
            get {
                // A new options object is built on every access; case-insensitive matching lets
                // camelCase JSON fill PascalCase properties.
                return new JsonSerializerOptions() { PropertyNameCaseInsensitive = true };
            }
        }


        private async Task<T?> DeserializarResponse<T>(HttpResponseMessage httpResponseMessage, JsonSerializerOptions jsonSerializerOptions)
        {
            var respuestaStr = await httpResponseMessage.Content.ReadAsStringAsync();
            // A JsonException here is not caught in this method; Get catches it and turns it into
            // an error result.
            return JsonSerializer.Deserialize<T>(respuestaStr, jsonSerializerOptions);
        }



        public async Task<ResponseHttpWrapper<T>> Get<T>(string url)
        {
            // This call sits outside the try, so exceptions thrown while sending the request reach
            // the caller.
            var responseHtml = await _httpClient.GetAsync(url);
            try {
                if (responseHtml != null) {
                    if (responseHtml.IsSuccessStatusCode) {
                        var response = await DeserializarResponse<T>(responseHtml, JsonSerializerOptionsDefault);
                        return new ResponseHttpWrapper<T>(response, false, responseHtml);
                    }
                    // For a non-success status the response is still returned, so callers can read
                    // its status code and body.
                    return new ResponseHttpWrapper<T>(default, true, responseHtml);
                }
                return new ResponseHttpWrapper<T>(default, true, responseHtml);
            } catch (Exception) {
                return new ResponseHttpWrapper<T>(default, true, responseHtml);
            }
        }


    }
}
