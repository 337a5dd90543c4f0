/*
 * Wraps a rich-text editor in the shared control container and keeps the control's value, validity
 * and auto-save in step with it. Initialization casts the base control to HtmlControl and loads
 * its stored or default HTML into RteValue. Every assignment to RteValue strips tags, counts
 * characters and updates IsValidControl and ValueString. The editor is two-way bound to RteValue;
 * its value-change event auto-saves only when the text differs from the last save, and blur always
 * saves. After rendering, the component registers with the script helper, labels the editable
 * area, and redraws the editor when its toolbar has collapsed to zero height. A read-only view is
 * rendered alongside the editor, and CSS classes swap between the two.
 */
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Syncfusion.Blazor.RichTextEditor;
using System.Text.RegularExpressions;
using Metis.Domain.Common;
using Metis.WebUI.Shared;
using Microsoft.Extensions.Localization;
using SharedUI.Helpers;

namespace SharedUI.Shared.Methods.Controls
{
    public class MMHtmlControl : MMBaseControl
    {


        /// <summary>
        /// Set by the component reference capture when the editor renders. It is null before that,
        /// which skips the toolbar check in OnAfterRenderAsync.
        /// </summary>
        private SfRichTextEditor? rteObj;
        private string classInvalid = "";
        private int characteresCount = 0;
        public DotNetObjectReference<MMHtmlControl> RefControl;
        private bool first = true;
        private bool firstrefresh = false;
        private string rtevalue = "";
        /// <summary>
        /// Text at the last save made by AutoSaveHandle. It starts empty, so the first edit that
        /// leaves non-empty text triggers a save.
        /// </summary>
        private string lastRteValue = "";
        #region Inject
        [Inject] IStringLocalizer<SharedUI.Localization.Resources>? Localizer { get; set; } 
        private HtmlControl Control { get; set; }

        #endregion

        /// <summary>
        /// Мсходное значение
        /// </summary>

        private string RteValue
        {
            get
            {
                return rtevalue;
            }
            set
            {
                rtevalue = value;
                // Every write, including those from the editor's ValueChanged binding,
                // LoadContextValue and SetVal, re-runs validation, so ValueString follows the
                // editor text.
                CountCharactersNumber();
            } 
        }

        /// <summary>
        /// Toolbar commands in display order; the Separator entries split them into groups on the
        /// multi-row toolbar.
        /// </summary>
        private List<ToolbarItemModel> Tools { get; set; } = new() {
             new ToolbarItemModel() { Command = ToolbarCommand.Bold },

                        new ToolbarItemModel() { Command = ToolbarCommand.Italic },

                        new ToolbarItemModel() { Command = ToolbarCommand.Underline },

                        new ToolbarItemModel() { Command = ToolbarCommand.StrikeThrough },

                        new ToolbarItemModel() { Command = ToolbarCommand.Separator },
                        new ToolbarItemModel() { Command = ToolbarCommand.FontSize },
                        new ToolbarItemModel() { Command = ToolbarCommand.FontColor },
                        new ToolbarItemModel() { Command = ToolbarCommand.Separator },

                        new ToolbarItemModel() { Command = ToolbarCommand.OrderedList },

                        new ToolbarItemModel() { Command = ToolbarCommand.UnorderedList },

                        new ToolbarItemModel() { Command = ToolbarCommand.Separator},

                        new ToolbarItemModel() { Command = ToolbarCommand.Indent },

                        new ToolbarItemModel() { Command = ToolbarCommand.Outdent },

                        new ToolbarItemModel() { Command = ToolbarCommand.Separator },

                        new ToolbarItemModel() { Command = ToolbarCommand.SuperScript },

                        new ToolbarItemModel() { Command = ToolbarCommand.SubScript},

                        new ToolbarItemModel() { Command = ToolbarCommand.Separator },

                        new ToolbarItemModel() { Command = ToolbarCommand.CreateLink },
                        new ToolbarItemModel() { Command = ToolbarCommand.Image},

                        new ToolbarItemModel() { Command = ToolbarCommand.FullScreen },
                        new ToolbarItemModel() { Command = ToolbarCommand.Separator},

                        new ToolbarItemModel() { Command = ToolbarCommand.SourceCode },
                        new ToolbarItemModel() { Command = ToolbarCommand.Preview }
        };

        #region Mount and render

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            Control = (HtmlControl)BControl;
            // LoadContextValue completes synchronously here, so the value is already set before
            // first is cleared on the next line.
            LoadContextValue();
            first = false;

            // A control observing another one stays unloaded until LoadControlValueAsync sets
            // Loaded after the base load.
            Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
        }

        protected override async Task LoadControlValueAsync(object? triggerValue, bool isSearch = false)
        {
            await base.LoadControlValueAsync(triggerValue, isSearch);
            Control.Loaded = true;

        }
        protected override Task LoadContextValue()
        {
            // A stored value takes precedence, and the default is used only when ControlValue is
            // null. A ControlValue whose item is null leaves the value unset.
            if (Control?.ControlValue != null)
            {
                if (Control.ControlValue.item != null)
                {
                    // Stored values are HTML-encoded; decoding gives the editor real markup, e.g.
                    // "&lt;b&gt;" becomes "<b>".
                    Control.ValueString = System.Web.HttpUtility.HtmlDecode(Control.ControlValue.item.value);
                    RteValue = Control.ValueString;
                }
            }
            else
            if (Control != null && Control.DefaultValue.IsUseful())
            {
                // The default value is HTML-decoded the same way as a stored value.
                Control.ValueString = System.Web.HttpUtility.HtmlDecode(Control.DefaultValue.ToString());
                RteValue = Control.ValueString;
            }
            return Task.CompletedTask;
        }

        public async Task CreatedHandler(object args)
        {
            // Wired to the editor's Focus event in BuildRenderTree, so the accessibility script
            // runs on every focus with the control's client id.
            await JS.BuildRichEditorAccessibility(Control?.ClientId);
        }

        private async Task OnBlur()
        {
            // Blur saves whether or not the text changed, unlike AutoSaveHandle.
            AutoSaveControl();
        }

        private void AutoSaveHandle()
        {
            // Comparing with the last saved text skips a save for change events that leave the
            // value as it was last saved.
            if (!lastRteValue.Equals(RteValue))
            {
                lastRteValue = RteValue;
                AutoSaveControl();
            }
        }
        private void CountCharactersNumber()
        {

            try
            {

                // Assigning through the property re-enters this method once with the empty string
                // before the outer call goes on.
                if (RteValue == null)
                {
                    RteValue = "";
                }
                // Tag stripping is non-greedy, so "<p>ab</p>" counts 2; entities such as "&nbsp;"
                // count as their encoded length.
                var clearText = Regex.Replace(RteValue, "<.*?>", String.Empty);

                this.characteresCount = clearText.Length;

                // The flag "first" is cleared once the context value has loaded, so a required
                // field is not marked invalid while that initial value is set.
                if (Control.Required)
                {

                    // Example: with Required and MinLength 5, "<p>abc</p>" counts 3, so the
                    // control turns invalid and ValueString is cleared. An empty editor is invalid
                    // even when MinLength is 0.
                    if ((characteresCount <= 0 || characteresCount < Control.MinLength) && !first)
                    {
                        Control.IsValidControl = false;
                        Control.ValueString = "";
                        return;
                    }
                }
                Control.IsValidControl = true;
                // A valid value keeps the full HTML, not the stripped text used for counting.
                Control.ValueString = RteValue;


            }
            catch (Exception e)
            {
                // Any exception, such as one from a null Control, is written to the console, and
                // the method returns without further changes.
                Console.WriteLine(e.Message);
                return;
            }
        }
      

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Этот шаблон предотвращает повторную инициализацию компонента,
            // из-за переотрисовки. 
            // После завершения инициализации мы вызываем для него базовый метод,
            // чтобы маркер работал только в первый раз.
            if (firstRender)
            {
                RefControl = DotNetObjectReference.Create(this);

                // Registers the .NET reference with the script helper under the client id and
                // prefix, which lets scripts reach the JSInvokable SetVal.
                await this.JS.DotNetHelperAddControl(RefControl, BControl.ClientId, BControl.GetPrefix());
                // The editable element's id is the editor ID set in BuildRenderTree (ClientId plus
                // "-richtext") followed by "_rte-editable". It is labelled by the element whose id
                // is ClientId plus "-label".
                await this.JS.AddElementAttribute("#" + BControl.ClientId + "-richtext_rte-editable", "aria-labelledby", BControl.ClientId + "-label");

                // The describedby link points at "hint-text-" plus ClientId and is added only when
                // the control has hint text.
                if(Control != null && Control.HasHintText)
                    await this.JS.AddElementAttribute("#" + BControl.ClientId + "-richtext_rte-editable", "aria-describedby", "hint-text-" + BControl.ClientId);
                 


                await base.OnAfterRenderAsync(firstRender);
            }
            if (this.rteObj != null)
            {
                // This block runs on every render, not only the first, once the editor reference
                // exists.
                this.rteObj.EnableHtmlSanitizer = true;

                if (!(State.IsDebugMode))
                {
                    // The toolbar container id uses the same ClientId plus "-richtext" prefix.
                    // When its inline style is exactly "height: 0px;", the editor UI is refreshed
                    // so the toolbar is drawn again.
                    var toolbarStyleValue = await this.JS.GetElementAttributeValue("#" + BControl.ClientId + "-richtext_toolbar_container", "style");
                    if ((toolbarStyleValue != null)
                     && !String.IsNullOrEmpty(toolbarStyleValue.ToString()) && toolbarStyleValue.ToString() == "height: 0px;")
                    {
                        await this.rteObj.RefreshUIAsync();

                    }
                }



            }


        }
        [JSInvokable("SetVal")]
        public override async Task SetVal(object value)
        {
            // A null value becomes null here, and CountCharactersNumber then replaces it with the
            // empty string.
            RteValue = value?.ToString();

            CountCharactersNumber();
            await base.SetVal(value);
        }

        protected override string GetValueForDebug()
        {
            return $"<strong>{Localizer["Value"]} :</strong> |";
        }


        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            base.BuildRenderTree(__builder);
            // Until OnInitializedAsync has set Control, the loading component in the else branch
            // is rendered instead.
            if (Control != null)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "b-tfuyd0jzf0");
                __builder.OpenElement(2, "div");
                // In read-only mode the editor is only hidden, not removed, so rteObj and the
                // editor's state survive the switch. The read-only view below uses the opposite
                // class.
                __builder.AddAttribute(3, "class", IsReadOnly() ? "d-none" : "");

                __builder.AddAttribute(4, "b-tfuyd0jzf0");
                __builder.OpenComponent<MMControlContainer>(5);
                __builder.AddAttribute(6, "InputControl", Control);
                __builder.AddAttribute(7, "IsLoading", Control.IsLoading);
                __builder.AddAttribute(8, "MethodControl", new RenderFragment((__builder2) =>
                {
                    __builder2.OpenElement(9, "div");
                    __builder2.AddAttribute(10, "ID", Control?.ClientId);
                    __builder2.AddAttribute(11, "class", "mm-rich-text focused " + classInvalid + " " + (Control.IsLoading ? "d-none" : ""));
                    // The label combines the display name, the localized required marker for
                    // required controls, and a hint about the toolbar shortcut.
                    __builder2.AddAttribute(12, "aria-label", $"{Control?.DisplayName} {(Control?.Required ?? false ? Localizer["required"] : string.Empty)}. {Localizer["Press ALT+F10 to access the toolbar."]}");
                    __builder2.AddAttribute(13, "b-tfuyd0jzf0");
                    __builder2.OpenComponent<SfRichTextEditor>(14);
                    __builder2.AddAttribute(15, "ID", (Control?.ClientId) + "-richtext");
                    __builder2.AddAttribute(16, "Height", (Control?.Height) ?? "250px");
                    __builder2.AddAttribute(17, "Width", (Control?.Width) ?? "100%");
                    __builder2.AddAttribute(18, "EnableResize", true);
                    __builder2.AddAttribute(19, "ShowCharCount", true);
                    __builder2.AddAttribute(20, "MaxLength", Control.MaxLength);
                    // With SaveInterval 100 and AutoSaveOnIdle, the editor pushes its value
                    // through ValueChanged while the user edits. RteValue and validation therefore
                    // follow typing instead of waiting for blur.
                    __builder2.AddAttribute(21, "SaveInterval", 100d);

                    __builder2.AddAttribute(22, "AutoSaveOnIdle", true);
                    __builder2.AddAttribute(23, "Value", this.RteValue);
                    __builder2.AddAttribute(24, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => RteValue = __value));
                    __builder2.AddAttribute(25, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => RteValue));
                    __builder2.AddAttribute(26, "ChildContent", (RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<RichTextEditorEvents>(27);
                        __builder3.AddAttribute(28, "Blur", EventCallback.Factory.Create<Syncfusion.Blazor.RichTextEditor.BlurEventArgs>(this, OnBlur));
                        __builder3.AddAttribute(29, "Focus", EventCallback.Factory.Create<Syncfusion.Blazor.RichTextEditor.FocusEventArgs>(this, CreatedHandler));

                        __builder3.AddAttribute(30, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.RichTextEditor.ChangeEventArgs>(this, AutoSaveHandle));
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(31, "\r\n                            ");
                        __builder3.OpenComponent<RichTextEditorToolbarSettings>(32);
                        __builder3.AddAttribute(33, "Items", Tools);
                        __builder3.AddAttribute(34, "Type", Syncfusion.Blazor.RichTextEditor.ToolbarType.MultiRow);
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(35, "\r\n                            ");
                        __builder3.OpenComponent<RichTextEditorImageSettings>(36);
                        __builder3.AddAttribute(37, "SaveFormat", Syncfusion.Blazor.RichTextEditor.SaveFormat.Blob);
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.AddComponentReferenceCapture(38, (__value) =>
                    {
                        rteObj = (SfRichTextEditor)__value;
                    }
                    );
                    __builder2.CloseComponent();
                    __builder2.CloseElement();

                }
                ));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.AddMarkupContent(39, "\r\n\r\n        ");
                __builder.OpenElement(40, "div");
                // The read-only view of the same control is rendered by AttributeManagement and
                // shown only when IsReadOnly is true.
                __builder.AddAttribute(41, "id", Control.ClientId + "-m-readonly");
                __builder.AddAttribute(42, "class", IsReadOnly() ? "" : "d-none");
                __builder.AddAttribute(43, "b-tfuyd0jzf0");
                __builder.OpenComponent<SharedUI.Shared.Common.AttributeManagement>(44);
                __builder.AddAttribute(45, "Control", Control);
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();

            }
            else
            {
                __builder.OpenComponent<MMControlLoading>(46);
                __builder.CloseComponent();


            }

        }

        #endregion
    }
}
