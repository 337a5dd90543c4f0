/*
 * Shows the control's DisplayName as page text in an empty span, filling it through script after
 * the first render. If the text contains a script or img tag, it is set as innerText so the tags
 * show as literal characters. Otherwise newlines become <br/> tags and the HTML is written with
 * SetInnerHtml, after sanitizing in the main branch. A small loader is rendered next to the text
 * while the control is loading.
 */
namespace SharedUI.Shared.Methods.Controls;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Extensions;
using Metis.WebUI.Shared.Services.Sanitizers;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Common;
using System;
using System.Text.RegularExpressions;

public class MMTextOnlyControl: MMBaseControl
{
    private TextOnlyControl Control { get; set; } = null!;

    [Inject]
    private HtmlSanitizerService Sanitizer { get; set; } = null!;

    public DotNetObjectReference<MMTextOnlyControl>? RefControl;
    /// <summary>
    /// Filled by the element capture on the span in BuildRenderTree.
    /// </summary>
    private ElementReference elementTextOnly;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        Control = (TextOnlyControl)BControl;

        Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
    }

    /// <summary>
    /// Holds DisplayName in the branch where the first usefulness check fails.
    /// </summary>
    private string text = null;

    /// <summary>
    /// Checks if a string has script or img tags
    /// </summary>
    protected bool HasThreatContent(object defaultValue)
    {
        // OrEmpty turns the input into a string, and text that is not useful counts as harmless
        // without running the regex.
        var line = defaultValue.OrEmpty();
        if (!line.IsUseful())
            return false;

        // Matches an opening or closing script or img tag in any letter case. Example: "<IMG
        // src=x>" matches and "<b>bold</b>" does not. The . does not match a newline, so the tag
        // name and its closing > must be on the same line.
        var isMatch = _regexHasThreatContent.IsMatch(line);

        return isMatch;
    }

    protected override async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
    {
        await base.LoadControlValueAsync(triggerValue, isSearch);
        Control.Loaded = true;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {

            RefControl = DotNetObjectReference.Create(this);
            await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());

            // The text comes from DisplayName, and the span's client id is the selector target.
            var value = ((BaseControl)Control)?.DisplayName;
            var identifier = ((BaseControl)Control)?.ClientId;

            if (value.IsUseful())
            {
                if (HasThreatContent(value))
                {
                    // Sets innerText, so the tags appear as text and are never parsed as HTML.
                    await JS.InvokeVoidAsync("SetAttrValue", $"#{identifier}", "innerText", value);
                }
                else
                {
                    // Markup is written as HTML, so it is sanitized first: event handlers and
                    // script links are removed, formatting and plain links are kept.
                    value = Sanitizer.Sanitize(value.ToString().Replace(Environment.NewLine, "<br/>"), "");
                    await JS.InvokeVoidAsync("SetInnerHtml", $"#{identifier}", value);
                }
            }
            else
            {
                text = ((BaseControl)Control)?.DisplayName;

                if (text is not null)
                {
                    if (HasThreatContent(value))
                    {
                        await JS.InvokeVoidAsync("SetAttrValue", $"#{identifier}", "innerText", text);
                    }
                    else
                    {
                        // Same newline-to-<br/> step as above before writing HTML.
                        text = text.Replace(Environment.NewLine, "<br/>");
                        await JS.InvokeVoidAsync("SetInnerHtml", $"#{identifier}", text);
                    }
                }
            }
            await base.OnAfterRenderAsync(firstRender);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        base.BuildRenderTree(builder);

        if (Control is not null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "m-method-field-row mt-4 mb-4");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "m-method-field-value");

            // The span has no child content in the render tree, so the text that script writes
            // into it is not replaced by later renders.
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "id", Control?.ClientId);
            builder.AddAttribute(6, "role", "tooltip");
            builder.AddAttribute(7, "style", "width:100%;");
            builder.AddAttribute(8, "tabindex", "-1");
            builder.AddElementReferenceCapture(9, reference => elementTextOnly = reference);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        // The loader is added after the text row, not in its place.
        if (Control is not null && Control.IsLoading)
        {
            builder.OpenComponent<MMLoaderSmall>(10);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// This reg expression checks if a string has script or img tags within
    /// </summary>
    private static Regex _regexHasThreatContent = new Regex(@"</?(script|img).*/?>", RegexOptions.Multiline | RegexOptions.IgnoreCase);
}
