using Blazor.AdminLte;
using Blazored.LocalStorage;
using Blazored.Toast;
using BlazorHost;
using Metis.WebUI.Shared.Services.Sanitizers;
using Metis.WebUI.Shared.Workers;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using SharedUI.Helpers;
using SharedUI.Repositories;
using SharedUI.Shared.Authentication;
using SignIn;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

// The server API: the host's own origin; each call carries the signed-in user's token.
builder.Services.AddTransient<ApiForbiddenInterceptorHandler>();
builder.Services.AddHttpClient("Metis.WebUI.ServerAPI", client => client.BaseAddress = new Uri(builder.HostEnvironment.BaseAddress))
    .AddHttpMessageHandler<BaseAddressAuthorizationMessageHandler>()
    .AddHttpMessageHandler<ApiForbiddenInterceptorHandler>();
builder.Services.AddScoped(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient("Metis.WebUI.ServerAPI"));
builder.Services.AddScoped<IHttpWrapper, HttpWrapper>();

builder.Services.AddStandInSignIn();
builder.Services.AddLocalization();
builder.Services.AddBlazoredToast();
builder.Services.AddBlazoredLocalStorage();
builder.Services.AddScoped<ILayoutManager, LayoutManager>();
builder.Services.AddScoped<NavBarLeftInjectableMenu>();
builder.Services.AddScoped<MMAppState>();
builder.Services.AddScoped<SharedUI.Shared.MLocalStorage>();
builder.Services.AddScoped<CultureService>();
builder.Services.AddScoped<HtmlSanitizerService>();
var session = builder.Configuration.GetSection("Session");
builder.Services.AddScoped<ISessionWorker>(_ => new SessionWorker(
    TimeSpan.FromMinutes(session.GetValue("IdleMinutes", 20.0)),
    TimeSpan.FromMinutes(session.GetValue("WarningMinutes", 2.0)),
    TimeSpan.FromMinutes(session.GetValue("RefreshMinutes", 5.0))));

var host = builder.Build();

// The language chosen in the top bar's settings (kept by the browser), else the first offered.
var cultureService = host.Services.GetRequiredService<CultureService>();
var culture = await cultureService.GetCurrentCultureAsync();
await cultureService.SetCultureAsync(string.IsNullOrEmpty(culture) ? "en-CA" : culture);

await host.RunAsync();
