/*
 * Wraps a numeric text box that shows a value as a percentage from 0 to 100 but stores and saves
 * it as a fraction. On init it casts the base control and builds an accessible label from the
 * display name, the required marker and keyboard instructions. It then seeds Value and loads the
 * context value, which multiplies a stored fraction by 100 for display. Typed input and committed
 * value changes reach AutoSaveControl, which divides a clone's ValueString by 100 before handing
 * it to MethodStorage. ControlValueChanged keeps Value in step with outside changes, and after the
 * first render the component registers itself with JavaScript for GetVal and SetVal.
 */
using System;
using System.Dynamic;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using AnyClone;
using Metis.Domain.Common;
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Extensions;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Pages.Model.InputControl;
using SharedUI.Shared.Common;
using SharedUI.Shared.Methods.Filters;
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components.Web;
using Path = System.IO.Path;

namespace SharedUI.Shared.Methods.Controls
{
    public class MMPercentageControl : MMBaseControl, IDisposable
    {
        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; }
        /// <summary>
        /// The same object as BControl, cast once in OnInitializedAsync.
        /// </summary>
        private PercentageControl Control { get; set; }
        /// <summary>
        /// Used as aria-describedby when there is no hint text: the control's DisplayName followed
        /// by '-error'.
        /// </summary>
        private string _ariaDescribedBy;
        protected string MinValue { get; set; }
        /// <summary>
        /// The number bound to the text box, in percent units; LoadContextValue and
        /// ControlValueChanged set it to the stored fraction times 100.
        /// </summary>
        private double? Value;
        public DotNetObjectReference<MMPercentageControl> RefControl;
        private string label;
        private string instructions;

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            Control = (PercentageControl)BControl;
            _ariaDescribedBy = Control?.DisplayName + "-error";
            // The leading space separates the instructions from the label text they are appended
            // to.
            instructions = Localizer[" Up arrow - Increments the value with a predefined step. Down arrow - Decrements the value with a predefined step."];
            label = Control?.DisplayName + ((Control?.Required ?? false) ? Localizer["(required)"] : "") + instructions;
            // DefaultValue is tried first, and ValueString is used only when DefaultValue is null
            // or not a double. Either is taken without the ×100, and LoadContextValue, which runs
            // next, may overwrite it. Example: DefaultValue '0.3' gives Value 0.3 here, then 30
            // when there is no ControlValue.
            if (Control?.DefaultValue is not null && double.TryParse(Control?.DefaultValue.ToString(), out double val))
            {
                Value = val;
            }
            else if (Control?.ValueString is not null && double.TryParse(Control.ValueString.ToString(), out val))
            {
                Value = val;
            }

            // The override returns an already completed task, so it runs in full before Loaded is
            // set, even without await.
            LoadContextValue();
            Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
        }
        /// <summary>
        /// Turns a stored fraction into percent for both Value and ValueString, e.g. item value
        /// '0.25' gives Value 25 and ValueString '25'. An empty item clears ValueString but leaves
        /// Value as it was, and text that fails double.TryParse changes nothing. Without a
        /// ControlValue, a DefaultValue that IsUseful accepts is converted the same way.
        /// </summary>
        protected override Task LoadContextValue()
        {
            if (Control?.ControlValue is not null)
            {
                if (Control?.ControlValue.item is not null)
                {
                    if (string.IsNullOrEmpty(Control?.ControlValue.item.value))
                    {
                        Control.ValueString = "";
                    }
                    else
                    {
                        if (double.TryParse(Control?.ControlValue.item.value, out double val))
                        {
                            Value = val * 100;
                            Control.ValueString = ToPercentageValueString(val);
                        }
                    }
                }
            }
            else
            {
                if (Control != null && Control.DefaultValue.IsUseful())
                {
                    if (double.TryParse(Control.DefaultValue.ToString(), out double val))
                    {
                        Value = val * 100;
                        Control.ValueString = ToPercentageValueString(val);
                    }
                }
            }

            return Task.CompletedTask;
        }
        private string ToPercentageValueString(double number)
        {
            // Uses the current culture, e.g. 0.5 gives '50'.
            return (number * 100).ToString();
        }
        /// <summary>
        /// Ignores the passed ids and context and uses BControl's MethodOid and Oid with the
        /// state's current context XPath and Identity; only the filter is passed through.
        /// ValueString is cleared before the load, and nothing loads without a control.
        /// </summary>
        protected override async Task LoadValueAsync(int methodOid, int controlOid, string filter, string contextXPath, string contextIdentity)
        {
            if (Control != null)
            {
                Control.ValueString = "";
                await base.LoadValueAsync(BControl.MethodOid, BControl.Oid, filter, State?.CurrentContext?.XPath, State?.CurrentContext?.Identity);
            }
        }
        /// <summary>
        /// Copies the bound Value, in percent units, into ValueString as text and saves it;
        /// AutoSaveControl then divides it by 100.
        /// </summary>
        private void ValueChangeHandler()
        {
            if (Control != null)
            {
                Control.ValueString = Value.OrEmpty().ToString();
                AutoSaveControl();
            }

        }
        protected void LocalChangingValue(ChangeEventArgs e)
        {
            // Typed text is kept as the displayed percentage; AutoSaveControl saves it as a fraction.
            // Example: "25" is saved as "0.25". Text that is not a number is ignored here.
            if (!double.TryParse(e.Value?.ToString()?.Replace("%", "").Trim(), out double typed))
            {
                return;
            }
            // Example: ' 40 % ' loses the sign, is trimmed to '40' and is parsed as 40, so
            // ValueString becomes '40'.
            Control.ValueString = typed.ToString();
            AutoSaveControl();

        }
        protected override void AutoSaveControl()
        {
            // Validation runs even in read-only mode, which refreshes the control's valid state,
            // but only an editable control is saved.
            Control.IsValid();
            if (IsReadOnly())
            {

            }
            else
            {
                // The division by 100 is done on a clone, so that the bound control keeps its own
                // ValueString while the saved copy holds value / 100. Example: "50" is saved as
                // "0.5", and an emptied field is saved empty.
                var controlclone = Control.Clone();
                if (!string.IsNullOrEmpty(controlclone.ValueString))
                    controlclone.ValueString = Convert.ToString(Convert.ToDouble(controlclone.ValueString) / 100);
                // A null MethodStorage skips the save, and a null Parameters or MethodContext
                // passes a null identity.
                MethodStorage?.AutoSaveHandler(Parameters?.MethodContext?.Identity, controlclone);
            }

        }
        protected override Task ControlValueChanged(object sender, ControlValueEventArg e)
        {
            Value = Convert.ToDouble(e.Value) * 100;
            if (Control.IsRecoveringData)
            {
                SetVal(e.Value);
                Control.IsRecoveringData = false;
            }
            return Task.CompletedTask;
        }
        protected override async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
        {
            await base.LoadControlValueAsync(triggerValue, isSearch);

            // Pairs with OnInitializedAsync: an observing control becomes loaded only after its
            // value has been fetched.
            Control.Loaded = true;
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                RefControl = DotNetObjectReference.Create(this);
                // Registration uses BControl's ClientId and prefix with null checks, once per
                // component on the first render.
                await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
                await InitValidation();
                base.OnAfterRenderAsync(firstRender);
            }
        }

        [JSInvokable("GetVal")]
        public override object GetVal()
        {
            if (Control != null)
            {
                // Returns the control value typed as float by passing 0f, or a float 0 when there
                // is no control.
                var valor = Control.GetStrongValueByType(0f);
                return valor;
            }
            return (float)0;
        }
        [JSInvokable("SetVal")]
        public override async Task SetVal(object value)
        {
            await base.SetVal(value);
            // Value is not changed here; StateHasChanged re-renders because a call from JavaScript
            // does not do so on its own.
            Control.SetFormattedValue();
            StateHasChanged();
        }

        #region Render
        /// <summary>
        /// The editable Syncfusion box and the AttributeManagement read-only view are both
        /// rendered, and IsReadOnly hides one of them with d-none. Until Control is set, a loading
        /// placeholder is shown instead.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            base.BuildRenderTree(__builder);

            if (Control != null)
            {
                //inputs
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "b-c6pe148moa");
                //normal pages
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", IsReadOnly() ? "d-none" : "");
                __builder.AddAttribute(4, "b-c6pe148moa");
                __builder.OpenComponent<MMControlContainer>(5);
                __builder.AddAttribute(6, "InputControl", Control);
                __builder.AddAttribute(7, "IsLoading", Control.IsLoading);
                __builder.AddAttribute(8, "MethodControl", (RenderFragment)(__builder2 =>
                {
                    //content
                    __builder2.OpenElement(9, "div");
                    __builder2.AddAttribute(10, "class", "control-section");
                    __builder2.AddAttribute(11, "b-c6pe148moa");
                    __builder2.OpenElement(12, "div");
                    __builder2.AddAttribute(13, "class", "control-wrapper " + (Control.IsLoading ? "d-none" : ""));
                    __builder2.AddAttribute(14, "b-c6pe148moa");
                    __builder2.OpenComponent<Syncfusion.Blazor.Inputs.SfNumericTextBox<double?>>(15);
                    // A custom format with a literal '%' suffix, with limits of 0 and 100 in
                    // percent units.
                    __builder2.AddAttribute(16, "Format", "### '%'");
                    __builder2.AddAttribute(17, "Max", (double?)100);
                    __builder2.AddAttribute(18, "Min", (double?)0);
                    // An invalid control gets mm-is-invalid; the transparent inline border below
                    // applies only while it is valid.
                    __builder2.AddAttribute(19, "class", Control.IsValidControl ? "form-control-lg" : "form-control-lg mm-is-invalid");
                    __builder2.AddAttribute(20, "aria-describedby", Control.HasHintText ? "hint-text-" + Control.ClientId : _ariaDescribedBy);
                    __builder2.AddAttribute(21, "id", Control?.ClientId);
                    __builder2.AddAttribute(22, "name", Control?.DisplayName);
                    __builder2.AddAttribute(23, "required", Control?.Required);
                    __builder2.AddAttribute(24, "readonly", Control?.ReadOnly);
                    __builder2.AddAttribute(25, "style", Control.IsValidControl ? "border-color: transparent !important;" : "");
                    __builder2.AddAttribute(26, "maxlength", Control?.MaxLength);
                    __builder2.AddAttribute(27, "type", "numeric");
                    __builder2.AddAttribute(28, "data-role", "numerictextbox");
                    __builder2.AddAttribute(29, "role", "spinbutton");
                    __builder2.AddAttribute(30, "aria-label", label);
                    __builder2.AddAttribute(31, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
                    __builder2.AddAttribute(32, "Value", Value);
                    // Two-way binding writes the box's number back into Value; saving comes from
                    // the events child below.
                    __builder2.AddAttribute(33, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<double?>(this, __value => Value = __value));
                    __builder2.AddAttribute(34, "ValueExpression", (System.Linq.Expressions.Expression<Func<double?>>)(() => Value));
                    __builder2.AddAttribute(35, "ChildContent", (RenderFragment)((__builder3) =>
                    {
                    __builder3.OpenComponent<Syncfusion.Blazor.Inputs.NumericTextBoxEvents<double?>>(36);
                    // ValueChange saves the committed number through ValueChangeHandler, while
                    // OnInput saves each typed value through LocalChangingValue, so one edit can
                    // reach AutoSaveControl by both routes.
                    __builder3.AddAttribute(37, "ValueChange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.ChangeEventArgs<double?>>(this, ValueChangeHandler));
                    __builder3.AddAttribute(38, "OnInput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ChangeEventArgs>(this, LocalChangingValue));
                    __builder3.CloseComponent();
                       }));
                    __builder2.CloseComponent();

                    __builder2.CloseElement();

                    __builder2.CloseElement();

                }));
                __builder.CloseComponent();
                __builder.CloseElement();

                //readonly
                __builder.AddMarkupContent(39, "\r\n\r\n        ");
                __builder.OpenElement(40, "div");
                // The id is the ClientId with '-m-readonly' appended, to tell the read-only view
                // apart from the input.
                __builder.AddAttribute(41, "id", Control.ClientId + "-m-readonly");
                __builder.AddAttribute(42, "class", IsReadOnly() ? "" : "d-none");
                __builder.AddAttribute(43, "b-c6pe148moa");
                __builder.OpenComponent<AttributeManagement>(44);
                __builder.AddAttribute(45, "Control", Control);
                __builder.CloseComponent();
                __builder.CloseElement();

                //close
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
