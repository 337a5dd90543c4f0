using Bunit;
using Metis.WebUI.Shared.Common.Models;
using Metis.WebUI.Shared.LeftSideMenu;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using SharedUI.Helpers;

namespace Blazor.Tests
{
    /// <summary>
    /// MMAppState: what it changes and when it tells its subscribers.
    /// </summary>
    public class AppStateTests : BunitContext
    {
        private readonly MMAppState _state;
        private int _changes;

        public AppStateTests()
        {
            _state = new MMAppState(Services.GetRequiredService<NavigationManager>());
            _state.ChangeState += () => _changes++;
        }

        [Fact]
        public void SectionSelectionChangesOnlyForAnotherSection()
        {
            var home = new SectionMenuDto { Title = "Home", Url = "/home" };
            _state.SetSectionSelected(home);
            _state.SetSectionSelected(new SectionMenuDto { Title = "Home", Url = "/home" });
            _state.SetSectionSelected(null);

            Assert.Same(home, _state.SectionSelected);
            Assert.Equal(1, _changes);

            _state.SetSectionSelected(new SectionMenuDto { Title = "My Tasks", Url = "/mytasks" });
            Assert.Equal("My Tasks", _state.SectionSelected.Title);
            Assert.Equal(2, _changes);
        }

        [Fact]
        public void CleaningTheTrailKeepsHomeAndForgetsTheNode()
        {
            _state.Breadcrumb.AddInitial("Home", "/");
            _state.Breadcrumb.AddItem("My Tasks", "/mytasks", true);
            _state.Breadcrumb.AddItem("Dossier", "/mytasks/10/101", false);
            _state.CurrentNode = new MNodeDto { Oid = 101 };

            _state.CleanBreadCrum();

            Assert.Equal(new[] { "Home" }, _state.Breadcrumb.ListBreadcrumb.Select(i => i.Title));
            Assert.Null(_state.CurrentNode);
            Assert.Equal(1, _changes);
        }

        [Fact]
        public void PageInfoBecomesTheCurrentContext()
        {
            _state.SetCurrentContext(new InfoPageVm { SectionKey = "MYTASKS", Xpath = "/Q/P", Identity = "10_101" });

            Assert.Equal("MYTASKS", _state.CurrentContext.SectionKey);
            Assert.Equal("/Q/P", _state.CurrentContext.XPath);
            Assert.Equal("10_101", _state.CurrentContext.Identity);
            Assert.Equal(1, _changes);
        }
    }
}
