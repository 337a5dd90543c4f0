/*
 * Renders a boolean field as a switch whose state is kept in the control's ValueString as text.
 * Initialization parses that text into CheckValue. A change event flips the value, writes it back
 * and auto-saves. LoadControlValueAsync parses it again after the base load. After the first
 * render the component registers itself with script and starts validation, and rendering shows
 * either the editable switch or a read-only view, depending on IsReadOnly().
 */
namespace SharedUI.Shared.Methods.Controls;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Metis.Domain.Common.Controls;
using SharedUI.Helpers;
using SharedUI.Shared.Common;

public class MMSwitchControl: MMBaseControl
{
    /// <summary>
    /// Cast from the Parameters control in OnInitializedAsync and null until then, which is why
    /// BuildRenderTree checks it before use.
    /// </summary>
    private SwitchControl Control { get; set; } = null!;
    string _type { get; set; } = "checkbox";
    /// <summary>
    /// Bool copy of ValueString that feeds the checked attribute; every place that sets it parses
    /// ValueString, and text that does not parse gives false.
    /// </summary>
    bool  CheckValue;
    IDictionary<string, string> attrs = new Dictionary<string, string>();

    /// <summary>
    /// Handle that lets script call back into this instance; it is created only on the first
    /// render.
    /// </summary>
    public DotNetObjectReference<MMSwitchControl>? RefControl;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        Control = (SwitchControl)Parameters?.Control!;
        // The switch starts as its loaded value (or default) says: "true" in any case is on.
        CheckValue = bool.TryParse(Control.ValueString, out var on) && on;

        // The control counts as loaded straight away only when the model reports that it observes
        // no other control; otherwise it stays unloaded until LoadControlValueAsync marks it.
        Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);

    }

    /// <summary>
    /// Toggles the stored text and ignores the checkbox state carried by the event. Example: "True"
    /// parses to true and becomes "False"; null or "yes" fails to parse, gives false, and becomes
    /// "True".
    /// </summary>
    void SetValueString()
    {
        bool.TryParse(Control.ValueString, out CheckValue);
        CheckValue = !CheckValue;
        // bool.ToString writes "True" or "False", so the value written here always parses back.
        Control.ValueString = CheckValue.ToString();
        AutoSaveControl();
    }

    protected override async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
    {
        await base.LoadControlValueAsync(triggerValue, isSearch);
        // Parsed after the base load so the switch shows whatever ValueString now holds; text that
        // does not parse turns it off.
        bool.TryParse(Control.ValueString, out CheckValue);
        Control.Loaded = true;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {

            RefControl = DotNetObjectReference.Create(this);
            // Registered under the control's client id and prefix, and before validation is set
            // up.
            await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());

            await InitValidation();
            base.OnAfterRenderAsync(firstRender);
        }


    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        base.BuildRenderTree(builder);

        if (Control is not null)
        {
            RenderFragment methodControl = fieldBuilder =>
            {
                fieldBuilder.OpenElement(9, "div");
                fieldBuilder.AddAttribute(10, "class", "form-check form-switch");
                fieldBuilder.AddAttribute(11, "style", "margin-bottom:25px;");
                fieldBuilder.AddAttribute(12, "b-jrf4o9luwa");

                fieldBuilder.OpenElement(13, "input");
                fieldBuilder.AddAttribute(14, "class", "form-check-input " + (Control.IsValidControl ? "" : "mm-is-invalid"));
                fieldBuilder.AddAttribute(15, "style", "width:65px !important;height:35px !important;");
                fieldBuilder.AddAttribute(16, "type", "checkbox");
                fieldBuilder.AddAttribute(17, "role", "switch");
                fieldBuilder.AddAttribute(18, "id", Control?.ClientId);
                fieldBuilder.AddAttribute(19, "aria-describedby", Control!.HasHintText ? "hint-text-" + Control.ClientId : "");
                fieldBuilder.AddAttribute(20, "name", Control?.DisplayName);
                // With a bool value Blazor adds required only when it is true, while is-required
                // keeps "True" or "False" in the markup either way.
                fieldBuilder.AddAttribute(21, "required", (object?)Control?.Required);
                fieldBuilder.AddAttribute(22, "is-required", Control?.Required.ToString());
                fieldBuilder.AddAttribute(23, "checked", CheckValue);
                fieldBuilder.AddAttribute(24, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetValueString));
                fieldBuilder.AddAttribute(25, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
                fieldBuilder.AddAttribute(26, "b-jrf4o9luwa");
                fieldBuilder.CloseElement();

                fieldBuilder.CloseElement();
            };

            // Both views are always rendered and one is hidden with d-none, so a change in
            // IsReadOnly() only swaps the classes.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "b-jrf4o9luwa");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", IsReadOnly() ? "d-none" : "");
            builder.AddAttribute(4, "b-jrf4o9luwa");
            builder.OpenComponent<MMControlContainer>(5);
            builder.AddAttribute(6, "InputControl", (InputControlBase)Control);
            builder.AddAttribute(7, "IsLoading", (object)Control.IsLoading);
            builder.AddAttribute(8, "MethodControl", methodControl);
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(27, "\r\n\r\n        ");

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "id", Control.ClientId + "-m-readonly");
            builder.AddAttribute(30, "class", IsReadOnly() ? "" : "d-none");
            builder.AddAttribute(31, "b-jrf4o9luwa");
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
