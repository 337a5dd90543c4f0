/*
 * Renders a card: a wrapper div around either a focusable anchor, when Link is set, or a plain
 * div, each holding an optional header, a body and an optional footer taken from render fragments.
 * BuildRenderTree picks the branch and hands the inner markup to RenderCardContent. A click or
 * Enter key on the anchor goes through NavigateToUri, which raises CardActionLaunched and then
 * opens the address in a new tab through JavaScript interop or routes to it with
 * NavigationManager.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SharedUI.Shared.Common
{
    public class MMCardGeneric : ComponentBase
    {
        /// <summary>
        /// Added as a bare attribute to every element this component renders, so that styles scoped
        /// to this attribute match them.
        /// </summary>
        private const string CssScope = "b-mxqi7t6p6e";

        [Inject] private IJSRuntime JS { get; set; } = null;

        [Inject]
        private NavigationManager navManager { get; set; } = null;

        /// <summary>
        /// Null selects the plain, non-clickable card; any non-null value, even empty, selects the
        /// anchor branch and becomes the navigation target.
        /// </summary>
        [Parameter] public string Link { get; set; }

        [Parameter] public string Title { get; set; }

        [Parameter] public bool OpenLinkInNewTab { get; set; } = false;

        [Parameter]
        public string CardContainerCssClass { get; set; } = "col col-md-4";

        [Parameter]
        public string CardAdditionalCssClass { get; set; } = string.Empty;

        [Parameter]
        public string CardAdditionalFooterCssClass { get; set; } = string.Empty;

        [Parameter]
        public string CardFooterStyle { get; set; } = string.Empty;

        [Parameter]
        public string CardBodyStyle { get; set; } = string.Empty;

        [Parameter]
        public RenderFragment CardBody { get; set; } = null;

        [Parameter]
        public string CardBodyVariation { get; set; } = "";

        [Parameter]
        public string CardBodyAdditionalClass { get; set; } = "";

        [Parameter]
       public RenderFragment CardFooter { get; set; } = null;

        [Parameter]
        public RenderFragment CardHeaderTools { get; set; } = null;

        [Parameter]
        public EventCallback CardActionLaunched { get; set; }

        /// <summary>
        /// Collects every attribute the caller passes that matches no parameter and spreads it onto
        /// the inner card element.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public IDictionary<string, object> AdditionalParameters { get; set; } = null;

        /// <summary>
        /// Raises CardActionLaunched first, then navigates; with forceLoad false, NavigateTo routes
        /// inside the app instead of reloading the page.
        /// </summary>
        private async void NavigateToUri(string _uriDest)
        {
            CardActionLaunched.InvokeAsync();
            if (OpenLinkInNewTab)
                await OpenWindowNewTab(_uriDest);
            else
                navManager.NavigateTo(_uriDest, false);
        }

        /// <summary>
        /// Lets the focusable card be activated from the keyboard; only the main and keypad Enter
        /// codes navigate, and every other key is ignored.
        /// </summary>
        public void Enter(KeyboardEventArgs e , string _uriDest)
        {
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                NavigateToUri(_uriDest);
            }
        }
        
        /// <summary>
        /// Calls the browser's window.open with "_blank" through JavaScript interop.
        /// </summary>
        private async Task OpenWindowNewTab(string url)
        {
            await JS.InvokeVoidAsync("open", url, "_blank");
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Link != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "mm-card-container " + CardContainerCssClass);
                // Sequence numbers 0 to 12 here and 20 to 28 in the other branch are distinct, so
                // the diff treats switching Link between null and non-null as different elements.
                builder.AddAttribute(2, CssScope);

                builder.OpenElement(3, "a");
                builder.AddAttribute(4, "class", "card card-secondary mm-card " + CardAdditionalCssClass);
                builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToUri(Link)));
                builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => Enter(e, Link)));
                builder.AddAttribute(7, "target", OpenLinkInNewTab ? "_blank" : "_self");
                builder.AddAttribute(8, "role", "presentation");
                builder.AddAttribute(9, "tabindex", "0");
                // Because these come after class, role and tabindex, a caller attribute with the
                // same name replaces the fixed value; the scope attribute is added last so it
                // stays.
                builder.AddMultipleAttributes(10, AdditionalParameters);
                builder.AddAttribute(11, CssScope);

                // The region gives RenderCardContent its own sequence-number space, so its numbers
                // starting at 0 don't clash with the surrounding ones.
                builder.OpenRegion(12);
                // Only this branch appends CardBodyVariation; with CardBodyAdditionalClass "" and
                // CardBodyVariation "x", the class becomes "card-body  x".
                RenderCardContent(builder, "card-body " + CardBodyAdditionalClass + " " + CardBodyVariation);
                builder.CloseRegion();

                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", CardContainerCssClass);
                builder.AddAttribute(22, CssScope);

                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "tabindex", "0");
                builder.AddAttribute(25, "class", "card card-secondary " + CardAdditionalCssClass);
                builder.AddMultipleAttributes(26, AdditionalParameters);
                builder.AddAttribute(27, CssScope);

                builder.OpenRegion(28);
                RenderCardContent(builder, "card-body " + CardBodyAdditionalClass);
                builder.CloseRegion();

                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Writes into whichever element the caller left open.
        /// </summary>
        private void RenderCardContent(RenderTreeBuilder builder, string bodyCssClass)
        {
            if (Title != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "card-header");
                builder.AddAttribute(2, CssScope);

                builder.OpenElement(3, "h3");
                builder.AddAttribute(4, "class", "card-title");
                builder.AddAttribute(5, CssScope);
                builder.AddContent(6, Title);
                builder.CloseElement();

                // The tools div sits inside the header, so CardHeaderTools shows only when Title
                // is also set.
                if (CardHeaderTools != null)
                {
                    builder.OpenElement(7, "div");
                    builder.AddAttribute(8, "class", "card-tools");
                    builder.AddAttribute(9, CssScope);
                    builder.AddContent(10, CardHeaderTools);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // The body div is always rendered, even when CardBody is null.
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", bodyCssClass);
            builder.AddAttribute(13, "style", CardBodyStyle);
            builder.AddAttribute(14, CssScope);
            builder.AddContent(15, CardBody);
            builder.CloseElement();

            if (CardFooter != null)
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "card-footer " + CardAdditionalFooterCssClass);
                builder.AddAttribute(18, "style", CardFooterStyle);
                builder.AddAttribute(19, CssScope);
                builder.AddContent(20, CardFooter);
                builder.CloseElement();
            }
        }
    }
}
