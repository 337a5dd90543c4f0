/*
 * Sets the .NET default culture for threads created afterwards and sends the same culture name to
 * the JavaScript `mmCulture.set` function. The current culture is read back from `mmCulture.get`,
 * not from .NET.
 */
using Microsoft.JSInterop;
using System.Globalization;

public class CultureService
{
    private readonly IJSRuntime _jsRuntime;

    public CultureService(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
    }

    public async Task SetCultureAsync(string cultureName)
    {
        // An unknown culture name makes the constructor throw `CultureNotFoundException`, so
        // neither .NET nor JavaScript is changed.
        var culture = new CultureInfo(cultureName);
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;

        await _jsRuntime.InvokeVoidAsync("mmCulture.set", cultureName);
    }

    public async Task<string> GetCurrentCultureAsync()
    {
        return await _jsRuntime.InvokeAsync<string>("mmCulture.get");
    }
}
