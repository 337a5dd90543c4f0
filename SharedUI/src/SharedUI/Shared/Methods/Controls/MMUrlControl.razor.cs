/*
 * Renders a URL input for the UrlControl held in BControl, wrapped in MMControlContainer, next to
 * a read-only view. Initialization marks the control loaded unless the model reports it observing
 * another control, in which case LoadControlValueAsync marks it loaded once the base has loaded
 * its value. On first render a .NET reference is registered with JavaScript and validation is set
 * up before the base after-render logic starts. Edits flow back through the onchange binder into
 * Control.ValueString, while input and blur events go to handlers from the base class.
 */
using Metis.Domain.Common.Controls;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using SharedUI.Helpers;
using System;
using System.Threading.Tasks;

namespace SharedUI.Shared.Methods.Controls
{
    public partial class MMUrlControl : MMBaseControl
    {
        private UrlControl Control { get; set; }
        /// <summary>
        /// Created on first render and passed to JavaScript so script code can call back into this
        /// instance.
        /// </summary>
        public DotNetObjectReference<MMUrlControl> RefControl;

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // Direct cast: any BControl that is not a UrlControl throws InvalidCastException here.
            Control = (UrlControl)BControl;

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
                RefControl = DotNetObjectReference.Create(this);
                await JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());
                await InitValidation();


                // The base after-render task is started without being awaited, and only on the
                // first render.
                _ = base.OnAfterRenderAsync(firstRender);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            base.BuildRenderTree(builder);

            if (Control == null)
            {
                builder.OpenComponent<MMControlLoading>(26);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(0, "div");

            builder.OpenElement(1, "div");
            // Both the editable container and the read-only view are rendered; d-none hides
            // whichever one does not match IsReadOnly().
            builder.AddAttribute(2, "class", IsReadOnly() ? "d-none" : "");
            builder.OpenComponent<MMControlContainer>(3);
            builder.AddAttribute(4, "InputControl", Control);
            builder.AddAttribute(5, "IsLoading", Control.IsLoading);
            // BuildUrlInput goes in as a render fragment so the container places the input; that
            // fragment uses its own sequence numbers 7 to 19.
            builder.AddAttribute(6, "MethodControl", (RenderFragment)BuildUrlInput);
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(20, "\r\n\r\n        ");

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "id", Control.ClientId + "-m-readonly");
            builder.AddAttribute(23, "class", IsReadOnly() ? "" : "d-none");
            builder.OpenComponent<SharedUI.Shared.Common.AttributeManagement>(24);
            builder.AddAttribute(25, "Control", Control);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void BuildUrlInput(RenderTreeBuilder builder)
        {
            // A valid, loaded control yields "form-control mm-input form-control-lg" plus two
            // trailing spaces; an invalid control that is loading adds "mm-is-invalid d-none".
            var invalidClass = Control.IsValidControl ? "" : "mm-is-invalid";
            var loadingClass = Control.IsLoading ? "d-none" : "";

            builder.OpenElement(7, "input");
            builder.AddAttribute(8, "class", "form-control mm-input form-control-lg " + invalidClass + " " + loadingClass);
            builder.AddAttribute(9, "id", Control?.ClientId);
            builder.AddAttribute(10, "name", Control?.DisplayName);
            builder.AddAttribute(11, "type", "url");
            builder.AddAttribute(12, "required", Control?.Required);
            builder.AddAttribute(13, "readonly", Control?.ReadOnly);
            builder.AddAttribute(14, "style", Control?.Style);
            builder.AddAttribute(15, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
            builder.AddAttribute(16, "oninput", (Action<ChangeEventArgs>)ChangingValue);
            builder.AddAttribute(17, "aria-describedby", Control?.DisplayName + "-error");
            // The value attribute, the onchange binder and SetUpdatesAttributeName form the
            // two-way binding: a change event writes the new text into Control.ValueString and the
            // renderer keeps the DOM value in step.
            builder.AddAttribute(18, "value", BindConverter.FormatValue(Control.ValueString));
            builder.AddAttribute(19, "onchange", EventCallback.Factory.CreateBinder(this, value => Control.ValueString = value, Control.ValueString));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        }
    }

}
