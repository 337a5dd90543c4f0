/*
 * Shows an attribute's value in a read-only Monaco editor with XML highlighting and the dark
 * theme. The editor calls EditorConstructionOptions with itself when it is created, and Value is
 * read from Attribute at that moment.
 */
using BlazorMonaco.Editor;
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace SharedUI.Shared.Common.BrowseAttributes;

public class XmlAttribute : ComponentBase
{
    [Parameter] 
    public AttributeDto Attribute { get; set; }
    
    private StandaloneEditorConstructionOptions EditorConstructionOptions(StandaloneCodeEditor editor)
    {
        return new StandaloneEditorConstructionOptions
        {
            AutomaticLayout = true,
            Language = "xml",
            Theme = "vs-dark",
            ReadOnly = true,
            AutoIndent = "full",
            Value = Attribute?.Value
        };
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<StandaloneCodeEditor>(0);
        // The Id joins NodeOid and Key, so NodeOid 42 and Key "name" give "42-@name".
        builder.AddAttribute(1, "Id", $"{Attribute.NodeOid}-@{Attribute.Key}");
        builder.AddAttribute(2, "CssClass", "mm-editor");
        builder.AddAttribute(3, "ConstructionOptions",
            new Func<StandaloneCodeEditor, StandaloneEditorConstructionOptions>(EditorConstructionOptions));
        builder.CloseComponent();
    }
}
