using Brabenia.Domain;
using Brabenia.Domain.Common;
using Brabenia.Domain.Common.Controls;
using Brabenia.Domain.Common.Language;
using Brabenia.Domain.Methods;
using Brabenia.Domain.Style;
using Brabenia.WebUI.Shared.Client.Helpers;
using Brabenia.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using SharedUI.Helpers;
using SharedUI.Repositories;
using SharedUI.Shared.Methods.Controls.Common;
using SharedUI.Shared.Methods.Controls.Grid;
using System;
using static Brabenia.Domain.Common.Controls.BaseControl;

namespace SharedUI.Shared.Methods.Controls.Common
{
    /// <summary>
    /// A values-only options bag with no validation or defaults, so strings start null and bools
    /// start false. Whoever fills it must supply the node, context and key values.
    /// </summary>
    public class MMMethodControlsManagerOptions
    {
        public int NodeOid { get; set; }
        public string ContextIdentity { get; set; }
        public string Xpath { get; set; }
        public string DisplayKey { get; set; }
        public bool LoadByKey { get; set; }
        public bool AddToBreadCrum { get; set; }
        public string Mode { get; set; }
        public int MyProperty { get; set; }
        public Brabenia.Domain.Common.Language.Attribute EditableAttribute { get; set; }
        public bool ShowMethodName { get; set; }
    }
}
