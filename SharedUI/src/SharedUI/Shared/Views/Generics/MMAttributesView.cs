/*
 * Fetches a node's attributes and renders an AttributeManagement editor for each attribute the
 * current user may see. The data is loaded once during initialization into `Model`. The render
 * pass loops over it and uses a visibility rule based on the attribute key, its data type and the
 * admin flag of the shared application state.
 */
using Metis.WebUI.Shared.Views;
using Metis.WebUI.Shared.Common;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.Rendering;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using SharedUI.Helpers;
using SharedUI.Shared.Common;
using Syncfusion.Blazor.RichTextEditor;
using Syncfusion.Blazor.Inputs;

namespace SharedUI.Shared.Views.Generics
{
    public class MMAttributesView : ComponentBase
    {
        private NodeAttributesVm Model { get; set; } = new NodeAttributesVm();

        [Parameter] public MNodeDto Node { get; set; }
        [Inject] private HttpClient Http { get; set; } = null;
        [Inject] private MMAppState State { get; set; }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                var model = await Http.GetFromJsonAsync<NodeAttributesVm>($"api/nodeattributes?oid={Node.Oid}");
                // A null response body is replaced by an empty model, so rendering never reads a
                // null `Model`.
                Model = model ?? new NodeAttributesVm();
            }
            catch (AccessTokenNotAvailableException exception)
            {
                exception.Redirect();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Model.Attributes != null)
            {
                foreach (var attribute in Model.Attributes)
                {
                    // Hidden attributes produce no markup at all, not even their wrapping div.
                    if (IsShowed(attribute))
                    {

                        __builder.OpenElement(0, "div");
                        __builder.AddAttribute(1, "class", "mb-3");
                        __builder.OpenComponent<AttributeManagement>(2);
                        __builder.AddAttribute(3, "Attribute", attribute);
                        // Passed as false because these editors are built from the node's own
                        // attributes.
                        __builder.AddAttribute(4, "IsFromMethod",false);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    }


                }
            }
        }

        /// <summary>
        /// Returns false for a key equal to "password" in any letter case, such as "Password". It
        /// also returns false for an "xml" data type when the user in the shared state is not an
        /// admin. Every other attribute is shown.
        /// </summary>
        private bool IsShowed(AttributeDto attribute)
        {
            if (attribute.Key.ToLower().Equals("password"))
            {
                return false;
            }
            else if (attribute.DataType.ToLower().Equals("xml") && !State.UserInfo.IsAdmin)
            {
                return false;
            }
            return true;
        }
    }
}
