/*
 * Renders a component chosen by a path string. The slash-separated Component parameter is turned
 * into a type name under SharedUI.Shared.Views, and that type is shown through DynamicComponent
 * with the node passed in. Some targets get extra parameters, picked by a substring match on the
 * path.
 */
using Metis.Domain.Common.Language;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedUI.Shared.Views
{
    public class ManageComponentsView : ComponentBase
    {
        private IDictionary<string, object>? Parameters;

        [Parameter] 
        public MNodeDto Node { get; set; } = null!;

        [Parameter]
        public string? Component { get; set; }

        [Parameter]
        public Parameter? Section { get; set; } = null!;

        private Type? Type;
        private string? nameSpace = "SharedUI.Shared.Views";

        protected override void OnParametersSet()
        {
            if (Component is null || Node is null)
            {
                return;
            }

            // A path of "/Foo/Bar" becomes ".Foo.Bar", so the name looked up is
            // "SharedUI.Shared.Views.Foo.Bar".
            var component = Component.Replace("/", ".");
            // Type.GetType returns null when no type has that name, and BuildRenderTree then
            // renders nothing.
            Type = System.Type.GetType(nameSpace + component);

            Parameters = new Dictionary<string, object>
            {
                { "Node", Node }
            };            

            // Extra parameters are added only for paths containing these substrings.
            // DynamicComponent throws if the target does not declare a parameter it is given.
            if(Component.Contains("OnNodeInfo"))
            {
                Parameters.Add("ShowHR", false);
            }

            if (Component.Contains("RegulatoryProjectRoles"))
            {
                Parameters.Add("Section", Section!);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Type is not null && Component is not null && Node is not null)
            {
                builder.OpenComponent<DynamicComponent>(0);
                builder.AddAttribute(1, "Type", Type);
                builder.AddAttribute(2, "Parameters", Parameters);
                builder.CloseComponent();
            }
        }
    }
}
