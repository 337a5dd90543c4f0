/*
 * Shows a value that cannot be edited, formatted by data type, and adds a copy button for
 * non-empty NUMERIC or MONEY values outside read-only mode. Control comes from Parameters both on
 * each parameter set and at initialisation. Initialisation fills a default DecimalDigits, formats
 * the context value and works out _isNumeric. After the first render the component registers
 * itself with script, which can then call GetVal and SetVal. A hidden input carries ValueString,
 * and a change event is fired on it after each LoadControlValueAsync.
 */
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Extensions;
using Metis.Domain.Enums;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Common;
using SharedUI.Shared.Methods.Controls.Common;


namespace SharedUI.Shared.Methods.Controls
{
    public class MMReadOnlyControl : MMBaseControl
    {
        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = default!;
        public DotNetObjectReference<MMReadOnlyControl> RefControl = default!;

        private ReadOnlyControl Control { get; set; } = default!;
        private bool _isNumeric = false;

        
        /// <summary>
        /// A null Parameters or Parameters.Control keeps the previous Control instead of clearing
        /// it.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (Parameters?.Control != null)
            {
                Control = (ReadOnlyControl)Parameters.Control;
            }
        }



        protected override async Task OnInitializedAsync()
        {

            await base.OnInitializedAsync();
            Control = (ReadOnlyControl)Parameters.Control;

            // if DecimalDigits is not set, use the default value from State.SystemInfo
            if (!(Control.DecimalDigits > 0))
                Control.DecimalDigits = State.SystemInfo.DecimalDigits > 0 ? State.SystemInfo.DecimalDigits : 2;
            if (Control?.ControlValue != null)
            {               
                // The comparison is case-sensitive, so only the exact string "FILE" switches the
                // view mode to Input.
                if (Control.DataType.Equals("FILE"))
                {
                    Control.ViewMode = MethodViewMode.Input;
                }
                
                LoadContextValue();
            }

            // Only NUMERIC and MONEY are matched, in any letter case. PERCENTAGE is formatted as a
            // number by GetDefaultValue but gets no copy button.
            _isNumeric = Control.DataType.Equals("NUMERIC", StringComparison.InvariantCultureIgnoreCase) || Control.DataType.Equals("MONEY", StringComparison.InvariantCultureIgnoreCase);
            Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
        }

        /// <summary>
        /// Any exception is written to the console and swallowed, so a bad value does not stop
        /// initialisation. The method always returns a completed task.
        /// </summary>
        protected override Task LoadContextValue()
        {
            try
            {
                if (Control != null)
                {
                    // When ControlValue.item is null, the current ValueString and formatting are
                    // left unchanged.
                    if (Control.ControlValue.item != null)
                    {
                        Control.ValueString = GetDefaultValue(Control.ControlValue.item.value, Control.DataType);
                        // ValueDecimalStr receives the already formatted string here, whereas
                        // SetVal fills it from the raw value.
                        Control.ValueDecimalStr = Control.ValueString;
                        Control.SetFormattedValue();
                        StateHasChanged();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return Task.CompletedTask;
        }

        private string GetDefaultValue(string itemValue, string datatype)
        {
            string result = "";
            // The cases match exact uppercase names only. A lowercase "numeric" falls to default,
            // and the raw item value passes through unformatted.
            switch (datatype)
            {
                case "DATE":
                case "DATETIME":
                    result = itemValue.GetValueStringFormatted(datatype, true);
                    break;
                case "MONEY":
                case "NUMERIC":
                case "PERCENTAGE":
                    // Numeric kinds are formatted with the control's DecimalDigits.
                    result = itemValue.GetValueStringFormatted(datatype, true, Control.DecimalDigits);
                    break;

                default:
                    result = itemValue;
                    break;
            }
            return result;
        }

        protected async override Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
        {
            await base.LoadControlValueAsync(triggerValue, isSearch);
            // The change event on the hidden input lets page script react to the newly loaded
            // value, and Loaded is set after that.
            await JS.ElementTriggerEvent("#mm-readonly-" + Control.ClientId, "change");          
            Control.Loaded = true;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                RefControl = DotNetObjectReference.Create(this);               
                await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
                base.OnAfterRenderAsync(firstRender);

            }

        }

        /// <summary>
        /// Returns null when Control is null; otherwise the value comes from the control's
        /// type-aware getter.
        /// </summary>
        [JSInvokable("GetVal")]
        public override object GetVal()
        {
            return Control?.GetValueByType();
        }

        [JSInvokable("SetVal")]
        public override async Task SetVal(object value)
        {
            await base.SetVal(value);
            // ValueDecimalStr is filled from the raw value passed in, and SetFormattedValue then
            // runs on it, before re-rendering.
            Control.ValueDecimalStr = value.OrEmpty("");
            Control.SetFormattedValue();          
            StateHasChanged();
        }

        /// <summary>
        /// While Control is null, only the loading placeholder is rendered. The sequence numbers
        /// must stay unique and fixed per source position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            base.BuildRenderTree(builder);
            if (Control != null)
            {
                builder.OpenComponent<MMNonInteractiveContainer>(0);
                builder.AddAttribute(1, "Control", Control);
                builder.AddAttribute(2, "IsLoading", Control.IsLoading);
                // The container shows the name only outside read-only mode, while
                // AttributeManagement below gets the opposite flag, so exactly one of them labels
                // the value.
                builder.AddAttribute(3, "ShowName", !IsReadOnly());

                RenderFragment methodControl = builder2 =>
                {
                    builder2.OpenElement(5, "div");
                    builder2.AddAttribute(6, "class", "mm-ctrl-read-only-container " + (Control.IsLoading ? "d-none" : ""));
                    builder2.AddAttribute(7, "b-olkeikdv4r");
                    builder2.OpenElement(8, "div");
                    builder2.AddAttribute(9, "tabindex", "-1");
                    builder2.AddAttribute(10, "id", Control.ClientId);
                    builder2.AddAttribute(11, "b-olkeikdv4r");
                    builder2.OpenComponent<AttributeManagement>(12);
                    builder2.AddAttribute(13, "ReadOnlyControl", Control);
                    builder2.AddAttribute(14, "ShowName", IsReadOnly());
                    builder2.CloseComponent();
                    builder2.AddMarkupContent(15, "\r\n                    ");
                    builder2.OpenElement(16, "input");
                    builder2.AddAttribute(17, "id", "mm-readonly-" + Control?.ClientId);
                    builder2.AddAttribute(18, "type", "hidden");
                    builder2.AddAttribute(19, "value", BindConverter.FormatValue(Control.ValueString));
                    // The binder writes the input's value back into ValueString on change, so a
                    // change event carrying a new value updates the control.
                    builder2.AddAttribute(20, "onchange", EventCallback.Factory.CreateBinder(this, (string newValue) => Control.ValueString = newValue, Control.ValueString));
                    builder2.SetUpdatesAttributeName("value");
                    builder2.AddAttribute(21, "b-olkeikdv4r");
                    builder2.CloseElement();
                    builder2.CloseElement();
                    builder2.AddMarkupContent(22, "\r\n\r\n                ");
                    builder2.OpenElement(23, "div");
                    builder2.AddAttribute(24, "class", "mm-copy-value-readonly");
                    builder2.AddAttribute(25, "b-olkeikdv4r");
                    // The copy button appears only for NUMERIC or MONEY controls with a non-empty
                    // ValueString that are not read-only.
                    if (_isNumeric && !string.IsNullOrEmpty(Control?.ValueString) && !IsReadOnly())
                    {
                        builder2.OpenComponent<MMCopyText>(26);
                        builder2.AddAttribute(27, "ClientId", Control?.ClientId);
                        // The copied and announced text is ValueDecimalStr, not ValueString, with
                        // an empty string used when it is null.
                        builder2.AddAttribute(28, "TextToCopy", Control?.ValueDecimalStr ?? "");
                        builder2.AddAttribute(29, "TitleButton", $"{Localizer["Copy value"]}: {Control?.ValueDecimalStr}");
                        builder2.AddAttribute(30, "AriaLabel", $"{Control.DisplayName}, {Localizer["Copy value"]}: {Control?.ValueDecimalStr}");
                        builder2.CloseComponent();
                    }
                    builder2.CloseElement();
                    builder2.CloseElement();
                };

                builder.AddAttribute(4, "MethodControl", methodControl);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MMControlLoading>(31);
                builder.CloseComponent();
            }
        }



    }
}
