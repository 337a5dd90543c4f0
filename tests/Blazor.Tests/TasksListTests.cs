using System.Net;
using System.Text;
using System.Web;
using Bunit;
using Metis.WebUI.Shared.MyTasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using SharedUI.Helpers;
using SharedUI.Shared.MyTasks;

namespace Blazor.Tests
{
    /// <summary>
    /// The list of My Tasks (TasksList) as the Tasks panel joins it to its tools, pager and workflow bar.
    /// </summary>
    public class TasksListTests : BunitContext
    {
        private readonly TasksApi _api = new();
        private readonly MMAppState _state;

        public TasksListTests()
        {
            _state = this.AddMyTasksServices(_api.Client());
            _state.CurrentContext.XPath = "/SYSTEM_ROOT";
            _state.CurrentContext.Identity = "1";
            _api.Replies["api/Category"] = "{\"categories\":[{\"title\":\"All\"},{\"title\":\"Labeling\"}]}";
        }

        private static string[] Titles(IRenderedComponent<Tasks> tasks) => tasks.FindAll("tbody td a").Select(a => a.TextContent).ToArray();

        [Fact]
        public void TasksArePagedAndTheSelectionEnablesTheWorkflowBar()
        {
            var tasks = Render<Tasks>();
            tasks.WaitForAssertion(() => Assert.Equal(10, Titles(tasks).Length));
            Assert.Equal("/mytasks/10/101", tasks.Find("tbody td a").GetAttribute("href"));
            Assert.All(tasks.FindAll("button.button-action"), b => Assert.True(b.HasAttribute("disabled")));

            tasks.FindAll("tbody input[type=checkbox]")[0].Change(true);
            Assert.All(tasks.FindAll("button.button-action"), b => Assert.False(b.HasAttribute("disabled")));

            tasks.FindAll("a.page-link").Single(a => a.TextContent == "Next").Click();
            tasks.WaitForAssertion(() => Assert.Equal(new[] { "Task 111", "Task 112" }, Titles(tasks)));
            Assert.Equal(2, (int)_api.LastCriteria["Page"]);
            Assert.All(tasks.FindAll("button.button-action"), b => Assert.True(b.HasAttribute("disabled")));
        }

        [Fact]
        public void AFilterStartsAgainFromTheFirstPageAndASavedRouteReloads()
        {
            var tasks = Render<Tasks>();
            tasks.WaitForAssertion(() => Assert.Equal(10, Titles(tasks).Length));
            tasks.FindAll("a.page-link").Single(a => a.TextContent == "Next").Click();
            tasks.WaitForAssertion(() => Assert.Equal(2, Titles(tasks).Length));

            tasks.Find("select").Change("Labeling");
            tasks.WaitForAssertion(() => Assert.Equal("Labeling", (string)_api.LastCriteria["FilterBy"]));
            Assert.Equal(1, (int)_api.LastCriteria["Page"]);

            int asked = _api.Asked;
            _api.Total = 11;
            _state.WorkflowChange = true;
            tasks.InvokeAsync(_state.StateChanged);
            tasks.WaitForAssertion(() => Assert.Equal(asked + 1, _api.Asked));
            Assert.False(_state.WorkflowChange);
            Assert.Equal(11, _state.TasksCriteria.TotalItems);
        }

        [Fact]
        public void TheSearchButtonEnablesOnceTheListHasLoaded()
        {
            _api.Late = true;
            var tasks = Render<Tasks>();
            tasks.WaitForAssertion(() => Assert.Equal(10, Titles(tasks).Length));
            tasks.WaitForAssertion(() => Assert.False(tasks.Find("#search-button").HasAttribute("disabled")));

            tasks.Find("#MyTask-search-text").Input("dossier");
            tasks.Find("#search-button").Click();
            tasks.WaitForAssertion(() => Assert.Equal("dossier", (string)_api.LastCriteria["SearchToken"]));
        }

        /// <summary>
        /// The fake server's tasks: Task 101 to Task 1xx, paged by the criteria it is sent.
        /// </summary>
        private class TasksApi : FakeApi
        {
            public int Total { get; set; } = 12;
            /// <summary>Answers after the caller has rendered, as a server does.</summary>
            public bool Late { get; set; }
            public int Asked { get; private set; }
            public JObject LastCriteria { get; private set; }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (!request.RequestUri!.AbsolutePath.EndsWith("api/mytasks/getmytasks"))
                    return await base.SendAsync(request, cancellationToken);
                if (Late)
                    await Task.Delay(20, cancellationToken);
                Asked++;
                LastCriteria = JObject.Parse(HttpUtility.ParseQueryString(request.RequestUri.Query)["criteria"]!);
                int page = (int)LastCriteria["Page"]!, size = (int)LastCriteria["PageSize"]!;
                var items = Enumerable.Range(101, Total).Skip((page - 1) * size).Take(size)
                    .Select(o => $"{{\"oid\":{o},\"title\":\"Task {o}\",\"queueOid\":10,\"typeKey\":\"PROJECT\",\"stepKey\":\"SUB_2_REVIEW\"}}");
                var json = $"{{\"tasks\":[{string.Join(",", items)}],\"totalItems\":{Total}}}";
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            }
        }
    }

    internal static class MyTasksServices
    {
        /// <summary>The services My Tasks' components take, signed in as jdoe; gives the app state, in the MYTASKS section.</summary>
        public static MMAppState AddMyTasksServices(this BunitContext context, HttpClient client)
        {
            context.JSInterop.Mode = JSRuntimeMode.Loose;
            context.AddAuthorization().SetAuthorized("jdoe");
            context.Services.AddLocalization();
            context.Services.AddBlazoredToastForTests();
            context.Services.AddSingleton(client);
            context.Services.AddSingleton(sp => new MMAppState(sp.GetRequiredService<NavigationManager>()));
            var state = context.Services.GetRequiredService<MMAppState>();
            state.CurrentContext.SectionKey = "MYTASKS";
            return state;
        }
    }
}
