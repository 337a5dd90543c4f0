/*
 * Renders a checkbox for a method control and keeps the bool CheckValue in step with the control's
 * string ValueString, which it normalizes to "true" or "false". Initialization casts the base
 * control, normalizes its value and sets Loaded to the negation of IsObserverOfAnyControl; when
 * that call returns true, Loaded stays false until LoadControlValueAsync sets it. The first render
 * registers a .NET reference with script and sets up validation. A user click toggles the value,
 * auto-saves and re-renders. An external SetVal goes through the base and then normalizes again.
 */
using System.Threading.Tasks;
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Methods;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Shared.Common;

namespace SharedUI.Shared.Methods.Controls;

public class MMCheckboxControl : MMBaseControl
{
    /// <summary>
    /// Holds the checked state behind the input; it must match ValueString, so every path that
    /// changes one resets the other.
    /// </summary>
    private bool CheckValue;
    /// <summary>
    /// Created on the first render and handed to script so client code can call back into this
    /// instance.
    /// </summary>
    public DotNetObjectReference<MMCheckboxControl> RefControl;

    [Inject]
    private IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; }

    public CheckboxControl Control { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        // A direct cast, so a BControl that is not a CheckboxControl throws InvalidCastException
        // here.
        Control = (CheckboxControl)BControl;
        SetCheckValue();

        Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
    }


    protected override async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
    {
        await base.LoadControlValueAsync(triggerValue, isSearch);
        Control.Loaded = true;
    }

    private void SetCheckValue()
    {
        if (!string.IsNullOrEmpty(Control?.ValueString))
        {
            // Example: " TRUE " becomes "true" and checks the box, while "yes" or "1" becomes
            // "false".
            var status = Control.ValueString.ToLower().Trim();
            Control.ValueString = status.Equals("true") ? "true" : "false";
            CheckValue = status.Equals("true");
        }
        else
        {
            Control.ValueString = "false";
            CheckValue = false;
        }
    }

    private void SetValueString()
    {
        // Example: false flips to true, and bool.ToString gives "True", which the next two lines
        // lower to "true" so the stored form matches SetCheckValue's.
        CheckValue = !CheckValue;
        Control.ValueString = CheckValue.ToString();
        var isChecked = Control.ValueString.ToLower().Trim();
        Control.ValueString = isChecked.Equals("true") ? "true" : "false";
        // The value is saved before the re-render, so the saved value is the freshly toggled one.
        AutoSaveControl();
        StateHasChanged();
    }


    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The guard keeps reference creation and script registration to one run per component
        // instance.
        if (firstRender)
        {
            RefControl = DotNetObjectReference.Create(this);
            await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
            await InitValidation();
            await base.OnAfterRenderAsync(firstRender);
        }
    }


    public override async Task SetVal(object value)
    {
        await base.SetVal(value);
        // The base stores the raw value (and renders). Normalizing afterwards keeps CheckValue and
        // ValueString in step; rendering again shows the box as it is before its change event reads it.
        SetCheckValue();
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        base.BuildRenderTree(builder);
        // Control is null until OnInitializedAsync assigns it, so a render before then shows the
        // loading placeholder.
        if (Control != null)
        {
            // The sequence numbers are fixed constants, which lets the renderer match elements
            // between renders when diffing.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "b-ers2j4r4ts");
            builder.OpenElement(2, "div");
            // The editable block and the read-only block further down use opposite d-none tests,
            // so only one is visible at a time.
            builder.AddAttribute(3, "class", IsReadOnly() ? "d-none" : "");
            builder.AddAttribute(4, "b-ers2j4r4ts");
            builder.OpenComponent<MMControlContainer>(5);
            builder.AddAttribute(6, "InputControl", (InputControlBase)Control);
            builder.AddAttribute(7, "IsLoading", Control.IsLoading);
            // The fragment is passed to MMControlContainer as MethodControl and runs when that
            // container renders, so it reads Control's state at that moment.
            builder.AddAttribute(8, "MethodControl", (RenderFragment)(content =>
            {
                content.OpenElement(9, "div");
                content.AddAttribute(10, "class", "mm-checkboxes__item " + (Control.IsValidControl ? "" : "is-invalid"));
                content.AddAttribute(11, "b-ers2j4r4ts");
                content.OpenElement(12, "input");
                content.AddAttribute(13, "id", Control?.ClientId);
                content.AddAttribute(14, "class", "mm-checkboxes__input " + (Control.IsValidControl ? "" : "mm-is-invalid") + " " + (Control.IsLoading ? "d-none" : ""));
                content.AddAttribute(15, "type", "checkbox");
                content.AddAttribute(16, "name", Control?.DisplayName);
                content.AddAttribute(17, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, SetValueString));
                // Points at the hint element's id only when the control has hint text, and is
                // empty otherwise.
                content.AddAttribute(18, "aria-describedby", Control.HasHintText ? "hint-text-" + Control.ClientId : "");
                content.AddAttribute(19, "checked", BindConverter.FormatValue(CheckValue, culture: null));
                // The binder writes the browser's checked state back into CheckValue.
                content.AddAttribute(20, "onchange", EventCallback.Factory.CreateBinder(this, value => CheckValue = value, CheckValue, culture: null));
                // This marks "checked" as updated by the element itself, so the renderer compares
                // against the browser's state rather than only its last render.
                content.SetUpdatesAttributeName("checked");
                content.AddAttribute(21, "b-ers2j4r4ts");
                content.CloseElement();
                content.AddMarkupContent(22, "\r\n                        ");
                content.OpenElement(23, "label");
                content.AddAttribute(24, "class", "mm-checkboxes__label");
                content.AddAttribute(25, "for", Control.ClientId + "-all");
                content.AddAttribute(26, "b-ers2j4r4ts");
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n\r\n        ");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "id", Control.ClientId + "-m-readonly");
            builder.AddAttribute(30, "class", IsReadOnly() ? "" : "d-none");
            builder.AddAttribute(31, "b-ers2j4r4ts");
            builder.OpenComponent<AttributeManagement>(32);
            builder.AddAttribute(33, "Control", (InputControlBase)Control);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<MMControlLoading>(34);
            builder.CloseComponent();
        }
    }
}
