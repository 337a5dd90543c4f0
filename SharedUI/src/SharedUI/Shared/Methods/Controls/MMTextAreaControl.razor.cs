/*
 * Renders a multi-line text field bound to the control's ValueString, with a typed-character
 * counter under it. Initialization casts the base control, seeds the counter from the current
 * value and decides whether the control starts as loaded. Keystrokes go to ChangingValue, the
 * committed value is written back on change, and after the first render the component registers
 * itself with script and starts validation. The editable field and a read-only view are both
 * rendered, and IsReadOnly() decides which one is hidden.
 */
namespace SharedUI.Shared.Methods.Controls;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Metis.Domain.Common.Controls;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Common;

public class MMTextAreaControl: MMBaseControl
{
    [Inject]
    IStringLocalizer<Resources> Localizer { get; set; }

    /// <summary>
    /// Set from BControl in OnInitializedAsync; BuildRenderTree shows the loading placeholder while
    /// it is still null.
    /// </summary>
    public TextAreaControl Control { get; set; } = null!;

    public DotNetObjectReference<MMTextAreaControl>? RefControl;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        Control = (TextAreaControl)BControl;

        // Gives CharCount a starting value from the loaded text, so the counter is correct before
        // the first keystroke.
        CharCounter(Control.ValueString);

        // Marked loaded straight away only when it observes no other control; otherwise
        // LoadControlValueAsync sets the flag once the base load is done.
        Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);

    }

    protected override async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
    {
        await base.LoadControlValueAsync(triggerValue, isSearch);
        Control.Loaded = true;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            if (firstRender)
            {
                // The script-side registration and the validation setup run only once, on the
                // first render.
                RefControl = DotNetObjectReference.Create(this);
                await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());

                await InitValidation();
                base.OnAfterRenderAsync(firstRender);
            }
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
                fieldBuilder.AddAttribute(10, "class", "mm-form-floating");
                fieldBuilder.AddAttribute(11, "b-uy4z1d512o");

                fieldBuilder.OpenElement(12, "textarea");
                // The textarea itself is hidden while loading, and mm-is-invalid is added only
                // when the control is not valid.
                fieldBuilder.AddAttribute(13, "class", "form-control form-control-lg mm-input " + (Control.IsValidControl ? "" : "mm-is-invalid") + " " + (Control.IsLoading ? "d-none" : ""));
                fieldBuilder.AddAttribute(14, "id", BControl?.ClientId);
                fieldBuilder.AddAttribute(15, "aria-describedby", Control.HasHintText ? "hint-text-" + Control.ClientId : "");
                fieldBuilder.AddAttribute(16, "name", Control?.DisplayName);
                fieldBuilder.AddAttribute(17, "is-required", Control?.Required.ToString());
                fieldBuilder.AddAttribute(18, "required", (object?)Control?.Required);
                fieldBuilder.AddAttribute(19, "rows", "3");
                fieldBuilder.AddAttribute(20, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
                // oninput fires on every keystroke and goes to ChangingValue, while the onchange
                // binder below writes ValueString only when the edit is committed.
                fieldBuilder.AddAttribute(21, "oninput", (Action<ChangeEventArgs>)ChangingValue);
                fieldBuilder.AddAttribute(22, "value", BindConverter.FormatValue(Control!.ValueString));
                // The binder assigns the browser's value to ValueString; SetUpdatesAttributeName
                // tells the renderer that this handler updates the value attribute, so the two
                // stay in step.
                fieldBuilder.AddAttribute(23, "onchange", EventCallback.Factory.CreateBinder(this, value => Control.ValueString = value, Control.ValueString));
                fieldBuilder.SetUpdatesAttributeName("value");
                fieldBuilder.AddAttribute(24, "b-uy4z1d512o");
                fieldBuilder.CloseElement();

                // The counter label is left out in read-only mode. Example: with CharCount 12 and
                // MaxLength 500 it reads "12/500".
                if (!IsReadOnly())
                {
                    fieldBuilder.OpenElement(25, "label");
                    fieldBuilder.AddAttribute(26, "for", Control?.ClientId);
                    fieldBuilder.AddAttribute(27, "style", "font-size:xx-small");
                    fieldBuilder.AddAttribute(28, "b-uy4z1d512o");
                    fieldBuilder.AddContent(29, CharCount);
                    fieldBuilder.AddContent(30, "/");
                    fieldBuilder.AddContent(31, (object)Control!.MaxLength);
                    fieldBuilder.CloseElement();
                }

                fieldBuilder.CloseElement();
            };

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "b-uy4z1d512o");

            // The outer div hides the container in read-only mode, and the AttributeManagement
            // view below is shown only then.
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", IsReadOnly() ? "d-none" : "");
            builder.AddAttribute(4, "b-uy4z1d512o");
            builder.OpenComponent<MMControlContainer>(5);
            builder.AddAttribute(6, "InputControl", (InputControlBase)Control);
            builder.AddAttribute(7, "IsLoading", (object)Control.IsLoading);
            builder.AddAttribute(8, "MethodControl", methodControl);
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(32, "\r\n\r\n        ");

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "id", Control.ClientId + "-m-readonly");
            builder.AddAttribute(35, "class", IsReadOnly() ? "" : "d-none");
            builder.AddAttribute(36, "b-uy4z1d512o");
            builder.OpenComponent<AttributeManagement>(37);
            builder.AddAttribute(38, "Control", (InputControlBase)Control);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            // Placeholder used when no control has been cast.
            builder.OpenComponent<MMControlLoading>(39);
            builder.CloseComponent();
        }
    }
}
