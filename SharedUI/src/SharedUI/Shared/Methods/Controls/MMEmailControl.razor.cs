/*
 * Renders an email input for a form control and shows a mailto link instead when the control is
 * read-only. Initialization casts the shared base control and marks it not loaded if it observes
 * another control; LoadControlValueAsync sets it loaded after the base load. After the first
 * render the component registers a .NET reference with script and sets up validation. Each
 * keystroke goes to ChangingValue, and the change event writes the committed text into
 * Control.ValueString.
 */
using Metis.Domain.Common.Controls;
using Metis.Domain.Models.Control.Emails;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Localization;
using System;
using System.Threading.Tasks;

namespace SharedUI.Shared.Methods.Controls
{
    public class MMEmailControl : MMBaseControl
    {
        [Inject]
        IStringLocalizer<Resources> Localizer { get; set; }
        Metis.Domain.Common.Controls.EmailControl Control { get; set; }

        public DotNetObjectReference<MMEmailControl> RefControl = null;

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // The explicit cast requires BControl to be an EmailControl, and the next line reads
            // Control without a null check, so BControl must be set before initialization.
            Control = (Metis.Domain.Common.Controls.EmailControl)BControl;
            Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
        }
        protected async override Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
        {
            await base.LoadControlValueAsync(triggerValue, isSearch);
            Control.Loaded = true;
        }

        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Created only on the first render and handed to script under the control's client
                // id and prefix.
                RefControl = DotNetObjectReference.Create(this);
                await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
                await InitValidation();
                // The base call is discarded rather than awaited, so this method completes without
                // waiting for it.
                _ = base.OnAfterRenderAsync(firstRender);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            base.BuildRenderTree(builder);
            // Shows the loading placeholder while Control is null. Otherwise it emits both the
            // input and the read-only link, and IsReadOnly decides which one gets d-none.
            if (Control != null)
            {
                builder.OpenElement(0, "div");
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", IsReadOnly() ? "d-none" : "");
                builder.OpenComponent<MMControlContainer>(3);
                builder.AddAttribute(4, "InputControl", Control);
                builder.AddAttribute(5, "IsLoading", Control.IsLoading);
                builder.AddAttribute(6, "MethodControl", (RenderFragment)(inputBuilder =>
                {
                    inputBuilder.OpenElement(7, "input");
                    inputBuilder.AddAttribute(8, "class", "form-control form-control-lg mm-input " + (Control.IsValidControl ? "" : "mm-is-invalid"));
                    inputBuilder.AddAttribute(9, "id", Control?.ClientId);
                    inputBuilder.AddAttribute(10, "name", Control?.DisplayName);
                    inputBuilder.AddAttribute(11, "type", "email");
                    inputBuilder.AddAttribute(12, "required", (object)Control?.Required);
                    inputBuilder.AddAttribute(13, "readonly", (object)Control?.ReadOnly);
                    inputBuilder.AddAttribute(14, "style", Control?.Style);
                    inputBuilder.AddAttribute(15, "maxlength", (object)Control?.MaxLength);
                    inputBuilder.AddAttribute(16, "is-required", Control?.Required.ToString());
                    inputBuilder.AddAttribute(17, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
                    // Runs ChangingValue on every keystroke, while the onchange binder below
                    // updates ValueString only when the field commits a change.
                    inputBuilder.AddAttribute(18, "oninput", (Action<ChangeEventArgs>)ChangingValue);
                    inputBuilder.AddAttribute(19, "aria-describedby", Control.HasHintText ? "hint-text-" + Control.ClientId : "");
                    inputBuilder.AddAttribute(20, "value", BindConverter.FormatValue(Control.ValueString));
                    // The binder writes the committed text into ValueString, and
                    // SetUpdatesAttributeName marks value as updated by this handler so the
                    // renderer diffs against the browser's current text.
                    inputBuilder.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Control.ValueString = value, Control.ValueString));
                    inputBuilder.SetUpdatesAttributeName("value");
                    inputBuilder.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "id", Control.ClientId + "-m-readonly");
                builder.AddAttribute(24, "class", IsReadOnly() ? "" : "d-none");
                builder.OpenElement(25, "a");
                // With a null or empty value, the link is just mailto: with no address and no
                // visible text.
                builder.AddAttribute(26, "href", "mailto:" + Control?.ValueString);
                builder.AddContent(27, Control?.ValueString);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<MMControlLoading>(28);
                builder.CloseComponent();
            }
        }
    }
}
