/*
 * Renders a back-to-top button and leaves its behaviour to browser script. After each render it
 * calls generics.setBackTop, and a click calls generics.backTop. Both calls go through IJSRuntime,
 * and errors are written to the console instead of reaching the component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace SharedUI.Shared.BackToTop
{
    public class BackToTop : ComponentBase
    {
        [Inject]
        private IJSRuntime JsRuntime { get; set; }
        [Inject]
        private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; }

        /// <summary>
        /// Runs after every render, not just the first, so the script setup is repeated each time
        /// this component re-renders.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            Init();
            base.OnAfterRender(firstRender);
        }

        private void Init()
        {
            try
            {
                // The returned task is not awaited, so the catch sees only exceptions thrown
                // before the call returns; a null JsRuntime skips the call.
                JsRuntime?.InvokeVoidAsync("generics.setBackTop", "");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }

        private void BackTop()
        {
            try
            {
                JsRuntime?.InvokeVoidAsync("generics.backTop", "");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "back-top");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "style", "margin: 1rem;");
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "id", "btn-back-to-top");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "class", "btn btn-outline-dark");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackTop));
            // The button starts hidden through its inline style and stays hidden unless script
            // changes that style.
            builder.AddAttribute(9, "style", "display:none;");
            builder.AddContent(10, (string)Localizer["BackToTop"]);
            builder.AddMarkupContent(11, "\r\n            <i class=\"fa-solid fa-arrow-up\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
