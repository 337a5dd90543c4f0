/*
 * Prepares a report control component in a Blazor page and links it to JavaScript. On
 * initialization it reads the report key and two node settings from the control's XML, and any
 * node setting left empty becomes "1". It starts the control as loaded unless the control observes
 * another control. A later value load then marks it loaded. After the first render it passes a
 * .NET reference of itself to JavaScript under the control's client id and prefix.
 */
using Metis.Domain.Common.Controls;
using Metis.WebUI.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using SharedUI.Localization;
using SharedUI.Shared.Methods.Controls.Common;
using SharedUI.Shared.Common;
using SharedUI.Helpers;
using SharedUI.Pages.Views;
using Microsoft.Extensions.Localization;
using Metis.Domain.Common.Language;
using SharedUI.Enums;

namespace SharedUI.Shared.Methods.Controls;
public partial class MMReportControl
{
    public DotNetObjectReference<MMReportControl> RefControl;
    [Inject]
    private IStringLocalizer<Resources> Localizer { get; set; }
    private ReportControl Control { get; set; }
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        Control = (ReportControl)BControl;
        BuildParameters();
        // Controls that observe another control start unloaded and wait for LoadControlValueAsync.
        Control.Loaded= !MethodStorage.Model.IsObserverOfAnyControl(Control);
    }
    private void BuildParameters()
    {
        if (Control != null)
        {
            string xml = Control.XmlConfig;
            if (!string.IsNullOrEmpty(xml))
            {
                var configManager = ControlJavaScriptManager.LoadXml(xml);
                Control.ReportDisplayKey = configManager.GetParameterValue<string>("key");
                Control.INodeId =configManager.GetParameterValue<string>("iNodeId");
                Control.CoNodes = configManager.GetParameterValue<string>("coNodes");
            }
            else
            {
                // XmlActionInfo is read only when XmlConfig is empty, and it yields the same three
                // parameters.
                xml = Control?.XmlActionInfo;
                if (!string.IsNullOrEmpty(xml))
                {
                    var infoManager = ActionInfoManager.LoadXml(xml);
                    Control.ReportDisplayKey = infoManager.GetParameterValue<string>("key");
                    Control.INodeId = infoManager.GetParameterValue<string>("iNodeId");
                    Control.CoNodes = infoManager.GetParameterValue<string>("coNodes");
                }
            }
            // For example, XML that holds only a key leaves INodeId and CoNodes empty, so both
            // fall back to "1".
            if (string.IsNullOrEmpty(Control?.INodeId))
            {
                Control.INodeId = "1";
            }
            if (string.IsNullOrEmpty(Control?.CoNodes))
            {
                Control.CoNodes = "1";
            }
        }
    }
    protected override async Task LoadControlValueAsync(object triggerValue, bool isSearch = false)
    {
        await base.LoadControlValueAsync(triggerValue, isSearch);
        // Loaded is set only after the base load finishes.
        Control.Loaded = true;
    }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The reference is created on the first render only, so JavaScript receives one
            // reference per component instance.
            RefControl=DotNetObjectReference.Create(this);
            await JS.DotNetHelperAddControl(RefControl,BControl?.ClientId, BControl?.GetPrefix());
            base.OnAfterRenderAsync(firstRender);
        }
    }
}
