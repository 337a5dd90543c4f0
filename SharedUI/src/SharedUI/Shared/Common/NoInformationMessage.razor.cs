using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SharedUI.Localization;
using System.Threading.Tasks;

namespace SharedUI.Shared.Common;
/// <summary>
/// Alert box showing a message one line per span, defaulting to a localized notice and the "info"
/// style.
/// </summary>
public class NoInformationMessage : ComponentBase
{
    private const string ScopeId = "b-zwxwcx5eib";

    /// <summary>
    /// IStringLocalizer 
    /// </summary>
    [Inject]
    private IStringLocalizer<Resources> Localizer { get; set; }

    /// <summary>
    /// Get or set the message to display
    /// </summary>
    [Parameter]
    public string Message { get; set;}

    /// <summary>
    /// Get or set the type of the message
    /// info | danger | warning | success
    /// </summary>
    [Parameter]
    public string Type { get; set; }

    /// <summary>
    /// Renders every line of the message inside an alert box
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Type becomes part of the CSS class, e.g. "warning" gives "alert alert-warning".
        builder.AddAttribute(1, "class", "alert alert-" + Type);
        builder.AddAttribute(2, ScopeId);

        // Splitting only on "\n" keeps any "\r" from "\r\n" text inside each line. Every line,
        // including the last, is followed by a br.
        string message = string.IsNullOrEmpty(Message) ? Localizer["NoInformationMessage"] : Message;
        foreach (string line in message.Split("\n", StringSplitOptions.None))
        {
            // Sequence numbers repeat on each pass of the loop, which Blazor allows, but items are
            // matched by position because there are no keys.
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, ScopeId);
            builder.AddContent(5, line);
            builder.CloseElement();
            builder.AddMarkupContent(6, "\r\n            <br " + ScopeId + ">");
        }

        builder.CloseElement();
    }

    /// <summary>
    /// On Initialized
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        if (string.IsNullOrEmpty(Message)) Message = Localizer["NoInformationMessage"];

        if (string.IsNullOrEmpty(Type)) Type = "info";

        return base.OnInitializedAsync();
    }
}
