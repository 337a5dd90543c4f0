/*
 * Renders an attribute's value as raw HTML after passing it through HtmlSanitizerService, and
 * recomputes the result on every parameter update.
 */
using BlazorMonaco;
using Metis.Domain.Common.Extensions;
using Metis.WebUI.Shared.Common;
using Metis.WebUI.Shared.Services.Sanitizers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using static Metis.WebUI.Shared.Services.Sanitizers.HtmlSanitizerService;

namespace SharedUI.Shared.Common.BrowseAttributes
{
    public class HtmlAttribute : ComponentBase
    {
        private string _stringHtml;
        private const string _imgBase64Token = "data:image/";

        [Inject]
        HtmlSanitizerService Sanitizer { get; set; }

        [Parameter]
        public AttributeDto Attribute { get; set; }

        protected override void OnParametersSet()
        {
            ProcessValue();
            base.OnParametersSet();
        }
        private void ProcessValue()
        {
            // When the value contains "data:image/", that prefix is changed to "data-image/"
            // before sanitizing so the sanitizer never sees it, and is changed back afterwards.
            // For example, src="data:image/png;base64,AAA" goes in as data-image/png;base64,AAA
            // and comes out restored. Any "data-image/" already present in the input is also
            // turned into "data:image/".
            if (ContainsImgContent())
            {
                _stringHtml = Sanitizer.Sanitize(Attribute.Value.Replace(_imgBase64Token,"data-image/"), "");
                _stringHtml = _stringHtml.Replace("data-image/", _imgBase64Token);
            }
            else
            {
                _stringHtml = Sanitizer.Sanitize(Attribute.Value, "");
            }
        }
        private bool ContainsImgContent()
        {
            return Attribute != null && Attribute.Value.IsUseful() && Attribute.Value.Contains(_imgBase64Token);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The MarkupString cast makes Blazor insert the sanitized text as HTML instead of
            // encoding it.
            builder.AddContent(0, (MarkupString)_stringHtml);
        }
    }
}
