/*
 * Hosts a Monaco code editor set up for XML inside MMControlContainer, with the same read-only
 * switch as the URL control: the editor container and an AttributeManagement view are both
 * rendered and d-none hides one based on IsReadOnly(). Initialization casts BControl to XmlControl
 * and runs the character counter on the stored value. Each editor change reads the whole text back
 * into Control.ValueString and triggers an auto-save. The first render registers a .NET reference
 * with JavaScript and sets up validation before starting the base after-render logic.
 */
using BlazorMonaco.Editor;
using Metis.Domain.Common.Controls;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using SharedUI.Helpers;
using SharedUI.Localization;
using System;
using System.Threading.Tasks;

namespace SharedUI.Shared.Methods.Controls
{
    public partial class MMXmlControl : MMBaseControl
    {
        /// <summary>
        /// Scoped CSS attribute added by hand to each element this class renders, so styles scoped
        /// to this component match them; any new element needs it too.
        /// </summary>
        private const string CssScope = "b-zf9nvtpi9t";

        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; }

        /// <summary>
        /// Assigned by the reference capture in BuildEditor; Change reads the editor text through
        /// it.
        /// </summary>
        private StandaloneCodeEditor _editor { get; set; }

        private XmlControl Control { get; set; }
        public DotNetObjectReference<MMXmlControl> RefControl;


        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            Control = (XmlControl)BControl;

            // Counts the initial value; a null Control passes null.
            CharCounter(Control?.ValueString);
        }
        /// <summary>
        /// Monaco applies these options when it creates the editor, so Value only seeds the initial
        /// text from Control.ValueString.
        /// </summary>
        private StandaloneEditorConstructionOptions EditorConstructionOptions(StandaloneCodeEditor editor)
        {
            var op = new StandaloneEditorConstructionOptions
            {
                AutomaticLayout = true,
                Language = "xml",
                Theme = "vs-dark",
                AutoIndent = "full",
                Value = Control?.ValueString,

            };

            return op;
        }
        /// <summary>
        /// Runs on every content change, so each edit fetches the full text through the editor's
        /// async GetValue and then auto-saves.
        /// </summary>
        public async Task Change()
        {
            Control.ValueString = await _editor.GetValue();
            AutoSaveControl();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                RefControl = DotNetObjectReference.Create(this);
                await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
                await InitValidation();


                _ = base.OnAfterRenderAsync(firstRender);
            }

        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            base.BuildRenderTree(builder);

            if (Control == null)
            {
                builder.OpenComponent<MMControlLoading>(25);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, CssScope);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", IsReadOnly() ? "d-none" : "");
            builder.AddAttribute(4, CssScope);
            builder.OpenComponent<MMControlContainer>(5);
            builder.AddAttribute(6, "InputControl", Control);
            builder.AddAttribute(7, "IsLoading", Control.IsLoading);
            builder.AddAttribute(8, "MethodControl", (RenderFragment)BuildEditor);
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(18, "\r\n\r\n        ");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "id", Control.ClientId + "-m-readonly");
            builder.AddAttribute(21, "class", IsReadOnly() ? "" : "d-none");
            builder.AddAttribute(22, CssScope);
            builder.OpenComponent<SharedUI.Shared.Common.AttributeManagement>(23);
            builder.AddAttribute(24, "Control", Control);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void BuildEditor(RenderTreeBuilder builder)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "mm-editor-container");
            builder.AddAttribute(11, CssScope);
            builder.OpenComponent<StandaloneCodeEditor>(12);
            builder.AddAttribute(13, "Id", Control.ClientId);
            builder.AddAttribute(14, "CssClass", "mm-editor");
            // Passed as a delegate, so the options are built when the editor asks for them and
            // read Control.ValueString at that moment.
            builder.AddAttribute(15, "ConstructionOptions", new Func<StandaloneCodeEditor, StandaloneEditorConstructionOptions>(EditorConstructionOptions));
            builder.AddAttribute(16, "OnDidChangeModelContent", EventCallback.Factory.Create<ModelContentChangedEvent>(this, Change));
            builder.AddComponentReferenceCapture(17, value => _editor = (StandaloneCodeEditor)value);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
