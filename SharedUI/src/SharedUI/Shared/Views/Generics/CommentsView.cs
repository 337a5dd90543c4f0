/*
 * Loads the comments attached to the node passed in `Node` and renders them as a stacked list. The
 * comments come from the views/comments endpoint, keyed by the node's Oid, and are stored in
 * `Model` before the render pass reads them. Each comment is a node whose attributes are looked up
 * by the keys SENDER, DATE_TIME, DESCRIPTION and ELECTRONIC_FILE. The first block shows initials
 * in a coloured circle, the sender name and the date. Below it come a localized Description
 * section, a Files section and a horizontal rule.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Metis.WebUI.Shared.Common.Models;
using Metis.WebUI.Shared.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Metis.WebUI.Shared.Common;
using Metis.WebUI.Shared.Views;
using Microsoft.Extensions.Localization;
using System.Linq;
using SharedUI.Localization;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.BrowseAttributes;

namespace SharedUI.Shared.Views.Generics
{
    public class CommentsView : ComponentBase
    {
        /// <summary>
        /// The comments are fetched only in OnInitializedAsync, so the node's Oid is read once. A
        /// later change to this parameter does not reload the list.
        /// </summary>
        [Parameter] public MNodeDto Node { get; set; }

        [Inject] private HttpClient Http { get; set; } = null;

        /// <summary>
        /// Starts as an empty instance so that the render Blazor performs while the request is
        /// still pending has an object to read.
        /// </summary>
        private NodesAttributesVm Model { get; set; } = new NodesAttributesVm();
        [Inject] private IStringLocalizer<Resources> Localizer { get; set; } = null;
        protected override async Task OnInitializedAsync()
        {
            await LoadInfo();
        }

        /// <summary>
        /// The Oid is placed in the query string as the comment context. The response body replaces
        /// `Model`, and Blazor re-renders after OnInitializedAsync completes.
        /// </summary>
        private async Task LoadInfo()
        {
            try
            {
                var url = $"api/views/comments?contextoid={Node.Oid}";
                Model = await Http.GetFromJsonAsync<NodesAttributesVm>(url);
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Without an access token the request is abandoned and the user is sent through
                // the authentication redirect. `Model` keeps its prior value.
                exception.Redirect();
            }
        }

        /// <summary>
        /// The sequence numbers are fixed literals and are repeated on every loop pass, which is
        /// how Blazor's diffing expects them. They must stay constant per source position, not be
        /// computed at runtime.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "row");
            int index = 0;
            foreach (var comment in Model.Nodes)
            {
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "row");
                // Sender is required. Its value feeds both the initials circle and the bold name
                // column.
                string sender = comment.Attributes.Find(a => a.Key.Equals("SENDER")).Value;
                string color = "";
                // Alternates the avatar colour by position: comments 0, 2, 4 get #E99674 and
                // comments 1, 3 get #6495ED.
                if (index % 2 == 0)
                {
                    color = "#E99674";
                }
                else
                {
                    color = "#6495ED";
                }
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "col-1");
                __builder.OpenComponent<MMCircleInitials>(7);
                __builder.AddAttribute(8, "Initials", GetInitials(sender));
                __builder.AddAttribute(9, "ColorText", "black");
                __builder.AddAttribute(10, "ColorBackground", color);
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.AddMarkupContent(11, "\r\n                ");
                __builder.OpenElement(12, "div");
                __builder.AddAttribute(13, "class", "col-4");
                __builder.OpenElement(14, "b");
                __builder.AddContent(15, sender);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(16, "\r\n                ");
                __builder.OpenElement(17, "div");
                __builder.AddAttribute(18, "class", "col");
                // When DATE_TIME is absent nothing is written inside the column, so the date
                // column is simply empty.
                var dateAttribute = comment.Attributes.Find(a => a.Key.Equals("DATE_TIME"));
                if (dateAttribute != null)
                {
                    string dateValue = dateAttribute.Value;
                    if (dateValue != null && dateValue.Length > 0)
                    {
                        __builder.OpenElement(19, "div");
                        __builder.OpenElement(20, "b");
                        // The stored value is parsed and re-emitted in a fixed year-month-day,
                        // 24-hour layout, whatever form it arrived in.
                        __builder.AddContent(21, DateTime.Parse(dateValue).ToString("yyyy-MM-dd HH:mm:ss"));
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    else
                    {
                        // An empty date still produces an empty div, keeping the column's inner
                        // structure the same as when a date exists.
                        __builder.AddMarkupContent(22, "<div></div>");
                    }
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(23, "\r\n            ");
                __builder.OpenElement(24, "div");
                __builder.AddAttribute(25, "class", "row");
                __builder.OpenElement(26, "div");
                __builder.AddAttribute(27, "class", "col");
                __builder.OpenElement(28, "div");
                __builder.AddAttribute(29, "class", "mm-attribute-name-browse");
                __builder.AddAttribute(30, "style", "padding-top:10px");
                __builder.AddContent(31, Localizer["Description"].Value);
                __builder.AddContent(32, ":");
                __builder.CloseElement();
                // If DESCRIPTION is missing only the label is shown. If its value is empty an
                // empty div is added instead.
                var descriptionAttribute = comment.Attributes.Find(a => a.Key.Equals("DESCRIPTION"));
                if (descriptionAttribute != null)
                {
                    string descriptionValue = descriptionAttribute.Value;
                    if (descriptionValue != null && descriptionValue.Length > 0)
                    {
                        __builder.OpenElement(33, "div");
                        __builder.OpenComponent<HtmlAttribute>(34);
                        // The whole attribute object, not just its value, is handed to
                        // HtmlAttribute, which does the actual rendering of the description.
                        __builder.AddAttribute(35, "Attribute", descriptionAttribute);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.AddMarkupContent(36, "<div></div>");
                    }
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(37, "\r\n            ");
                __builder.OpenElement(38, "div");
                __builder.AddAttribute(39, "class", "row");
                __builder.OpenElement(40, "div");
                __builder.AddAttribute(41, "class", "col");
                __builder.OpenElement(42, "div");
                __builder.AddAttribute(43, "class", "mm-attribute-name-browse");
                __builder.AddAttribute(44, "style", "padding-top:10px");
                __builder.AddContent(45, Localizer["Files"].Value);
                __builder.AddContent(46, ":");
                __builder.CloseElement();
                var fileAttribute = comment.Attributes.Find(a => a.Key.Equals("ELECTRONIC_FILE"));
                if (fileAttribute != null)
                {
                    string fileValue = fileAttribute.Value;
                    if (fileValue != null && fileValue.Length > 0 && fileValue.Contains("<file>"))
                    {
                        __builder.OpenElement(47, "div");
                        __builder.OpenComponent<FileAttribute>(48);
                        __builder.AddAttribute(49, "Attribute", fileAttribute);
                        __builder.AddAttribute(50, "ShowSeparator", false);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.AddMarkupContent(51, "<div style=\"padding-bottom:20px\">(---)</div>");
                    }
                }
                else
                {
                    // A missing ELECTRONIC_FILE attribute shows the same "(---)" placeholder as an
                    // unusable value, so every comment has a Files entry.
                    __builder.AddMarkupContent(52, "<div style=\"padding-bottom:20px\">(---)</div>");
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(53, "<hr style=\"height:2px;border-width:0;color:gray;background-color:gray\">");
                // Advances the position counter that drives the alternating avatar colour.
                index++;
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        /// <summary>
        /// Builds up to two letters from a name. A single word yields its first two characters, so
        /// "admin" becomes "ad". Several words yield the first letter of the first two words, so
        /// "alpha beta gamma" becomes "ab".
        /// </summary>
        string GetInitials(string name)
        {
            string result = "";
            string[] words = name.Split(" ");
            if (words.Length == 1)
            {
                result = name.Substring(0, 2);
            }
            else if (words.Length > 1)
            {
                result = words[0].Substring(0, 1) + words[1].Substring(0, 1);
            }
            return result;
        }
    }
}
