using Bunit;
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Helpers;
using SharedUI.Shared.Common.Utilities;

namespace Blazor.Tests
{
    /// <summary>
    /// The pager under the lists (MMPaginator): it moves the criteria's page and counts the items seen.
    /// </summary>
    public class PagingTests : BunitContext
    {
        public PagingTests()
        {
            Services.AddLocalization();
            Services.AddSingleton(sp => new MMAppState(sp.GetRequiredService<NavigationManager>()));
        }

        private IRenderedComponent<MMPaginator> Pager(NodesCriteriaDto criteria, List<int> asked) =>
            Render<MMPaginator>(p => p.Add(x => x.CriteriaDto, criteria).Add(x => x.SelectPage, (PagerDto _) => asked.Add(criteria.Page)));

        private static string Link(IRenderedComponent<MMPaginator> pager, int index) => pager.FindAll("a.page-link")[index].TextContent;

        [Fact]
        public void NextAndPreviousMoveThePageAndCountTheItemsSeen()
        {
            var criteria = new NodesCriteriaDto { PageSize = 10, TotalItems = 25, CurrentPageItems = 10 };
            var asked = new List<int>();
            var pager = Pager(criteria, asked);
            Assert.Contains("10 of 25", Link(pager, 0));
            Assert.Contains("1 of 3", Link(pager, 1));

            pager.FindAll("a.page-link")[3].Click();
            pager.Render();
            Assert.Contains("20 of 25", Link(pager, 0));
            pager.FindAll("a.page-link")[3].Click();
            criteria.CurrentPageItems = 5;
            pager.Render();
            Assert.Contains("25 of 25", Link(pager, 0));
            Assert.Contains("3 of 3", Link(pager, 1));
            Assert.Equal("true", pager.FindAll("a.page-link")[3].GetAttribute("aria-disabled"));

            // Going back, the short page still counted is taken as full pages up to the new one.
            pager.FindAll("a.page-link")[2].Click();
            pager.Render();
            Assert.Contains("20 of 25", Link(pager, 0));
            Assert.Equal(new[] { 2, 3, 2 }, asked);
        }

        [Fact]
        public void PreviousNeverGoesBelowTheFirstPage()
        {
            var criteria = new NodesCriteriaDto { PageSize = 10, TotalItems = 4, CurrentPageItems = 4 };
            var asked = new List<int>();
            var pager = Pager(criteria, asked);

            pager.FindAll("a.page-link")[2].KeyPress(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Code = "Enter" });

            Assert.Equal(new[] { 1 }, asked);
            Assert.Contains("4 of 4", Link(pager, 0));
            Assert.Equal("true", pager.FindAll("a.page-link")[2].GetAttribute("aria-disabled"));
        }
    }
}
