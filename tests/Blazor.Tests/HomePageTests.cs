using Blazor.AdminLte;
using Bunit;
using Metis.WebUI.Shared.Workers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Helpers;
using SharedUI.Repositories;
using SharedUI.Shared;

namespace Blazor.Tests
{
    /// <summary>
    /// The shell and the home page, with the services the host registers, against a fake server API.
    /// </summary>
    public class HomePageTests : BunitContext
    {
        private readonly FakeApi _api = FakeApi.Repository();

        public HomePageTests()
        {
            JSInterop.Mode = JSRuntimeMode.Loose;
            AddAuthorization().SetAuthorized("jdoe");
            _api.Replies["api/pageinfo/HOME"] = "{\"title\":\"Welcome\",\"description\":\"Your work at a glance\",\"sectionKey\":\"HOME\"}";
            _api.Replies["api/WelcomeShortcuts"] = "[{\"title\":\"My Tasks\",\"description\":\"Tasks waiting for you\",\"uri\":\"/mytasks\"}]";
            _api.Replies["api/welcomepickup"] = "{\"homePickupDtos\":[{\"oid\":101,\"name\":\"Dossier Alpha\",\"typeName\":\"Project\",\"uriPath\":\"/mytasks/10/101\"}]}";
            _api.Replies["api/MyMetrics"] = "{\"myTasksCount\":4,\"ageOfMyTasksAverage\":86.8,\"oldestMyTaskDays\":152,\"monthsList\":[{\"year\":2026,\"month\":\"November\",\"shortMonthName\":\"Nov\",\"days\":41}]}";
            _api.Replies["api/homemethods"] = "{\"homeMethodsDtos\":[]}";
            _api.Replies["api/systeminfo"] = "{\"config\":{\"alias\":\"Stand-in system\"},\"user\":{\"userName\":\"jdoe\",\"isAdmin\":false}}";
            Services.AddLocalization();
            Services.AddSingleton(_api.Client());
            Services.AddSingleton<IHttpWrapper>(new HttpWrapper(new SingleClientFactory(_api.Client())));
            Services.AddSingleton(sp => new MMAppState(sp.GetRequiredService<NavigationManager>()));
        }

        private class SingleClientFactory(HttpClient client) : IHttpClientFactory
        {
            public HttpClient CreateClient(string name) => client;
        }

        [Fact]
        public void HomeShowsPageInfoShortcutsPickupAndMetricsAndBuildsTheTrail()
        {
            var home = Render<SharedUI.Pages.Home.Index>();

            home.WaitForAssertion(() => Assert.Contains("Welcome", home.Find("h1").TextContent));
            home.WaitForAssertion(() => Assert.Contains("Tasks waiting for you", home.Markup));
            Assert.Contains("Dossier Alpha", home.Markup);
            home.WaitForAssertion(() => Assert.Contains("152", home.Markup));
            var state = Services.GetRequiredService<MMAppState>();
            Assert.Equal(new[] { "Home", "Home" }, state.Breadcrumb.ListBreadcrumb.Select(i => i.Title));
            Assert.Equal("HOME", state.CurrentContext.SectionKey);
            Assert.Equal("/SYSTEM_ROOT", state.CurrentContext.XPath);
            Assert.Equal(4, state.Sections.Count);
        }

        [Fact]
        public void ShellLoadsSystemInfoAndShowsTheMenuOfThePage()
        {
            Services.AddSingleton(new CultureService(JSInterop.JSRuntime));
            Services.AddSingleton<IAccessTokenProvider>(new NoTokenProvider());
            Services.AddBlazoredToastForTests();
            Services.AddSingleton<NavBarLeftInjectableMenu>();
            Services.AddSingleton<ILayoutManager>(new LayoutManager(JSInterop.JSRuntime));
            Services.AddSingleton<ISessionWorker>(new SessionWorker(TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(5)));

            var shell = Render<MainLayout>(p => p.Add(l => l.Body, b => { b.OpenComponent<SharedUI.Pages.Home.Index>(0); b.CloseComponent(); }));

            shell.WaitForAssertion(() => Assert.Contains("Stand-in system", shell.Markup), TimeSpan.FromSeconds(5));
            shell.WaitForAssertion(() => Assert.Equal(4, shell.FindAll(".mm-left-side-menu .nav-item").Count));
            Assert.Contains("selected-menu-item", shell.Find(".mm-left-side-menu a[href='/home']").ClassName);
        }

        [Fact]
        public void EachSearchOfTheNewItemsListSearchesAllOfThem()
        {
            var methods = new Metis.WebUI.Shared.Home.MethodVm();
            methods.HomeMethodsDtos.Add(new() { Oid = 501, Name = "New project", Description = "Start a project", Group = "Projects" });
            methods.HomeMethodsDtos.Add(new() { Oid = 502, Name = "New invoice", Description = "Bill a client", Group = "Finance" });
            var items = Render<SharedUI.Shared.LeftSideMenu.NewActionsItems>(p => p.Add(n => n.Methods, methods));
            var search = items.FindComponent<SharedUI.Shared.Common.MMSearchTexGroup>().Instance;

            items.InvokeAsync(() => search.OnClickFind.InvokeAsync("project"));
            items.WaitForAssertion(() => Assert.DoesNotContain("New invoice", items.Markup));
            items.InvokeAsync(() => search.OnClickFind.InvokeAsync("invoice"));

            items.WaitForAssertion(() => Assert.Contains("New invoice", items.Markup));
            Assert.DoesNotContain("New project", items.Markup);
        }

        [Fact]
        public void ADashboardThatIsUnknownOrCannotBeEmbeddedSaysSo()
        {
            _api.Replies["api/dashboard/viewbydk?displaykey=SALES"] = "{\"name\":\"Sales\",\"reportId\":\"5f0c2a4e-0000-0000-0000-000000000001\"}";

            var dashboard = Render<SharedUI.Pages.Views.DashboardView>(p => p.Add(d => d.Key, "SALES"));

            dashboard.WaitForAssertion(() => Assert.Contains("The dashboard selected does not exist", dashboard.Markup), TimeSpan.FromSeconds(5));

            var unknown = Render<SharedUI.Pages.Views.DashboardView>(p => p.Add(d => d.Key, "NONE"));

            unknown.WaitForAssertion(() => Assert.Contains("The specified dashboard does not exist", unknown.Markup), TimeSpan.FromSeconds(5));
        }

        private class NoTokenProvider : IAccessTokenProvider
        {
            public ValueTask<AccessTokenResult> RequestAccessToken() => RequestAccessToken(null);
            public ValueTask<AccessTokenResult> RequestAccessToken(AccessTokenRequestOptions options) =>
                new(new AccessTokenResult(AccessTokenResultStatus.RequiresRedirect, null, "authentication/login", null));
        }
    }

    internal static class ToastServices
    {
        public static void AddBlazoredToastForTests(this IServiceCollection services) => Blazored.Toast.ServiceCollectionExtensions.AddBlazoredToast(services);
    }
}
