/*
 * Renders any object as indented JSON inside a pre element wrapped in code, within a
 * secondary-styled alert div, so parameter values read cleanly on a page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Text.Json;

namespace SharedUI.Shared
{
    public class JsonBlock : ComponentBase
    {
        [Parameter]
        public object Data { get; set; } = null;


        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "alert alert-secondary");
            __builder.OpenElement(2, "code");
            __builder.OpenElement(3, "pre");
            // A null Data serializes to the text null.
            __builder.AddContent(4, JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true}));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
