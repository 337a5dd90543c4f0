/*
 * Serves as the base for method form controls: it takes the control from Parameters, loads its
 * value through MControlValueManager, sends user edits to MethodStorage's auto-save, and exposes
 * JS-invokable members so page scripts can read and drive the control. Initialization subscribes
 * to State.ChangeState and BControl.ValueChanged, and Dispose removes both and disposes
 * RefControl, so these two methods must stay paired. When ValueChanged fires, the control may
 * reload its value from the server, applies recovered data, then raises a DOM change event so
 * scripts see the update. After the first render it registers its client id and key with the JS
 * side, and the base render tree draws a DebugWidget with the control's metadata and a menu of
 * copy and debug actions.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Extensions;
using Metis.Domain.Enums;
using Metis.WebUI.Shared.Common;
using Microsoft.Extensions.Localization;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Repositories;
using SharedUI.Shared.Common.Utilities;
using SharedUI.Shared.Methods.Controls.Common;
// ReSharper disable InconsistentNaming

namespace SharedUI.Shared.Methods.Controls;

public class MMBaseControl : ComponentBase, IDisposable
{
    [Inject]
    private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
    [Inject]
    protected ILocalStorageService LocalStorage { get; set; }
    [Inject]
    protected IHttpWrapper Repository { get; set; }
    [Inject]
    protected IJSRuntime JS { get; set; }
    [Inject]
    protected MMAppState State { get; set; }
    [Inject]
    protected IToastService ToastService { get; set; }
    [Inject]
    protected HttpClient HttpClient { get; set; }
    [Inject]
    private IStringLocalizer<Resources> Localizer { get; set; }

    /// <summary>
    /// Supplied by an ancestor component and may be absent; auto-save and the observer check in
    /// ControlValueChanged are skipped when it is null.
    /// </summary>
    [CascadingParameter]
    protected MLocalStorage MethodStorage { get; set; }
    
    /// <summary>
    /// Must be set: OnInitializedAsync reads Parameters.Control without a null check.
    /// </summary>
    [Parameter]
    public MMParametersControl Parameters { get; set; }


    /// <summary>
    /// Created only in InitControl when a control is present; LoadValueAsync uses it only under the
    /// same condition.
    /// </summary>
    protected MControlValueManager _controlValueManager;
    private MControlValue ControlValue;
    public DotNetObjectReference<MMBaseControl> RefControl;
    /// <summary>
    /// Kept so Dispose can detach the exact delegate that was attached; a fresh lambda there would
    /// not match, and the subscription would stay.
    /// </summary>
    private EventHandler<ControlValueEventArg> _valueChangedHandler;
    public BaseControl BControl { get; set; }
    /// <summary>
    /// Holds the length of the last typed value as text, or "0" when that value is null.
    /// </summary>
    protected string CharCount { get; set; }

    /// <summary>
    /// BControl must be assigned before InitControl, which does nothing when it is null; the
    /// ChangeState subscription re-renders this control on every app state change.
    /// </summary>
    protected override async Task OnInitializedAsync() {
        BControl = Parameters.Control;
        State.ChangeState += StateHasChanged;

        await InitControl();
    }
    protected virtual async Task InitControl() {
        if (BControl != null) {
            _controlValueManager = new MControlValueManager(Repository);
            // Wraps the async handler so it fits EventHandler; the raiser of ValueChanged cannot
            // await it.
            _valueChangedHandler = async (s, e) => await ControlValueChanged(s, e);
            BControl.ValueChanged += _valueChangedHandler;
            // Copies any ControlValue already attached to the control into ValueString.
            await LoadContextValue();
        }
    }


    /// <summary>
    /// Input handler: for typed "abc", CharCount becomes "3", and "abc" is written to ValueString
    /// and auto-saved.
    /// </summary>
    protected virtual void ChangingValue(ChangeEventArgs e) {
        CharCounter(e.Value.ToString());
        AutoSaveControl(e.Value.ToString());
    }


    #region [ ON CHANGE CONTROL ]

    protected virtual void CharCounter(string valor) {
        CharCount = (valor != null) ? valor.Length.ToString() : "0";
    }

    protected virtual async Task ControlValueChanged(object? sender, ControlValueEventArg e) {
        if (MethodStorage != null && MethodStorage.Model.IsObserverOfAnyControl(BControl)) {
            await LoadControlValueAsync(e.Value);
        }

        // The flag is cleared only after SetVal, because SetVal skips NotifyValueChanged while it
        // is set; clearing it first would make SetVal raise ValueChanged again from inside this
        // handler.
        if (BControl.IsRecoveringData) {
            await SetVal(BControl.RecoveredData);
            BControl.IsRecoveringData = false;
        }

        // Fires a DOM "change" on the element whose id is ClientId, so script listeners react to
        // values set from .NET.
        await JS.InvokeVoidAsync("mmJs.dotNetHelper.trigger", $"#{BControl.ClientId}", "change");
        StateHasChanged();
    }

    /// <summary>
    /// isSearch bypasses the observer check. When MethodStorage or its Model is null, the
    /// comparison is null == false, which is false, so the load still goes ahead.
    /// </summary>
    protected virtual async Task LoadControlValueAsync(object? triggerValue, bool isSearch=false) {
        if (BControl == null
            || (!isSearch
                && MethodStorage?.Model?.IsObserverOfAnyControl(BControl) == false)) {
            return;
        }

        // IsLoading stays true for the whole fetch and is reset afterwards, followed by a
        // re-render.
        BControl.IsLoading = true;
        // The triggering value's text is the filter (null when there is no trigger); XPath and
        // Identity are null when State has no current context.
        string filter = triggerValue?.ToString();
        await LoadValueAsync(BControl.MethodOid, BControl.Oid, filter, State?.CurrentContext?.XPath, State?.CurrentContext?.Identity);
        BControl.IsLoading = false;

        StateHasChanged();
    }

    protected virtual async Task LoadValueAsync(int methodOid, int controlOid, string filter, string contextXPath,
        string contextIdentity) {
        // Controls of type "Multiple" are skipped, so their ControlValue is not replaced here.
        if (BControl != null && BControl.Type != "Multiple") {
            BControl.ControlValue =
                await _controlValueManager.GetControlValue(methodOid, controlOid, filter, contextXPath, contextIdentity);
            await LoadContextValue();
        }
    }

    /// <summary>
    /// With a loaded item, its value wins; without one, DefaultValue's text is used; when
    /// ControlValue itself is null, ValueString is left untouched.
    /// </summary>
    protected virtual Task LoadContextValue() {
        if (BControl?.ControlValue != null) {
            if (BControl.ControlValue.item != null) {
                BControl.ValueString = BControl.ControlValue.item.value;
            } else {
                BControl.ValueString = BControl.DefaultValue?.ToString();
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// A null BControl yields false, so a missing control counts as editable.
    /// </summary>
    protected virtual bool IsReadOnly() {
        return BControl?.ViewMode == MethodViewMode.ReadOnly;
    }

    #endregion

    #region [ ACTIONS ]

    /// <summary>
    /// Used on blur: validates, then saves the current ValueString without changing it; validation
    /// runs even when read-only, saving does not.
    /// </summary>
    protected virtual void AutoSaveControl() {
        BControl?.IsValid();
        if (!IsReadOnly()) {
            MethodStorage?.AutoSaveHandler(Parameters?.MethodContext?.Identity, BControl);
        }
    }
    /// <summary>
    /// A call with no arguments binds to the parameterless overload above, so this one runs only
    /// when a value is passed; it overwrites ValueString before saving.
    /// </summary>
    protected virtual void AutoSaveControl(string inputValue="") {
        BControl?.IsValid();
        if (!IsReadOnly()) {
            BControl.ValueString = inputValue;
            MethodStorage?.AutoSaveHandler(Parameters?.MethodContext?.Identity, BControl);
        }
    }

    protected virtual void OnBlur(FocusEventArgs args) {
        AutoSaveControl();
    }

    #endregion

    #region [ Validation ]

    /// <summary>
    /// Lets InitValidation skip validation the first time it runs for a required control.
    /// </summary>
    protected bool _first = true;
    /// <summary>
    /// For a required control, the first call only flips _first; later calls re-validate only when
    /// the value is non-empty and the control is marked invalid, e.g. "x" with IsValidControl
    /// false. Non-required controls are never touched.
    /// </summary>
    protected virtual Task InitValidation() {
        if (BControl.IsRequired()) {
            if (_first) {
                _first = !_first;
            } else {
                if (!string.IsNullOrEmpty(BControl.ValueString) && !BControl.IsValidControl) {
                    BControl.IsValid();
                }
            }
        }

        return Task.CompletedTask;
    }

    #endregion

    /// <summary>
    /// Runs once, after the first render: clears IsLoading, re-renders, and registers the control
    /// under key "{MethodOid}_{Key}", e.g. 12 and "name" give "12_name".
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender) {
        if (firstRender && BControl != null) {
            BControl.IsLoading = false;
            StateHasChanged();
            await JS.AddControlKeyToDotNetReference(BControl.Prefix, BControl.ClientId, $"{BControl.MethodOid}_{BControl.Key}");
        }
    }

    #region [ Actions ]

    /// <summary>
    /// The JSInvokable names are the identifiers scripts use, so renaming them breaks callers on
    /// the JS side.
    /// </summary>
    [JSInvokable("GetId")]
    public virtual string GetId() {
        return BControl?.ClientId;
    }

    [JSInvokable("SetLabel")]
    public virtual async Task SetLabel(string labelText) {
        // The label changes only when IsUseful accepts the text.
        if (labelText.IsUseful()) {
            BControl.DisplayName = labelText;
            StateHasChanged();
        }
    }

    [JSInvokable("GetVal")]
    public virtual object GetVal() {
        // Parsing uses the current culture: "12.5" is returned as decimal 12.5, while "abc", an
        // empty string or null is returned unchanged as the string.
        var succ = decimal.TryParse(BControl.ValueString, out var valNumeric);
        if (succ) { return valNumeric; }
        return BControl.ValueString;
    }

    /// <summary>
    /// Writes the value to both ValueString and the loaded item, so a later LoadContextValue keeps
    /// it. It raises ValueChanged unless the control is recovering data, then auto-saves and
    /// re-renders.
    /// </summary>
    [JSInvokable("SetVal")]
    public virtual async Task SetVal(object value) {
        // A null value leaves ValueString null.
        BControl.ValueString = value?.ToString();
        if (BControl.ControlValue != null && BControl.ControlValue.item != null)
            BControl.ControlValue.item.value = value?.ToString();
        if (!BControl.IsRecoveringData) {
            await BControl.NotifyValueChanged();
        }

        AutoSaveControl();
        StateHasChanged();
    }

    [JSInvokable("IsRequiredAsync")]
    public virtual async Task IsRequiredAsync(bool isRequired) {
        await IsRequired(isRequired);
    }

    [JSInvokable("IsRequired")]
    public virtual async Task IsRequired(bool isRequired) {
        // Sets the required flag and re-renders.
        BControl.Required = isRequired;
        StateHasChanged();
    }

    [JSInvokable("SelectListItem")]
    public virtual void SelectListItem(int index) {
        Console.WriteLine("Not implement for " + BControl.Type);
    }

    #endregion

    /// <summary>
    /// The ValueChanged handler exists only if InitControl ran with a control, hence the check
    /// before detaching it.
    /// </summary>
    public void Dispose() {
        State.ChangeState -= StateHasChanged;
        if (_valueChangedHandler != null) {
            BControl.ValueChanged -= _valueChangedHandler;
        }
        RefControl?.Dispose();
    }

    #region [ DEBUG ]

    /// <summary>
    /// Builds the HTML shown in the debug widget. Control values go through HtmlText, while the
    /// localized labels are inserted as they are; the validity badge is green or red according to
    /// IsValidControl, and the source node row appears only for an oid above zero.
    /// </summary>
    protected virtual string GetDebugDescription() {
        StringBuilder sb = new StringBuilder();
        sb.Append(GetValueForDebug());
        if (BControl.IsValidControl) {
            sb.Append($"<strong>{Localizer["Validate"]} :</strong> <span class='badge text-bg-success'>{BControl.IsValidControl}</span> |");
        } else {
            sb.Append($"<strong>{Localizer["Validate"]} :</strong> <span class='badge text-bg-danger'>{BControl.IsValidControl}</span> |");
        }
        sb.Append($"<strong>{Localizer["Key"]} :</strong> {HtmlText(BControl.Key)} |");
        sb.Append($"<strong>{Localizer["Xpath"]} :</strong> {HtmlText(BControl.Xpath)} |");
        sb.Append($"<strong>{Localizer["AttrKey"]} :</strong> {HtmlText(BControl.AttributeKey)} |");
        sb.Append($"<strong>{Localizer["ActInfoKey"]} :</strong> {HtmlText(BControl.ActionInfoKey)} |");
        sb.Append($"<strong>{Localizer["DataType"]} :</strong> {HtmlText(BControl.DataType)} |");
        if (BControl.ControlValue?.item?.sourceNodeOid > 0) {
            sb.Append($"<strong>{Localizer["SourceNodeOid"]} :</strong> {BControl.ControlValue.item.sourceNodeOid} |");
        }
        sb.Append($"<strong>{Localizer["CtrlType"]} :</strong> {HtmlText(BControl.Type)} | ");
        sb.Append($"<strong>{Localizer["Loaded"]} :</strong> {BControl.Loaded} | ");
        sb.Append($"<strong>{Localizer["IsRecoveringData"]} :</strong> {BControl.IsRecoveringData} |");
        return sb.ToString();
    }

    protected virtual void UpdateLoaded() {
        // Toggles Loaded on each click of the "Enabled Loaded" menu item.
        BControl.Loaded = !BControl.Loaded;
    }

    protected virtual string GetValueForDebug() {
        return $"<strong>{Localizer["Value"]} :</strong> {HtmlText(BControl?.ValueString)} |";
    }

    /// <summary>
    /// Encodes a value for safe insertion as markup; a null value renders as empty text.
    /// </summary>
    private static string HtmlText(object value) {
        return WebUtility.HtmlEncode(value?.ToString());
    }

    /// <summary>
    /// Starts the clipboard copy without awaiting it, so the toast appears at once; the copy
    /// actions below follow the same pattern.
    /// </summary>
    protected virtual void CopyValue() {
        try {
            JS.InvokeVoidAsync("generics.copyClipboard", BControl?.ValueString);
            ToastService.ShowInfo("Value copied");
        } catch (Exception ex) {
            Console.Error.WriteLine(ex.Message);
        }
    }

    protected virtual void CopyKey() {
        try {
            JS.InvokeVoidAsync("generics.copyClipboard", BControl?.Key);
            ToastService.ShowInfo("Control key copied");
        } catch (Exception ex) {
            Console.Error.WriteLine(ex.Message);
        }
    }

    protected virtual void CopyCtxInfo() {
        try {
            // Copies both context values as two quoted strings, e.g. "/a/b","42".
            JS.InvokeVoidAsync("generics.copyClipboard", $"\"{Parameters.MethodContext.XPath}\",\"{Parameters.MethodContext.Identity}\"");
            ToastService.ShowInfo("Context info copied");
        } catch (Exception ex) {
            Console.Error.WriteLine(ex.Message);
        }
    }

    protected virtual void CopyXpath() {
        try {
            JS.InvokeVoidAsync("generics.copyClipboard", BControl?.Xpath);
            ToastService.ShowInfo("Control xpath copied");
        } catch (Exception ex) {
            Console.Error.WriteLine(ex.Message);
        }
    }

    protected virtual void SetDummyData() {
        if (!(BControl is SelectControl
            || BControl is MultipleSelectControl
            || BControl is RadioControl
            || BControl is CheckboxControl
            || BControl is NumericControl)) {
            Console.WriteLine("Not implemented yet.");
        }
    }



    #endregion

    #region [ Source Node ]

    protected virtual string SourceNodeDetailUrl() {
        // An oid of 7 gives "/nodeview/7"; a missing or non-positive oid gives "#".
        if (BControl.ControlValue?.item?.sourceNodeOid > 0) {
            return $"/nodeview/{BControl.ControlValue.item.sourceNodeOid}";
        } else {
            return "#";
        }
    }

    #endregion

    #region [ MARKUP ]
    /// <summary>
    /// Draws nothing when there is no control. Sequence numbers are fixed constants, as Blazor's
    /// diffing needs them to stay stable between renders.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
        if (BControl != null) {
            __builder.OpenComponent<DebugWidget>(0);
            __builder.AddAttribute(1, "Body", ((Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, (Microsoft.AspNetCore.Components.MarkupString)GetDebugDescription());
            })));
            __builder.AddAttribute(3, "Actions", ((Microsoft.AspNetCore.Components.RenderFragment)BuildDebugActions));
            __builder.CloseComponent();
        }
    }

    /// <summary>
    /// Each menu item binds its click to one of the debug actions above; items with no handler do
    /// nothing when clicked.
    /// </summary>
    private void BuildDebugActions(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) {
        __builder2.OpenElement(4, "li");
        __builder2.OpenElement(5, "a");
        __builder2.AddAttribute(6, "class", "dropdown-item");
        __builder2.AddAttribute(7, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CopyValue));
        __builder2.AddContent(8, "Copy value");
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.AddMarkupContent(9, "\r\n            ");
        __builder2.OpenElement(10, "li");
        __builder2.OpenElement(11, "a");
        __builder2.AddAttribute(12, "class", "dropdown-item");
        __builder2.AddAttribute(13, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CopyKey));
        __builder2.AddContent(14, "Copy key");
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.AddMarkupContent(15, "\r\n            ");
        __builder2.OpenElement(16, "li");
        __builder2.OpenElement(17, "a");
        __builder2.AddAttribute(18, "class", "dropdown-item");
        __builder2.AddAttribute(19, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CopyXpath));
        __builder2.AddContent(20, "Copy xpath");
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.AddMarkupContent(21, "\r\n            ");
        __builder2.OpenElement(22, "li");
        __builder2.OpenElement(23, "a");
        __builder2.AddAttribute(24, "class", "dropdown-item");
        __builder2.AddAttribute(25, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CopyCtxInfo));
        __builder2.AddContent(26, "Copy ctx info");
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.AddMarkupContent(27, "\r\n            ");
        __builder2.AddMarkupContent(28, "<li><a class=\"dropdown-item\">Copy as MOMF Test</a></li>\r\n            ");
        __builder2.AddMarkupContent(29, "<li><a class=\"dropdown-item\">Copy all info</a></li>\r\n            ");
        __builder2.OpenElement(30, "li");
        __builder2.OpenElement(31, "a");
        __builder2.AddAttribute(32, "class", "dropdown-item");
        __builder2.AddAttribute(33, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SetDummyData));
        __builder2.AddContent(34, "Set dummy data");
        __builder2.CloseElement();
        __builder2.CloseElement();
        __builder2.AddMarkupContent(35, "\r\n            ");
        __builder2.AddMarkupContent(36, "<li><a class=\"dropdown-item\">Open with metis maker</a></li>\r\n            ");
        __builder2.OpenElement(37, "li");
        __builder2.OpenElement(38, "a");
        __builder2.AddAttribute(39, "class", "dropdown-item");
        __builder2.AddAttribute(40, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, UpdateLoaded));
        __builder2.AddContent(41, "Enabled Loaded");
        __builder2.CloseElement();
        __builder2.CloseElement();
        // Adds a link to the source node, opened in a new tab, only when the loaded item has a
        // positive source node oid.
        if (BControl?.ControlValue?.item?.sourceNodeOid > 0) {
            __builder2.OpenElement(42, "li");
            __builder2.OpenElement(43, "a");
            __builder2.AddAttribute(44, "class", "dropdown-item");
            __builder2.AddAttribute(45, "href", SourceNodeDetailUrl());
            __builder2.AddAttribute(46, "target", "_blank");
            __builder2.AddContent(47, "Open with node view");
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
    }
    #endregion
}
