/*
 * Plain holder for a control's parameters: the control itself, the grids tied to it, callbacks to
 * raise when the control changes or starts loading, and the page's method context. The nullable
 * members may stay null, and the class invokes none of its callbacks itself.
 */
using Blazored.LocalStorage;
using Metis.Domain;
using Metis.Domain.Common.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using SharedUI.Helpers;
using SharedUI.Repositories;
using SharedUI.Shared.Common;
using SharedUI.Shared.Methods;
using SharedUI.Shared.Methods.Controls.Common;
using SharedUI.Shared.Methods.Controls.Grid;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using static Metis.Domain.Common.Controls.Control;

namespace SharedUI.Shared.Methods.Controls.Common
{
    public class MMParametersControl
    {
        public BaseControl? Control { get; set; }

        public List<MMMultipleControl>? Grids { get; set; }

        public EventCallback OnControlChange { get; set; }
        public EventCallback OnControlLoading { get; set; }

        public PageContextInfo? MethodContext { get; set; }
    }
}
