/*
 * Shows the files stored in an attribute value as a read-only list and lets the user fetch one of
 * them. OnParametersSet parses Attribute.Value into a FileValueManager, and BuildRenderTree
 * renders one MMFileItemUpload per entry. Each item's OnSelectFile callback calls back here with
 * its index, which requests that file from the API and hands the response stream to JavaScript.
 */
using Metis.Domain.Common;
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using SharedUI.Shared.Methods.Controls.Common;

namespace SharedUI.Shared.Common.BrowseAttributes
{
    public class FileAttribute : ComponentBase
    {
        [Parameter]
        public AttributeDto Attribute { get; set; }
        [Parameter]
        public bool ShowSeparator { get; set; } = true;

        [Inject] 
        private HttpClient HttpClient { get; set; }

        [Inject] 
        private IJSRuntime JS { get; set; }

        private FileValueManager fileValueManager = new FileValueManager();

        protected override void OnParametersSet()
        {
            // The value is parsed again on every parameter update, so the list follows the current
            // Attribute.Value; the render guard handles a null result.
            fileValueManager = FileValueManager.GetItem(Attribute?.Value);
        }


        /// <summary>
        /// Descarga el archivo guardado
        /// </summary>
        private async Task OnSelectFile(int i)
        {
            // No request is made when NodeOid is zero or negative, and nothing is shown to the
            // user in that case.
            if (Attribute.NodeOid <= 0)
                return;

            FileValueInfo file = fileValueManager[i];
            // The index selects the file within the attribute; for example node 42, index 1 and
            // key DOC give /api/file/42/1/DOC.
            string url = $"/api/file/{Attribute.NodeOid}/{i}/{Attribute.Key}";
            var response = await this.HttpClient.GetAsync(url);

            // A non-success status ends the call with no message to the user.
            if (response.IsSuccessStatusCode)
            {
                var res = await response.Content.ReadAsStreamAsync();
                // The stream reference is disposed when the method returns, which is after the
                // JavaScript call has completed.
                using var streamRef = new DotNetStreamReference(stream: res);
                await JS.InvokeVoidAsync("downloadFileFromStream", file.FileName, streamRef);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (fileValueManager != null && fileValueManager.Files.Count > 0)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "mm-file-upload mt-3");
                builder.AddAttribute(2, "style", "background-color: white;");
                builder.OpenElement(3, "ul");
                builder.AddAttribute(4, "role", "list");
                builder.AddAttribute(5, "style", "list-style-type: none;");

                for (int index = 0; index < fileValueManager.Files.Count; index++)
                {
                    // index + 1 makes the count one-based, so the second of three files is
                    // described as "2 of 3" after the file's string form.
                    string description = $"{fileValueManager.Files[index]} {index + 1} of {fileValueManager.Files.Count}";
                    // Rendering clears IsNew on each listed file.
                    fileValueManager.Files[index].IsNew = false;

                    // Sequence numbers repeat on every loop pass, which Blazor accepts because
                    // they mark source positions rather than items.
                    builder.OpenElement(6, "li");
                    builder.AddAttribute(7, "style", ShowSeparator ? "border-top: 3px solid #bbb;" : "");
                    builder.OpenComponent<MMFileItemUpload>(8);
                    builder.AddAttribute(9, "Index", index);
                    builder.AddAttribute(10, "File", fileValueManager.Files[index]);
                    builder.AddAttribute(11, "Description", description);
                    builder.AddAttribute(12, "OnSelectFile", EventCallback.Factory.Create<int>(this, OnSelectFile));
                    builder.AddAttribute(13, "IsReadOnly", true);
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(14, "<span>(---)</span>");
            }
        }
    }
}
