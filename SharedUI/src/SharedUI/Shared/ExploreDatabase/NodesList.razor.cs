/*
 * Renders a section of cards, one per node type in TypesNode, each linking to the type's Url and
 * showing its Title, with the footer tinted by Color. An empty TypesNode is treated as not yet
 * loaded and shows a loading card, so the component has no separate empty state.
 */
using AnyClone;
using Blazored.LocalStorage;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;

using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Web;
using EventCallback = Microsoft.AspNetCore.Components.EventCallback;
using Microsoft.JSInterop;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Common;
using BlazorMonaco;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Metis.WebUI.Shared.ExploreDatabase;
using Metis.WebUI.Shared.Common;
using SharedUI.Shared.Common.Utilities;
using Metis.WebUI.Shared.LeftSideMenu;

namespace SharedUI.Shared.ExploreDatabase{
    public class NodesList:ComponentBase{

        [Parameter]
        public List<NodeTypeDto> TypesNode { get; set; } = new();
        [Parameter]
        public string? Color { get; set; }
        [Inject]
        private IStringLocalizer<Resources> Localizer { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "aria-labelledby", "types");
            builder.AddAttribute(2, "b-i2no3g2woq");
            // A count of 0 covers both a list still being fetched and a type set that really is
            // empty; both get the loading card.
            if (TypesNode.Count == 0)
            {
                builder.OpenComponent<MMSmallCardLoading>(3);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "row mt-2");
                builder.AddAttribute(6, "role", "group");
                builder.AddAttribute(7, "b-i2no3g2woq");
                // Position starts at 1 for the aria-label. For example, the third of eight types,
                // titled Orders, is read as "Orders 3 of 8".
                var position = 1;
                foreach (var type in TypesNode)
                {
                    IDictionary<string, object> attributes = new Dictionary<string, object>();
                    attributes.Add("aria-label", $"{type.Title} {position} of {TypesNode.Count}");

                    // Sequence numbers 8 to 19 repeat for every type, because they mark source
                    // positions; this lets the diff reuse cards between renders.
                    builder.OpenComponent<MMCardGeneric>(8);
                    builder.AddAttribute(9, "Link", type.Url);
                    builder.AddAttribute(10, "CardContainerCssClass", "col-md-6 col-lg-3");
                    builder.AddAttribute(11, "CardAdditionalCssClass", "type-card-decor cursor-pointer");
                    // Color is inserted as it stands, so a null Color yields an empty
                    // background-color declaration.
                    builder.AddAttribute(12, "CardFooterStyle", "background-color:" + Color + ";");
                    builder.AddAttribute(13, "AdditionalParameters", attributes);
                    builder.AddAttribute(14, "CardBody", (RenderFragment)(body =>
                    {
                        body.OpenElement(15, "div");
                        body.AddAttribute(16, "b-i2no3g2woq");
                        body.AddContent(17, type.Title);
                        body.CloseElement();
                    }));
                    builder.AddAttribute(18, "CardFooter", (RenderFragment)(footer =>
                    {
                        // The footer holds only an empty span, so the colored strip carries no
                        // text; navigation relies on the Link passed above.
                        footer.AddMarkupContent(19, "<span class=\"ml-2\" b-i2no3g2woq></span>");
                    }));
                    builder.CloseComponent();
                    position++;
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }


}
