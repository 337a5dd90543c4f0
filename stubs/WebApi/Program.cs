// Stand-in for the web API server of the Blazor library: the api/* calls of the shell and the home
// page, the "notifications" SignalR hub and the sign-in's server side (a user name and a role,
// no identity server). It keeps its own data (data.json, then in memory) and serves the host app.
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Options;
using WebApi.StandIn;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Services.AddSingleton(new Store(Path.Combine(AppContext.BaseDirectory, "data.json")));
builder.Services.AddAuthentication("StandIn").AddScheme<AuthenticationSchemeOptions, TokenHandler>("StandIn", null);
builder.Services.AddAuthorization();
builder.Services.AddSignalR();

var app = builder.Build();
app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.UseAuthentication();
app.UseAuthorization();

var api = app.MapGroup("/api").RequireAuthorization();
string User(ClaimsPrincipal user) => user.Identity!.Name!;

app.MapPost("/api/account/login", (Store store, LoginRequest request) =>
    string.IsNullOrWhiteSpace(request.UserName) ? Results.BadRequest() : Results.Ok(store.SignIn(request.UserName.Trim(), request.Role)));
api.MapPost("/account/logout", (Store store, HttpContext http) =>
{
    store.Sessions.TryRemove(http.User.FindFirstValue("token")!, out _);
    return Results.Ok();
});

api.MapGet("/systeminfo", (Store store, ClaimsPrincipal user) => new
{
    config = store.Data.Config,
    user = new { userName = User(user), fullName = user.FindFirstValue("mm_fullname"), isAdmin = user.IsInRole("GROUP_ADMINISTRATORS") }
});
api.MapGet("/wakeup", (Store store, ClaimsPrincipal user) =>
{
    store.Sessions[user.FindFirstValue("token")!].LastSeen = DateTime.UtcNow;
    return Results.Json("awake");
});
api.MapGet("/menu", (Store store) => new { sectionMenuDto = store.Data.Menu });
api.MapGet("/pageinfo/{page}", (Store store, string page) =>
    store.Data.Pages.TryGetValue(page.ToUpperInvariant(), out var info) ? Results.Json(info) : Results.NotFound());
api.MapGet("/WelcomeShortcuts", (Store store) => store.Data.Shortcuts);
api.MapGet("/welcomepickup", (Store store, ClaimsPrincipal user) => store.Pickup(User(user)));
api.MapGet("/MyMetrics", (Store store, ClaimsPrincipal user) => store.Metrics(User(user), DateTime.UtcNow.Date));
api.MapGet("/homemethods", (Store store) => new { homeMethodsDtos = store.Data.Methods });

// An unknown node is answered with the JSON null (not an empty body), which the library reads as "not found".
api.MapGet("/node/{oid:int}", (Store store, int oid) => store.Node(oid));
api.MapGet("/node/guid/{type}/{key}", (Store store, string type, string key) =>
    store.Data.Nodes.FirstOrDefault(n => n.TypeKey == type && n.Key == key));
api.MapGet("/node/getidentitynodes/{identity}", (Store store, string identity) =>
    identity.Split('_').Select(o => int.TryParse(o, out var oid) ? store.Node(oid) : null).Select(n => n ?? new NodeItem()).ToList());
api.MapGet("/node/queuetask/{queue:int}/{task:int}", (Store store, int queue, int task) =>
    new[] { store.Node(queue) ?? new NodeItem(), store.Node(task) ?? new NodeItem() });
api.MapGet("/exploredatabase", (Store store) => new { nodes = store.Data.Types });

api.MapGet("/filefeature/RealTimeFeatureValue", (Store store) =>
    Results.Text(store.Data.Config.GetProperty("realTimeNotifications").GetBoolean().ToString()));
api.MapGet("/Notifications", (Store store, ClaimsPrincipal user) => new { items = store.NotificationsOf(User(user)) });
api.MapPost("/Notifications/SetReaded", (Store store, ClaimsPrincipal user, int[] oids) =>
{
    store.MarkRead(User(user), oids);
    return Results.Ok();
});
app.MapHub<NotificationsHub>("/notifications").RequireAuthorization();

// The stand-in's own control: sends a notification to a user (stored, then pushed through the hub).
app.MapPost("/standin/notify", async (Store store, IHubContext<NotificationsHub> hub, NotifyRequest request) =>
{
    var notification = store.AddNotification(request.User, request.Title, request.Path ?? "/home");
    await hub.Clients.User(request.User).SendAsync("NOTIFY", JsonSerializer.Serialize(notification, JsonSerializerOptions.Web));
    return Results.Ok(notification);
});

app.MapTasksApi();
app.MapMethodsApi();
app.MapFallbackToFile("index.html");
app.Run();

record LoginRequest(string UserName, string Role);
record NotifyRequest(string User, string Title, string Path);

class NotificationsHub : Hub { }

/// <summary>
/// Reads the sign-in token (Authorization: Bearer, or access_token for the hub) and finds its session.
/// </summary>
class TokenHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    private readonly Store _store;

    public TokenHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, Store store)
        : base(options, logger, encoder)
    {
        _store = store;
    }

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        string header = Request.Headers.Authorization;
        var token = header?.StartsWith("Bearer ") == true ? header.Substring(7) : Request.Query["access_token"].ToString();
        if (string.IsNullOrEmpty(token) || !_store.Sessions.TryGetValue(token, out var session))
            return Task.FromResult(AuthenticateResult.NoResult());
        var identity = new ClaimsIdentity(new[]
        {
            new Claim(ClaimTypes.Name, session.UserName),
            new Claim(ClaimTypes.NameIdentifier, session.UserName),
            new Claim(ClaimTypes.Role, session.Role),
            new Claim("mm_fullname", session.FullName),
            new Claim("token", token)
        }, Scheme.Name);
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme.Name)));
    }
}
