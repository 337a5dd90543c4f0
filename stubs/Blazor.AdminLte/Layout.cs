// Stand-in for Blazor.AdminLte (not served): the services and types its callers use.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Blazor.AdminLte
{
    /// <summary>
    /// The fixed parts of the AdminLTE layout, as classes of the page's body.
    /// </summary>
    public interface ILayoutManager
    {
        bool IsFooterFixed { get; set; }
        bool IsNavBarFixed { get; set; }
        bool IsSideBarFixed { get; set; }
    }

    public class LayoutManager : ILayoutManager
    {
        private readonly IJSRuntime _js;
        private bool _isFooterFixed, _isNavBarFixed, _isSideBarFixed;

        public LayoutManager(IJSRuntime js)
        {
            _js = js;
        }

        public bool IsFooterFixed { get => _isFooterFixed; set => Toggle(ref _isFooterFixed, value, "layout-footer-fixed"); }
        public bool IsNavBarFixed { get => _isNavBarFixed; set => Toggle(ref _isNavBarFixed, value, "layout-navbar-fixed"); }
        public bool IsSideBarFixed { get => _isSideBarFixed; set => Toggle(ref _isSideBarFixed, value, "layout-fixed"); }

        private void Toggle(ref bool field, bool value, string bodyClass)
        {
            field = value;
            _js.InvokeVoidAsync("document.body.classList.toggle", bodyClass, value);
        }
    }

    /// <summary>
    /// Content a page puts into the left part of the top bar (NavBarLeft shows it).
    /// </summary>
    public class NavBarLeftInjectableMenu
    {
        public event Action OnChange;
        public RenderFragment Content { get; private set; }

        public void SetContent(RenderFragment content, bool notify)
        {
            Content = content;
            if (notify) OnChange?.Invoke();
        }
    }

    public interface IDropdownFooter { }

    public interface INavBarMenuItem { }

    public enum ImageEffect { None, Rounded }

    public enum Elevation { None, Z1, Z2, Z3, Z4, Z5 }
}
