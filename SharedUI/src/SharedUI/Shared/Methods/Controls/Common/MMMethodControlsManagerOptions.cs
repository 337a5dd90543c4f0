/*
 * Plain settable property bag describing how a method's controls are loaded and shown: the node
 * id, context identity and XPath, a display key, and whether loading goes by key. It also carries
 * breadcrumb and method-name flags, a mode string and an editable attribute. It holds no logic and
 * validates nothing, so every property keeps its language default (0, false or null) until a
 * caller sets it.
 */
using Metis.Domain;
using Metis.Domain.Common;
using Metis.Domain.Common.Controls;
using Metis.Domain.Common.Language;
using Metis.Domain.Methods;
using Metis.Domain.Style;
using Metis.WebUI.Shared.Client.Helpers;
using Metis.WebUI.Shared.Common;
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
using static Metis.Domain.Common.Controls.BaseControl;

namespace SharedUI.Shared.Methods.Controls.Common
{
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
        public Metis.Domain.Common.Language.Attribute EditableAttribute { get; set; }
        public bool ShowMethodName { get; set; }
    }
}
