/*
 * Renders a top-bar button that toggles the browser's full-screen mode through the JavaScript
 * function `app.toggleFullScreen`, and swaps its icon to match. A click or an Enter/NumpadEnter
 * key press runs `FullScreen`, which awaits the JS call and then flips `IsFullScreen`. The
 * component re-renders whenever the shared `MMAppState` raises `ChangeState`. It subscribes to
 * that event in `OnInitialized` and unsubscribes in `Dispose`.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;

namespace SharedUI.Shared.TopBar
{
    public class MMFullScreen : ComponentBase, IDisposable
    {
        /// <summary>
        /// This flag is tracked locally and flipped after each toggle call; it is never read back
        /// from the browser.
        /// </summary>
        public bool IsFullScreen { get; set; } = false;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "li");
            __builder.AddAttribute(1, "class", "nav-item");
            __builder.OpenElement(2, "a");
            __builder.AddAttribute(3, "class", "nav-link");
            __builder.AddAttribute(4, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new Func<Task>(FullScreen)));
            __builder.AddAttribute(5, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, new Func<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs, System.Threading.Tasks.Task>(async e => await Enter(e))));
            __builder.AddAttribute(6, "tabindex", "0");
            __builder.AddAttribute(7, "role", "button");
            __builder.AddAttribute(8, "aria-label", (string)((Microsoft.Extensions.Localization.IStringLocalizer)Localizer)["Fullscreen"]);
            // The two icons use different sequence numbers, so the diff treats a switch between
            // them as a replacement of the markup.
            if (IsFullScreen)
            {
                __builder.AddMarkupContent(9, "<i class=\"fas fa-xl fa-compress-arrows-alt\"></i>");
            }
            else
            {
                __builder.AddMarkupContent(10, "<i class=\"fas fa-expand-arrows-alt fa-xl\"></i>");
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        [Inject]
        MMAppState State { get; set; } = null;

        [Inject]
        IJSRuntime JSRuntime { get; set; } = null;

        [Inject]
        IStringLocalizer<SharedUI.Localization.Resources>? Localizer { get; set; }

        public void Dispose()
        {
            // Removes the handler added in `OnInitialized`, so the shared state no longer holds a
            // reference to this disposed component.
            State.ChangeState -= StateHasChanged;
        }

        protected override void OnInitialized()
        {
            State.ChangeState += StateHasChanged;
        }

        private void ShowStateModal()
        {
            State.StateModalInfo.Show();
        }

        private async Task FullScreen()
        {
            await JSRuntime.InvokeVoidAsync("app.toggleFullScreen");
            IsFullScreen = !IsFullScreen;
        }

        public async Task Enter(KeyboardEventArgs e)
        {
            // The check uses `Code`, the physical key, so both Enter keys toggle and every other
            // key is ignored.
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                await FullScreen();
            }
        }
    }
}
