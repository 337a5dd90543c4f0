/*
 * Two loading indicators take a Message parameter and use the localized "Loading" text when it is
 * null or empty at initialization. Both build their markup by hand. MMLoaderSmall puts an empty
 * alert element that carries only a label beside a spinner, so screen readers announce the message
 * while only the icon is visible. MMLoadingText shows the message as text inside a spinner
 * container.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;

namespace SharedUI.Shared.Common;

public class MMLoaderSmall : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element the component emits, so its scoped CSS
    /// selectors match them.
    /// </summary>
    private const string ScopeId = "b-bzyozediwe";

    [Parameter]
    public string Message
    {
        get; set;
    }

    [Inject]
    private IStringLocalizer<Resources> Localizer
    {
        get; set;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "role", "alert");
        builder.AddAttribute(2, "aria-live", "assertive");
        builder.AddAttribute(3, "aria-busy", "false");
        // The message reaches assistive technology only through this label, because the element
        // has no content.
        builder.AddAttribute(4, "aria-label", Message);
        builder.AddAttribute(5, ScopeId);
        builder.CloseElement();
        builder.AddMarkupContent(6, "\r\n");
        builder.AddMarkupContent(7, "<div class=\"loader-small\" role=\"status\" " + ScopeId + "><i class=\"fa-solid fa-spinner fa-spin\" " + ScopeId + "></i></div>");
    }

    /// <summary>
    /// Runs once per instance, so the fallback is set only at first initialization; an empty
    /// Message the parent supplies on a later render is not replaced.
    /// </summary>
    protected override void OnInitialized()
    {
        if (string.IsNullOrEmpty(Message))
        {
            Message = Localizer["Loading"];
        }
        
        base.OnInitialized();
    }
}

public class MMLoadingText : ComponentBase
{
    private const string ScopeId = "b-g7o93053qe";

    [Parameter]
    public string Message
    {
        get; set;
    }

    [Inject]
    private IStringLocalizer<Resources> Localizer
    {
        get; set;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mm-text-loading-center");
        builder.AddAttribute(2, ScopeId);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "spinner loading");
        builder.AddAttribute(5, ScopeId);

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "loading-text");
        builder.AddAttribute(8, "role", "alert");
        // Polite with aria-busy set to true, unlike the small loader's assertive alert, so the
        // text is announced without interrupting the reader.
        builder.AddAttribute(9, "aria-live", "polite");
        builder.AddAttribute(10, "aria-busy", "true");
        builder.AddAttribute(11, ScopeId);
        builder.AddContent(12, Message);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        if (string.IsNullOrEmpty(Message))
        {
            Message = Localizer["Loading"];
        }

        base.OnInitialized();
    }
}
