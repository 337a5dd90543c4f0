/*
 * Shows a control's value as a hidden input and keeps the two in step with the browser.
 * Initialization casts the base control to HiddenControl and leaves it unloaded while it observes
 * another control; a later value load marks it loaded. After rendering, the component asks the
 * script helper once to fire "change" on the input. The input's binder then copies the input's
 * current value into ValueString. On first render the component also registers a .NET reference so
 * scripts can call back into it.
 */
using Metis.Domain.Common.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Metis.WebUI.Shared;
using SharedUI.Helpers;

namespace SharedUI.Shared.Methods.Controls
{
    public class MMHiddenControl : MMBaseControl
    {
        public DotNetObjectReference<MMHiddenControl> RefControl;
        private bool changeTriggered;
        #region Inject
        [Inject] IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; }
        private HiddenControl Control { get; set; }
        #endregion

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            Control = (HiddenControl)BControl;
            // An observing control waits for the control it depends on, and Loaded turns true only
            // after LoadControlValueAsync has run the base load.
            Control.Loaded = !MethodStorage.Model.IsObserverOfAnyControl(Control);
        }
        protected override async Task LoadControlValueAsync(object? triggerValue, bool isSearch = false)
        {

            await base.LoadControlValueAsync(triggerValue, isSearch);
            Control.Loaded = true;
        }

        /// <summary>
        ///  Запуск события change на контроле
        /// </summary>
        private async void OnLoadControlJs()

        {
            try
            {
                // The selector is "#" plus ClientId, which matches the id of the hidden input
                // rendered below. A failing call is caught and ignored.
                await this.JS.InvokeVoidAsync("mmJs.dotNetHelper.trigger", "#" + Control.ClientId, "change");
            }
            catch (Exception)
            {
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Этот шаблон предотвращает повторную инициализацию компонента,
            // из-за переотрисовки.
            // После завершения инициализации мы вызываем для него базовый метод,
            // чтобы маркер работал только в первый раз.
            if (!changeTriggered && Control != null)
            {
                changeTriggered = true;
                OnLoadControlJs();
            }
            if (firstRender)
            {
                RefControl = DotNetObjectReference.Create(this);

                await this.JS.DotNetHelperAddControl(RefControl, BControl?.ClientId, BControl?.GetPrefix());

                base.OnAfterRenderAsync(firstRender);

            }

        }

        /// <summary>
        /// Рендер HTML разметки на странице
        /// </summary>
        /// <param name="__builder"></param>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            base.BuildRenderTree(__builder);

            // Until OnInitializedAsync has set Control, nothing is rendered beyond the base
            // markup.
            if (Control != null)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "m-method-field-row");
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "m-method-field-input col-12");
                __builder.OpenElement(4, "input");
                __builder.AddAttribute(5, "class", "form-control form-control-lg mm-input");
                __builder.AddAttribute(6, "id", Control?.ClientId);
                __builder.AddAttribute(7, "style", Control?.Style);
                __builder.AddAttribute(8, "type", "hidden");
                __builder.AddAttribute(9, "value", BindConverter.FormatValue(Control.ValueString)
              );
                // A change event writes the input's DOM value into ValueString, and
                // SetUpdatesAttributeName marks value as the attribute that event updates. This is
                // how a value set by script reaches the control after OnLoadControlJs fires the
                // event.
                __builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder(this, __value => Control.ValueString = __value, Control.ValueString));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();

            }
        }




    }
}
