using Microsoft.JSInterop;

namespace SharedUI.Helpers
{
    /// <summary>
    /// Calls of the library's script (wwwroot/mm.js, object mmJs).
    /// </summary>
    public static class BrabeniaMethodsJSExtensions
    {
        /// <summary>
        /// Clicks the first element that matches the CSS selector (opens or closes a Bootstrap modal).
        /// </summary>
        public static ValueTask ElementClick(this IJSRuntime js, string selector)
        {
            return js.InvokeVoidAsync("mmJs.elementClick", selector);
        }
        /// <summary>
        /// Registers a control component under its page id and its method's prefix, so the method's
        /// scripts can call its [JSInvokable] members (GetVal, SetVal, ...).
        /// </summary>
        public static ValueTask DotNetHelperAddControl<T>(this IJSRuntime js, DotNetObjectReference<T> reference, string clientId, string prefix) where T : class
        {
            return js.InvokeVoidAsync("mmJs.dotNetHelper.addControl", reference, clientId, prefix);
        }

        /// <summary>
        /// Names a registered control also by its key ("{methodOid}_{key}").
        /// </summary>
        public static ValueTask AddControlKeyToDotNetReference(this IJSRuntime js, string prefix, string clientId, string key)
        {
            return js.InvokeVoidAsync("mmJs.dotNetHelper.addControlKey", prefix, clientId, key);
        }

        public static ValueTask<int> ControlsReferencesCount(this IJSRuntime js, string prefix)
        {
            return js.InvokeAsync<int>("mmJs.dotNetHelper.count", prefix);
        }

        /// <summary>
        /// Forgets the controls of a method (by prefix); "ControlsManager" forgets those of every method.
        /// </summary>
        public static ValueTask ControlsReferencesClear(this IJSRuntime js, string prefix)
        {
            return js.InvokeVoidAsync("mmJs.dotNetHelper.clear", prefix);
        }

        public static ValueTask ControlsReferencesClear2(this IJSRuntime js, string prefix)
        {
            return js.InvokeVoidAsync("mmJs.dotNetHelper.clear", prefix);
        }

        /// <summary>
        /// Runs the method's own script (its controls' custom code) once its controls are registered.
        /// </summary>
        public static ValueTask mmMethodLoadJs(this IJSRuntime js, string prefix, string code)
        {
            return js.InvokeVoidAsync("mmJs.loadMethodJs", prefix, code);
        }

        public static ValueTask CopyMehtodScriptJs(this IJSRuntime js, string prefix)
        {
            return js.InvokeVoidAsync("mmJs.copyMethodJs", prefix);
        }

        public static ValueTask OpenModal(this IJSRuntime js, string buttonId)
        {
            return js.InvokeVoidAsync("mmJs.elementClick", "#" + buttonId);
        }

        public static ValueTask AddElementAttribute(this IJSRuntime js, string selector, string name, string value)
        {
            return js.InvokeVoidAsync("mmJs.setAttribute", selector, name, value);
        }

        public static ValueTask<string> GetElementAttributeValue(this IJSRuntime js, string selector, string name)
        {
            return js.InvokeAsync<string>("mmJs.getAttribute", selector, name);
        }

        public static ValueTask ElementTriggerEvent(this IJSRuntime js, string selector, string eventName)
        {
            return js.InvokeVoidAsync("mmJs.dotNetHelper.trigger", selector, eventName);
        }

        /// <summary>
        /// Moves the focus to the error summary of a method form (its id ends with the form's number).
        /// </summary>
        public static ValueTask FocusValidationSummary(this IJSRuntime js, string id)
        {
            return js.InvokeVoidAsync("mmJs.focusElement", "#mm-errors-summary-title-" + id);
        }

        /// <summary>
        /// Labels a date picker's input for screen readers (the picker of that control id).
        /// </summary>
        public static ValueTask BuildDatePickerAccessibility(this IJSRuntime js, string clientId)
        {
            return js.InvokeVoidAsync("mmJs.describeInput", "#" + clientId, clientId + "-label");
        }

        public static ValueTask BuildGridDatePickerAccessibility<T>(this IJSRuntime js, DotNetObjectReference<T> reference, string controlId) where T : class
        {
            return js.InvokeVoidAsync("mmJs.describeInput", "#" + controlId, null);
        }

        public static ValueTask BuildRichEditorAccessibility(this IJSRuntime js, string clientId)
        {
            return js.InvokeVoidAsync("mmJs.describeInput", "#" + clientId + "-richtext_rte-editable", clientId + "-label");
        }

        /// <summary>
        /// Keeps a date picker's input first in the tab order while its calendar views are open.
        /// </summary>
        public static ValueTask SortTabindexDatePicker(this IJSRuntime js, string clientId, bool isOpen, bool monthsViewVisited, bool yearsViewVisited)
        {
            return js.InvokeVoidAsync("mmJs.setAttribute", "#" + clientId, "tabindex", isOpen ? "0" : "-1");
        }
    }
}
