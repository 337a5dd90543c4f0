/*
 * Renders a canvas and, after every render, passes its Id and Config to the JavaScript function
 * setupChart so script can draw into it. Config is serialized by JS interop, so any object shape
 * that serializes can be passed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace SharedUI.Shared.Charts;

    public class MyChartJs : ComponentBase
    {
        [Inject] 
        private IJSRuntime JSRuntime { get; set; }
        
        [Parameter] 
        public string Id { get; set; }
        
        [Parameter] 
        public object Config { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                // Because this runs after render, the canvas with this Id is already in the DOM;
                // failures are logged, not rethrown.
                await JSRuntime.InvokeVoidAsync("setupChart", Id, Config);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display: flex;\r\n/*        width: 90%;\r\n        height: 90%;*/\r\n        margin: auto;\r\n        position: relative;");
            builder.OpenElement(2, "canvas");
            builder.AddAttribute(3, "id", Id);
            builder.AddAttribute(4, "height", "400");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
