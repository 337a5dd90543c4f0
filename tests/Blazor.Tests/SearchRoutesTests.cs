using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Helpers;

namespace Blazor.Tests
{
    /// <summary>
    /// The trail and context MBreadcrumBuilder rebuilds for a search result and a help page.
    /// </summary>
    public class SearchRoutesTests : BunitContext
    {
        private readonly FakeApi _api = FakeApi.Repository();

        private async Task<MBreadcrumBuilder> BuildAt(string path)
        {
            var navigation = Services.GetRequiredService<NavigationManager>();
            navigation.NavigateTo(path);
            var builder = new MBreadcrumBuilder(_api.Client(), navigation);
            builder.SetState(new MMAppState(navigation));
            await builder.BuildBreadcrum();
            return builder;
        }

        private static string[] Urls(MBreadcrumBuilder builder) => builder.Breadcrumb.ListBreadcrumb.Select(i => i.Url).ToArray();

        [Fact]
        public async Task SearchResultKeepsTheTermsAndTheTypeInTheTrail()
        {
            var builder = await BuildAt("searchresults/category/ALL/terms/Dossier%20Alpha/types/PROJECT/101");

            Assert.Equal(new[] { "/", "searchresults", "searchresults/category/ALL/terms/Dossier%20Alpha",
                "searchresults/category/ALL/terms/Dossier%20Alpha/types/PROJECT/101" }, Urls(builder));
            Assert.Equal("Terms: Dossier Alpha", builder.Breadcrumb.ListBreadcrumb[2].Title);
            Assert.Equal("SEARCH", builder.SectionKey);
            Assert.Equal("101", builder.Identity);
            Assert.Equal("/PROJECT", builder.ContextXPath);
            Assert.Equal(101, builder.Breadcrumb.CurrentNode.Oid);
        }

        [Fact]
        public async Task HelpPageGoesThroughThePortal()
        {
            _api.Replies["api/node/getidentitynodes/30_31"] = $"[{FakeApi.Node(30, "Help portal", "HELP_PORTAL")},{FakeApi.Node(31, "Working with tasks", "HELP_PAGE")}]";
            var builder = await BuildAt("help/30_31");

            Assert.Equal(new[] { "/", "/help", "/help/30", "/help/30_31" }, Urls(builder));
            Assert.Equal("HELP", builder.SectionKey);
            Assert.Equal("30_31", builder.Identity);
            Assert.Equal("/HELP_PORTAL/HELP_PAGE", builder.ContextXPath);
            Assert.Equal(31, builder.Breadcrumb.CurrentNode.Oid);
        }
    }
}
