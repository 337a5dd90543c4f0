using System.Net;
using System.Text;
using Bunit;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Helpers;
using SharedUI.Repositories;
using SharedUI.Shared;
using SharedUI.Shared.Methods.Controls;

namespace Blazor.Tests
{
    /// <summary>
    /// A method form (MMMethodControlsManager) as the host joins it: it loads the method, checks its
    /// controls before it saves, and posts the values.
    /// </summary>
    public class MethodFormTests : BunitContext
    {
        private readonly RecordingApi _api = new();

        public MethodFormTests()
        {
            JSInterop.Mode = JSRuntimeMode.Loose;
            AddAuthorization().SetAuthorized("jdoe");
            _api.Replies["api/method?methodOid=501&contextXpath=ROOT&contextIdentity=1"] =
                "{\"oid\":501,\"name\":\"New project\",\"editable\":true,\"saveButtonText\":\"Save\",\"controls\":[" +
                "{\"oid\":1,\"key\":\"Title\",\"type\":\"Text\",\"displayName\":\"Project title\",\"required\":true,\"controlValue\":{\"item\":{\"value\":null}}}," +
                "{\"oid\":2,\"key\":\"Country\",\"type\":\"Select\",\"displayName\":\"Country\",\"controlValue\":{\"isCatalog\":true,\"item\":{\"value\":\"CA\"}," +
                "\"catalog\":{\"values\":[{\"value\":\"CA\",\"text\":\"Canada\",\"selected\":true},{\"value\":\"MX\",\"text\":\"Mexico\"}]}}}]}";
            _api.Replies["api/method/save?methodOid=501&contextXpath=ROOT&contextIdentity=1"] = "{\"status\":\"Success\",\"oid\":70001}";
            Services.AddLocalization();
            Services.AddBlazoredLocalStorage();
            Services.AddBlazoredToastForTests();
            Services.AddSingleton(_api.Client());
            Services.AddSingleton<IHttpWrapper>(new HttpWrapper(new SingleClientFactory(_api.Client())));
            Services.AddSingleton(sp => new MMAppState(sp.GetRequiredService<NavigationManager>()));
            Services.AddScoped<MLocalStorage>();
        }

        private IRenderedComponent<MMMethodControlsManager> RenderForm() =>
            Render<MMMethodControlsManager>(p => p.Add(m => m.Oid, 501).Add(m => m.ContextIdentity, "1").Add(m => m.ContextXpath, "ROOT").Add(m => m.AddtoBreadcrum, false));

        [Fact]
        public void RequiredControlLeftEmptyStopsTheSaveAndShowsItsMessage()
        {
            var form = RenderForm();
            form.WaitForAssertion(() => form.Find("#m501_Title"));

            form.FindAll("button").First(b => b.TextContent.Trim() == "Save").Click();

            form.WaitForAssertion(() => Assert.Contains("is required", form.Markup));
            Assert.Contains("There is a problem", form.Markup);
            Assert.DoesNotContain(_api.Requests, r => r.StartsWith("POST api/method/save"));
        }

        [Fact]
        public void FilledFormPostsEachControlsValueWithTheNotificationKey()
        {
            var form = RenderForm();
            form.WaitForAssertion(() => form.Find("#m501_Title"));
            form.Find("#m501_Title").Change("Regulatory files migration");
            _api.NotifyEvery = true;

            form.FindAll("button").First(b => b.TextContent.Trim() == "Save").Click();

            form.WaitForAssertion(() => Assert.Contains(_api.Requests, r => r.StartsWith("POST api/method/save")), TimeSpan.FromSeconds(10));
            var body = _api.Requests.First(r => r.StartsWith("POST api/method/save"));
            Assert.Contains("Title=Regulatory+files+migration", body);
            Assert.Contains("Country=CA", body);
            Assert.Contains("notificationUniqueKey=", body);
            form.WaitForAssertion(() => Assert.Contains(_api.Requests, r => r.StartsWith("GET api/notifications/")), TimeSpan.FromSeconds(10));
            form.WaitForAssertion(() => Assert.Contains("Success", form.Find("#mm-method-saving-modal").TextContent), TimeSpan.FromSeconds(10));
        }

        [Fact]
        public void FormOpenedBeforeTheShellLoadsTheSystemInfoAutoSavesItsDraft()
        {
            var form = RenderForm();
            form.WaitForAssertion(() => form.Find("#m501_Title"));

            form.Find("#m501_Title").Change("Regulatory files migration");
            form.Find("#m501_Title").Blur();

            form.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations,
                i => i.Identifier == "localStorage.setItem" && ((string)i.Arguments[0]).EndsWith("_501_1")));
        }

        [Fact]
        public void AStoredFractionShowsAsItsPercentage()
        {
            _api.Replies["api/method?methodOid=504&contextXpath=ROOT&contextIdentity=1"] =
                "{\"oid\":504,\"name\":\"Change\",\"editable\":true,\"saveButtonText\":\"Save\",\"controls\":[" +
                "{\"oid\":1,\"key\":\"Impact\",\"type\":\"Percentage\",\"displayName\":\"Impact\",\"dataType\":\"PERCENTAGE\",\"controlValue\":{\"item\":{\"value\":\"0.25\"}}}]}";

            var form = Render<MMMethodControlsManager>(p => p.Add(m => m.Oid, 504).Add(m => m.ContextIdentity, "1").Add(m => m.ContextXpath, "ROOT").Add(m => m.AddtoBreadcrum, false));

            form.WaitForAssertion(() => Assert.Equal("25", form.Find("#m504_Impact").GetAttribute("value")));
        }

        [Fact]
        public void AParentsNewRenderKeepsTheInputOfAMethodOpenedByOid()
        {
            _api.Replies["api/method?methodOid=506&contextXpath=ROOT&contextIdentity=1"] =
                "{\"oid\":506,\"name\":\"Note\",\"displayKey\":\"NOTE\",\"editable\":true,\"saveButtonText\":\"Save\",\"controls\":[" +
                "{\"oid\":1,\"key\":\"Title\",\"type\":\"Text\",\"displayName\":\"Title\",\"controlValue\":{\"item\":{\"value\":null}}}]}";
            var form = Render<MMMethodControlsManager>(p => p.Add(m => m.Oid, 506).Add(m => m.ContextIdentity, "1").Add(m => m.ContextXpath, "ROOT").Add(m => m.AddtoBreadcrum, false));
            form.WaitForAssertion(() => form.Find("#m506_Title"));
            form.Find("#m506_Title").Change("Kick-off notes");

            form.Render(p => p.Add(m => m.AddtoBreadcrum, false));

            form.WaitForAssertion(() => Assert.Equal("Kick-off notes", form.Find("#m506_Title").GetAttribute("value")));
            lock (_api.Requests) Assert.Single(_api.Requests, r => r.StartsWith("GET api/method?methodOid=506"));
        }

        [Fact]
        public void EachSelectThatTriggersAControlFiresItsChangeAlsoWithTheSameValue()
        {
            const string select = "\"type\":\"Select\",\"controlValue\":{\"isCatalog\":true,\"item\":{\"value\":\"CA\"},\"catalog\":{\"values\":[{\"value\":\"CA\",\"text\":\"Canada\",\"selected\":true}]}}";
            _api.Replies["api/method?methodOid=505&contextXpath=ROOT&contextIdentity=1"] =
                "{\"oid\":505,\"name\":\"Route\",\"editable\":true,\"saveButtonText\":\"Save\",\"controls\":[" +
                "{\"oid\":1,\"key\":\"From\",\"displayName\":\"From\"," + select + "}," +
                "{\"oid\":2,\"key\":\"To\",\"displayName\":\"To\"," + select + "}," +
                "{\"oid\":3,\"key\":\"Carrier\",\"type\":\"Text\",\"displayName\":\"Carrier\",\"triggers\":[{\"controlKey\":\"From\"},{\"controlKey\":\"To\"}],\"controlValue\":{\"item\":{\"value\":null}}}]}";

            var form = Render<MMMethodControlsManager>(p => p.Add(m => m.Oid, 505).Add(m => m.ContextIdentity, "1").Add(m => m.ContextXpath, "ROOT").Add(m => m.AddtoBreadcrum, false));

            // The change events follow the form's last render, so they are waited for here.
            string[] Triggered() => form.InvokeAsync(() => JSInterop.Invocations.Where(i => i.Identifier == "mmJs.dotNetHelper.trigger")
                .Select(i => (string)i.Arguments[0]).Distinct().OrderBy(s => s).ToArray()).Result;
            for (int i = 0; i < 50 && Triggered().Length < 2; i++) Thread.Sleep(100);
            Assert.Equal(new[] { "#m505_From", "#m505_To" }, Triggered());
        }

        [Fact]
        public void AWizardOfATaskAsksForTheMethodOnItsNode()
        {
            foreach (var reply in FakeApi.Repository().Replies) _api.Replies[reply.Key] = reply.Value;
            Services.GetRequiredService<NavigationManager>().NavigateTo("mytasks/10/101/wizard/501");
            var wizard = Render<SharedUI.Shared.Wizard.MethodWizard>(p => p.Add(w => w.QueueOid, 10).Add(w => w.NodeOid, 101).Add(w => w.MethodOid, 501));

            wizard.WaitForAssertion(() => { lock (_api.Requests) Assert.Contains(_api.Requests, r => r.StartsWith("GET api/method?methodOid=501&nodeId=101&")); });
        }

        private class SingleClientFactory(HttpClient client) : IHttpClientFactory
        {
            public HttpClient CreateClient(string name) => client;
        }

        /// <summary>
        /// The fake API that also keeps each request (method, path and body) and answers a save's
        /// notification with the save's own result.
        /// </summary>
        private class RecordingApi : FakeApi
        {
            public List<string> Requests { get; } = new();
            public bool NotifyEvery { get; set; }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var path = request.RequestUri!.PathAndQuery.TrimStart('/');
                var body = request.Content == null ? "" : await request.Content.ReadAsStringAsync(cancellationToken);
                lock (Requests)
                    Requests.Add($"{request.Method} {path} {body}");
                if (NotifyEvery && path.StartsWith("api/notifications/"))
                    return new HttpResponseMessage(HttpStatusCode.OK)
                    {
                        Content = new StringContent("{\"oid\":1,\"metadata\":\"{\\\"status\\\":\\\"Success\\\",\\\"messages\\\":[{\\\"status\\\":\\\"Success\\\",\\\"description\\\":\\\"Saved\\\"}]}\"}", Encoding.UTF8, "application/json")
                    };
                return await base.SendAsync(request, cancellationToken);
            }
        }
    }
}
