using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Helpers;

namespace Blazor.Tests
{
    /// <summary>
    /// MBreadcrumBuilder reads the address again to rebuild the trail and the context of a page.
    /// </summary>
    public class BreadcrumbRoutesTests : BunitContext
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
        public async Task TaskOfAQueueGivesQueueTaskContextAndWorkflowStep()
        {
            var builder = await BuildAt("mytasks/10/101");

            Assert.Equal(new[] { "/", "/mytasks", "/mytasks/10/101" }, Urls(builder));
            Assert.Equal("MYTASKS", builder.SectionKey);
            Assert.Equal("10_101", builder.Identity);
            Assert.Equal("Q_REVIEW/PROJECT", builder.ContextXPath);
            Assert.Equal("Submissions", builder.ProcessName);
            Assert.Equal("Review", builder.StepName);
            Assert.Equal(10, builder.QueueOid);
            Assert.Equal(101, builder.Breadcrumb.CurrentNode.Oid);
        }

        [Fact]
        public async Task ContextIdentityAddsOneItemPerNodeUnderTheQueue()
        {
            var builder = await BuildAt("mytasks/10/101_102");

            Assert.Equal(new[] { "/", "/mytasks", "/mytasks/10/101", "/mytasks/10/101_102" }, Urls(builder));
            Assert.Equal("10_101_102", builder.Identity);
            Assert.Equal("/Q_REVIEW/PROJECT/DOC", builder.ContextXPath);
            Assert.Equal(102, builder.Breadcrumb.CurrentNode.Oid);
        }

        [Fact]
        public async Task ExplorerNodeGoesThroughItsType()
        {
            var builder = await BuildAt("explorer/types/project/101");

            Assert.Equal(new[] { "/", "/explorer/types", "/explorer/types/PROJECT", "/explorer/types/PROJECT/101" }, Urls(builder));
            Assert.Equal("EXPLORER", builder.SectionKey);
            Assert.Equal("101", builder.Identity);
        }

        [Fact]
        public async Task NewMethodKeepsTheSectionTrailAgainstTheGenericPattern()
        {
            var builder = await BuildAt("new/5");

            Assert.True(builder.isCompleteBreadcrumb);
            Assert.Equal(new[] { "/", "/new" }, Urls(builder));
            Assert.Equal("NEW", builder.SectionKey);
            Assert.DoesNotContain("notfound", Services.GetRequiredService<NavigationManager>().Uri);
        }

        [Theory]
        [InlineData("myitems/999")]
        [InlineData("searchresults/category/ALL/terms/Dossier/types/PROJECT/999")]
        public async Task UnknownNodeDropsTheTrailAndGoesToNotFound(string path)
        {
            _api.Replies["api/node/999"] = "null";
            var builder = await BuildAt(path);

            Assert.Null(builder.Breadcrumb);
            Assert.EndsWith("/notfound", Services.GetRequiredService<NavigationManager>().Uri);
        }

        [Fact]
        public async Task TheSectionsFetchedOnceServeTheNextTrail()
        {
            var builder = await BuildAt("mytasks/10/101");

            await builder.BuildBreadcrum();

            Assert.Equal("My Tasks", builder.CurrentSection.Title);
            Assert.Equal("MYTASKS", builder.SectionKey);
        }

        // A search result and a help page.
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
