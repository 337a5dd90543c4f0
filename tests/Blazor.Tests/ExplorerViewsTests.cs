using System.Net;
using System.Text;
using Bunit;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Helpers;
using SharedUI.Repositories;
using SharedUI.Shared.ExploreDatabase;
using SharedUI.Shared.Views;

namespace Blazor.Tests
{
    /// <summary>
    /// A node's views (MMViewsContainer): the view configured for its context with its sections, else the
    /// generic browse view.
    /// </summary>
    public class ExplorerViewsTests : BunitContext
    {
        private readonly PathApi _api = new();
        private readonly MNodeDto _node = new() { Oid = 101, Name = "Dossier Alpha", TypeKey = "PROJECT", TypeName = "Project", Key = "P-101" };

        public ExplorerViewsTests()
        {
            JSInterop.Mode = JSRuntimeMode.Loose;
            Services.AddLocalization();
            Services.AddBlazoredToastForTests();
            Services.AddSingleton(_api.Client());
            Services.AddSingleton<IHttpWrapper>(new HttpWrapper(new SingleClientFactory(_api.Client())));
            Services.AddSingleton(new Metis.WebUI.Shared.Services.Sanitizers.HtmlSanitizerService());
            Services.AddSingleton(sp => new MMAppState(sp.GetRequiredService<NavigationManager>()));
            var state = Services.GetRequiredService<MMAppState>();
            state.CurrentContext.SectionKey = "EXPLORER";
            state.CurrentContext.XPath = "/PROJECT";
            state.CurrentContext.Identity = "101";
            state.Sections = new List<Metis.WebUI.Shared.LeftSideMenu.SectionMenuDto> { new() { Key = "EXPLORER", Color = "#17a2b8" } };
            _api.Replies["api/methods"] = "{\"methods\":[]}";
            _api.Replies["api/nodeattributes"] = _api.Replies["api/attributesbrowse/"] =
                "{\"attributes\":[{\"key\":\"STATUS\",\"name\":\"Status\",\"dataType\":\"TEXT\",\"value\":\"Draft\",\"nodeOid\":101}," +
                "{\"key\":\"SUBMISSION_DATE\",\"name\":\"Submission date\",\"dataType\":\"DATE\",\"value\":\"2026-06-15T00:00:00\",\"nodeOid\":101}]}";
            _api.Replies["api/projectroles"] = "{\"roles\":[{\"roleName\":\"Reviewer\",\"userName\":\"asmith\"}]}";
            _api.Replies["api/views/comments"] = "{\"nodes\":[]}";
            _api.Replies["api/nodechildrenbrowse"] = "{\"children\":[]}";
            _api.Replies["api/exploredatabase/getnodesbytype"] = "{\"types\":[],\"totalItems\":0}";
        }

        private class SingleClientFactory(HttpClient client) : IHttpClientFactory
        {
            public HttpClient CreateClient(string name) => client;
        }

        [Fact]
        public void TheConfiguredViewShowsItsSectionsByType()
        {
            const string xml = "<display><titleSuffix value=\"details\"/>" +
                "<section type=\"attributes\" title=\"General\" collapse=\"false\"><attribute key=\"STATUS\" alias=\"State\"/><attribute key=\"SUBMISSION_DATE\" format=\"yyyy-MM-dd\"/></section>" +
                "<section type=\"component\" component=\".Specialized.RegulatoryProjectRoles\" title=\"Team\" indentLevel=\"2\"><typekey value=\"REVIEWER\"/></section></display>";
            _api.Replies["api/views/views"] = "{\"views\":[{\"oid\":7,\"displayKey\":\"PROJECT_DETAILS\",\"xmlConfig\":" + System.Text.Json.JsonSerializer.Serialize(xml) + "}]}";

            var view = Render<MMViewsContainer>(p => p.Add(c => c.Node, _node));

            view.WaitForAssertion(() => Assert.Contains("asmith", view.Markup));
            Assert.Equal("Project details", view.Find("#titleManageView").TextContent);
            Assert.Equal(new[] { "General", "Team" }, view.FindAll(".mm-accordion__button").Select(b => b.TextContent.Trim()));
            Assert.Contains("State", view.Markup);
            Assert.Contains("Draft", view.Markup);
            Assert.Contains("2026-06-15", view.Markup);
            Assert.Contains("\"Types\":[\"REVIEWER\"]", Uri.UnescapeDataString(_api.Asked.Single(a => a.StartsWith("api/projectroles"))));
        }

        [Fact]
        public void WithoutAViewTheNodeIsBrowsed()
        {
            _api.Replies["api/views/views"] = "{\"views\":[]}";

            var view = Render<MMViewsContainer>(p => p.Add(c => c.Node, _node));

            view.WaitForAssertion(() => Assert.Contains("Draft", view.Markup));
            Assert.Contains("P-101", view.Find(".mm-node-info").TextContent);
            Assert.Empty(view.FindAll("#titleManageView"));
        }

        [Fact]
        public void ALinkAttributeWithAScriptAddressGetsNoHref()
        {
            _api.Replies["api/views/views"] = "{\"views\":[]}";
            _api.Replies["api/nodeattributes"] =
                "{\"attributes\":[{\"key\":\"SITE\",\"name\":\"Site\",\"dataType\":\"URL\",\"value\":\"https://example.org/dossier\",\"nodeOid\":101}," +
                "{\"key\":\"LINK\",\"name\":\"Link\",\"dataType\":\"URL\",\"value\":\"javascript:alert(document.cookie)\",\"nodeOid\":101}]}";

            var view = Render<MMViewsContainer>(p => p.Add(c => c.Node, _node));

            view.WaitForAssertion(() => Assert.Contains("alert(document.cookie)", view.Markup));
            Assert.Equal("https://example.org/dossier", view.FindAll("a").Single(a => a.TextContent == "https://example.org/dossier").GetAttribute("href"));
            Assert.Null(view.FindAll("a").Single(a => a.TextContent == "javascript:alert(document.cookie)").GetAttribute("href"));
        }

        [Fact]
        public void RecordsOfATypeNameWithExtraSpacesAreListedWithItsInitials()
        {
            _api.Replies["api/exploredatabase/getnodesbytype"] =
                "{\"types\":[{\"oid\":5,\"name\":\"WO-5\",\"typeKey\":\"WORK_ORDER\",\"typeName\":\"Work  Order \"}],\"totalItems\":1}";

            var list = Render<NodesByTypeList>(p => p.Add(c => c.TypeKey, "WORK_ORDER").Add(c => c.NodesCriteria, new Metis.WebUI.Shared.Common.NodesCriteriaDto()));

            list.WaitForAssertion(() => Assert.Contains("WO-5", list.Markup));
            Assert.Equal("WO", list.Find(".d-flex").FirstElementChild!.TextContent);
        }

        /// <summary>
        /// The fake server API answering by path, whatever the query.
        /// </summary>
        private class PathApi : FakeApi
        {
            public List<string> Asked { get; } = new();

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Asked.Add(request.RequestUri!.PathAndQuery.TrimStart('/'));
                var response = Replies.TryGetValue(request.RequestUri.AbsolutePath.TrimStart('/'), out var json)
                    ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") }
                    : new HttpResponseMessage(HttpStatusCode.NotFound);
                return Task.FromResult(response);
            }
        }
    }
}
