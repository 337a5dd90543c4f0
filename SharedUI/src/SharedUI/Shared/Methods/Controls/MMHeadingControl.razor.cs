/*
 * Draws an accordion section: a heading button showing the control's DisplayName and a section
 * holding HContent, with expanded or collapsed classes and aria-expanded chosen from
 * Control.Collapsed. Clicking the button, or pressing Enter or NumpadEnter on it, calls a script
 * function to toggle the section identified by the Id parameter. After the first render, the
 * instance is registered with the script helper under the control's client id and prefix.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Metis.Domain.Common.Controls;
using SharedUI.Helpers;

namespace SharedUI.Shared.Methods.Controls
{
    public class MMHeadingControl: MMBaseControl
    {
        public DotNetObjectReference<MMHeadingControl> RefControl;

        [Parameter] public RenderFragment? HContent { get; set; }
        /// <summary>
        /// Used as the button id; the section id is "section-" plus this value, and the two are
        /// linked through aria-controls and aria-labelledby.
        /// </summary>
        [Parameter] public string Id { get; set; } = default!;

        public HeadingControl Control { get; set; }


        protected override async Task OnInitializedAsync()
        {

            await base.OnInitializedAsync();
            Control = (HeadingControl?)this.BControl;
             // A heading that observes another control stays unloaded until LoadControlValueAsync
             // sets Loaded; any other heading counts as loaded at once.
             Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
        }

        /// <summary>
        /// LoadControlValueAsync, used for cascades or triggers for default values
        /// </summary>
        /// <param name="triggerValue"></param>
        /// <returns></returns>
        protected override async Task LoadControlValueAsync(Object triggerValue, bool isSearch = false)
        {

            await base.LoadControlValueAsync(triggerValue, isSearch);
            Control.Loaded = true;
        }

        #region Js invokable

        private void OnOpenHeader(string oid)
        {

            try
            {
                // The call is not awaited, so the catch covers only exceptions thrown before the
                // task is returned, not failures inside the script.
                JS?.InvokeVoidAsync("openToggleHeader", oid);
            }
            catch (Exception) { }
        }
        public void OpenHeader(KeyboardEventArgs e, string oid)
        {
            // e.Code names the physical key, so only the main Enter key and the keypad Enter
            // toggle the section; every other key is ignored here.
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                try
                {
                    JS?.InvokeVoidAsync("openToggleHeader", oid);
                }
                catch (Exception) { }
            }
        }


        #endregion

        /// <summary>
        /// We use root as DotnetObjectReference for the control to be called from JS, each control will be added as a root to the dotnetobjetcs
        /// </summary>
        /// <param name="firstRender"></param>
        /// <returns></returns>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                RefControl = DotNetObjectReference.Create(this);
                await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
                await base.OnAfterRenderAsync(firstRender);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            base.BuildRenderTree(builder);

            // Nothing beyond the base output is drawn until the control has been set.
            if (Control == null)
                return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", Control.ClientId);
            builder.AddAttribute(2, "class", "mm-accordions__container");
            builder.AddAttribute(3, "tabindex", "-1");
            builder.AddAttribute(4, "rel", Control.Key);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "mm-accordion");
            builder.AddAttribute(7, "tabindex", "-1");

            builder.OpenElement(8, "h3");
            // Example: with Collapsed false, the heading gets mm-expander--active, aria-expanded
            // is "true" and the section gets mm-expander__content--opened; with Collapsed true,
            // both classes are left off and aria-expanded is "false".
            builder.AddAttribute(9, "class", "mm-accordion-heading " + (Control.Collapsed ? "" : "mm-expander--active"));
            builder.AddAttribute(10, "tabindex", "-1");

            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "class", "mm-accordion__button");
            builder.AddAttribute(13, "id", Id);
            builder.AddAttribute(14, "aria-controls", "section-" + Id);
            builder.AddAttribute(15, "data-toggle", "mm-collapse");
            builder.AddAttribute(16, "aria-expanded", Control.Collapsed ? "false" : "true");
            // Both handlers pass the Id parameter as the oid, so the script toggles the section
            // tied to this button.
            builder.AddAttribute(17, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OpenHeader(e, Id)));
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpenHeader(Id)));
            builder.AddMarkupContent(19, "<span tabindex=\"-1\" class='mm-accordion__button-icon--close'><i class=\"fa-solid fa-chevron-up\"></i></span>");
            builder.AddMarkupContent(20, "<span tabindex=\"-1\" class='mm-accordion__button-icon--open'><i class=\"fa-solid fa-chevron-up fa-rotate-180\"></i></span>");
            builder.AddContent(21, Control?.DisplayName);
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(22, "section");
            builder.AddAttribute(23, "id", "section-" + Id);
            builder.AddAttribute(24, "class", "mm-accordion__content " + (Control.Collapsed ? "" : " mm-expander__content--opened "));
            builder.AddAttribute(25, "aria-labelledby", Id);
            builder.AddAttribute(26, "data-toggle", "mm-expander-content");
            builder.AddContent(27, HContent);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

    }
}
