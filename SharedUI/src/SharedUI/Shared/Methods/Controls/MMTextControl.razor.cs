/*
 * Renders a single-line text input bound to the control's ValueString, which becomes a password
 * input when the control is marked encrypted, with a counter under it. Initialization casts the
 * base control, sets the counter from the current value and marks the control loaded unless it
 * observes another control. Typing goes to ChangingValue, and a committed change writes back to
 * ValueString. After the first render the component registers with script and sets up validation.
 * The editable input and a read-only AttributeManagement view are both rendered, and IsReadOnly()
 * hides one of them.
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

public class MMTextControl: MMBaseControl
{
    [Inject]
    IStringLocalizer<Resources> Localizer { get; set; }

    /// <summary>
    /// Cast from BControl during initialization; null before that, which sends BuildRenderTree to
    /// the loading placeholder.
    /// </summary>
    private TextControl Control { get; set; } = null!;

    public DotNetObjectReference<MMTextControl>? RefControl;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        Control = (TextControl)BControl;

        // Sets CharCount from the loaded text so the counter label starts out correct.
        CharCounter(Control.ValueString);

        // An observing control stays unloaded until LoadControlValueAsync sets the flag after the
        // base load.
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

            // Done only on the first render, so one reference is registered under the client id
            // and prefix before validation starts.
            RefControl = DotNetObjectReference.Create(this);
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
                fieldBuilder.AddAttribute(10, "class", "mm-form-floating");
                fieldBuilder.AddAttribute(11, "b-r2o5bq5vw2");

                fieldBuilder.OpenElement(12, "input");
                // The input is hidden while loading; mm-is-invalid appears only when the control
                // fails validation.
                fieldBuilder.AddAttribute(13, "class", "form-control form-control-lg mm-input " + (Control.IsValidControl ? "" : "mm-is-invalid") + " " + (Control.IsLoading ? "d-none" : ""));
                fieldBuilder.AddAttribute(14, "id", BControl?.ClientId);
                fieldBuilder.AddAttribute(15, "aria-describedby", Control.HasHintText ? "hint-text-" + Control.ClientId : "");
                fieldBuilder.AddAttribute(16, "name", Control?.DisplayName);
                // An encrypted control renders as a password input so the characters are masked; a
                // null control falls back to "text" through the ?? operator.
                fieldBuilder.AddAttribute(17, "type", (Control?.Encrypted ?? false) ? "password" : "text");
                fieldBuilder.AddAttribute(18, "required", (object?)Control?.Required);
                // The control's own ReadOnly flag makes the input non-editable. It is separate
                // from IsReadOnly(), which swaps the whole editable view for the read-only view.
                fieldBuilder.AddAttribute(19, "readonly", (object?)Control?.ReadOnly);
                fieldBuilder.AddAttribute(20, "style", Control?.Style);
                // The browser itself stops input at MaxLength, so the counter below cannot go past
                // its limit through typing.
                fieldBuilder.AddAttribute(21, "maxlength", (object?)Control?.MaxLength);
                fieldBuilder.AddAttribute(22, "is-required", Control?.Required.ToString());
                fieldBuilder.AddAttribute(23, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
                // Each keystroke reaches ChangingValue, while ValueString is assigned only by the
                // onchange binder when the edit is committed.
                fieldBuilder.AddAttribute(24, "oninput", (Action<ChangeEventArgs>)ChangingValue);
                fieldBuilder.AddAttribute(25, "value", BindConverter.FormatValue(Control!.ValueString));
                fieldBuilder.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, value => Control.ValueString = value, Control.ValueString));
                // Marks value as the attribute the onchange binder updates, so the renderer keeps
                // the element and ValueString in step.
                fieldBuilder.SetUpdatesAttributeName("value");
                fieldBuilder.AddAttribute(27, "b-r2o5bq5vw2");
                fieldBuilder.CloseElement();

                // Counter shown only when editable. Example: CharCount 7 with MaxLength 50 gives
                // "7/50".
                if (!IsReadOnly())
                {
                    fieldBuilder.OpenElement(28, "label");
                    fieldBuilder.AddAttribute(29, "for", Control?.ClientId);
                    fieldBuilder.AddAttribute(30, "style", "font-size:xx-small");
                    fieldBuilder.AddAttribute(31, "b-r2o5bq5vw2");
                    fieldBuilder.AddContent(32, CharCount);
                    fieldBuilder.AddContent(33, "/");
                    fieldBuilder.AddContent(34, (object)Control!.MaxLength);
                    fieldBuilder.CloseElement();
                }

                fieldBuilder.CloseElement();
            };

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "b-r2o5bq5vw2");

            // Both views are always in the tree; d-none on one of them decides which is visible.
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", IsReadOnly() ? "d-none" : "");
            builder.AddAttribute(4, "b-r2o5bq5vw2");
            builder.OpenComponent<MMControlContainer>(5);
            builder.AddAttribute(6, "InputControl", (InputControlBase)Control);
            builder.AddAttribute(7, "IsLoading", (object)Control.IsLoading);
            builder.AddAttribute(8, "MethodControl", methodControl);
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(35, "\r\n\r\n        ");

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "id", Control.ClientId + "-m-readonly");
            builder.AddAttribute(38, "class", IsReadOnly() ? "" : "d-none");
            builder.AddAttribute(39, "b-r2o5bq5vw2");
            builder.OpenComponent<AttributeManagement>(40);
            builder.AddAttribute(41, "Control", (InputControlBase)Control);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<MMControlLoading>(42);
            builder.CloseComponent();
        }
    }
}
