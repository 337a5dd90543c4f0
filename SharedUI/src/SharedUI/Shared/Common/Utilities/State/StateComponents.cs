/*
 * Provides Blazor components that show shared application state and a pair of sort buttons.
 * MMStateSysInfo and MMStateUserInfo read property lists from an injected MMAppState and show each
 * property's name and current value as a list-group row. Both hook StateHasChanged to the state's
 * ChangeState event in OnInitialized and unhook it in Dispose, so they redraw whenever that event
 * is raised. SortItem renders a label and two SortCircle buttons, one fixed to ascending and one
 * to descending, which share its Title, Label, ColOrderSelected and SetOrder callback. A click or
 * Enter on a SortCircle toggles that circle's active state, fills its OrderBy, calls a JavaScript
 * helper and passes the OrderBy to SetOrder.
 */
using Microsoft.AspNetCore.Components;

using System;
using System.IO;
using System.Reflection;

using System.Security.Claims;
using System.Runtime.CompilerServices;
using System.Net.WebSockets;

using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Metis.Domain;
using SharedUI.Helpers;
using Metis.WebUI.Shared.Common;
using Metis.WebUI.Shared.TopBar;
using Microsoft.JSInterop;

namespace SharedUI.Shared.Common.Utilities.State {
    /// <summary>
    /// Shows the system info properties as list-group rows. SearchCategories gets its own row
    /// layout, and a Debug Mode row comes last.
    /// </summary>
    public class MMStateSysInfo : ComponentBase, IDisposable {
        [Inject]
        private MMAppState State { get; set; }
        public void Dispose(){
            this.State.ChangeState -= StateHasChanged;
        }
        protected override void OnInitialized(){
            // Any ChangeState raised on MMAppState now queues a re-render. The unsubscribe in
            // Dispose keeps the shared state from holding a handler to this component after it has
            // been removed.
            this.State.ChangeState += StateHasChanged;
        }

        /// <summary>
        /// Sequence numbers are tied to source positions, not loop passes. Each repeated property
        /// row reuses the same numbers, and Blazor's diff matches those rows by their order.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "list-group");
            // When no property list is returned, only the empty list-group div is rendered. The
            // Debug Mode row sits inside this check, so it is left out as well.
            if (State.GetSysInfoProps() != null)
            {
            foreach (PropertyInfo prop in State.GetSysInfoProps()) {
                // SearchCategories holds a collection, so it is listed category by category
                // instead of through ToString.
                if(prop.Name == "SearchCategories"){
                    __builder.OpenElement(2, "a");
                    __builder.AddAttribute(3, "class", "list-group-item list-group-item-action");
                    __builder.OpenElement(4, "div");
                    __builder.AddAttribute(5, "class", "d-flex w-100 justify-content-between");
                    __builder.OpenElement(6, "h5");
                    __builder.AddAttribute(7, "class", "mb-1");
                    __builder.AddContent(8, prop.Name);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(9, "\r\n\r\n                    ");
                    __builder.OpenElement(10, "p");
                    __builder.AddAttribute(11, "class", "mb-1");
                    __builder.OpenElement(12, "ul");
                    // Virtualize renders only the items near the visible area, so a long category
                    // list does not produce every li at once.
                    __builder.OpenComponent<Virtualize<SearchCategoryDto>>(13);
                    __builder.AddAttribute(14, "Items", State.SystemInfo.SearchCategories.Categories);
                    __builder.AddAttribute(15, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<Metis.WebUI.Shared.TopBar.SearchCategoryDto>)((SearchCategoryDto category) => (__builder2) => {
                        __builder2.OpenElement(16, "li");
                        // Each category appears as its Text, a " | " separator, then its Value.
                        __builder2.AddContent(17, category.Text);
                        __builder2.AddContent(18, " | ");
                        __builder2.AddContent(19, category.Value);
                        __builder2.CloseElement();
                    }));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }else{
                    __builder.OpenElement(20, "a");
                    __builder.AddAttribute(21, "class", "list-group-item list-group-item-action");
                    __builder.OpenElement(22, "div");
                    __builder.AddAttribute(23, "class", "d-flex w-100 justify-content-between");
                    __builder.OpenElement(24, "h5");
                    __builder.AddAttribute(25, "class", "mb-1");
                    __builder.AddContent(26, prop.Name);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(27, "\r\n                    ");
                    __builder.OpenElement(28, "p");
                    __builder.AddAttribute(29, "class", "mb-1");
                    // The null-conditional calls make a null value render as empty content instead
                    // of throwing. GetValue reads from SystemInfo, so the property list must
                    // belong to SystemInfo's type.
                    __builder.AddContent(30, prop?
.GetValue(State.SystemInfo)?.ToString());

                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.OpenElement(31, "a");
            __builder.AddAttribute(32, "class", "list-group-item list-group-item-action");
            __builder.AddMarkupContent(33, "<div class=\"d-flex w-100 justify-content-between\"><h5 class=\"mb-1\">Debug Mode</h5></div>\r\n            ");
            __builder.OpenElement(34, "p");
            __builder.AddAttribute(35, "class", "mb-1");
            // IsDebugMode is passed as content and shown as its text form.
            __builder.AddContent(36, State.IsDebugMode);
            __builder.CloseElement();
            __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}


namespace SharedUI.Shared.Common.Utilities.State {
        /// <summary>
        /// Follows the same subscribe, unsubscribe and render pattern as MMStateSysInfo, but reads
        /// UserInfo. It has no special rows: every property gets a name heading and its value.
        /// </summary>
        public class MMStateUserInfo : ComponentBase, IDisposable {
        [Inject]
        private MMAppState State { get; set; }
        public void Dispose(){
            this.State.ChangeState -= StateHasChanged;
        }
        protected override void OnInitialized(){
            this.State.ChangeState += StateHasChanged;
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "list-group");
            if (State.GetUserInfoProps() != null)
            {
            foreach (PropertyInfo prop in State.GetUserInfoProps()) {
                __builder.OpenElement(2, "a");
                __builder.AddAttribute(3, "class", "list-group-item list-group-item-action");
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "class", "d-flex w-100 justify-content-between");
                __builder.OpenElement(6, "h5");
                __builder.AddAttribute(7, "class", "mb-1");
                __builder.AddContent(8, prop.Name);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(9, "\r\n                ");
                __builder.OpenElement(10, "p");
                __builder.AddAttribute(11, "class", "mb-1");
                // Values come from State.UserInfo by reflection, and a null value renders as
                // empty.
                __builder.AddContent(12, prop?
.GetValue(State.UserInfo)?.ToString());

                __builder.CloseElement();
                __builder.CloseElement();
            }
            }
            __builder.CloseElement();
        }
    }
}


namespace SharedUI.Shared.Common.Sort
{
    /// <summary>
    /// A round sort button for one direction of one column. Color equal to "white" means inactive.
    /// Any other Color means active, and the markup's is-active and span aria-label are both
    /// derived from it.
    /// </summary>
    public class SortCircle : ComponentBase
    {
        [Parameter]
        public string Icon { get; set; } = string.Empty;
        [Parameter]
        public string ColorBackground { get; set; } = string.Empty;
        [Parameter]
        public string Color { get; set; } = string.Empty;
        [Parameter]
        [EditorRequired]
        public string Section { get; set; } = string.Empty;

        /// <summary>
        /// Not a parameter, so each circle keeps its own OrderBy. Order overwrites this same
        /// instance on every click before passing it to SetOrder.
        /// </summary>
        public OrderBy Ordering { get; set; } = new();
        /// <summary>
        /// Built once in OnInitialized from Title and OrderDirection, and used both as the element
        /// id and as the identifier sent to the script.
        /// </summary>
        private string _id;
        private string _rel;
        private string _labelDirection="";
        [Parameter]
        public EventCallback<OrderBy> SetOrder { get; set; }
        [Parameter]
        public string Title { get; set; }
        [Parameter]
        public string Label { get; set; }
        [Parameter]
        public string ColOrderSelected { get; set; }
        [Parameter]
        public string OrderDirection { get; set; }
        /// <summary>
        /// Font Awesome icon names: down for descending, up for ascending, and a neutral icon that
        /// is declared here but not used by the code shown.
        /// </summary>
        private readonly string _decs = "fa-arrow-down";
        private readonly string _acs = "fa-arrow-up";
        private readonly string _noOrder = "fa-arrow-down-up-across-line";
        [Inject]
        private Microsoft.Extensions.Localization.IStringLocalizer<SharedUI.Localization.Resources> Localizer { get; set; } = null!;
        [Inject]
        private IJSRuntime JsRuntime { get; set; }

        /// <summary>
        /// Holds "none" while inactive, or the active direction. Order copies it into
        /// Ordering.Direction.
        /// </summary>
        public string TypeOrder { get; set; }
        public string Direction { get; set; }
        protected override void OnInitialized()
        {
            TypeOrder = "none";
            Direction = "none";
            // Color is reset to "white" here, so every circle starts out inactive whatever
            // ColorBackground is.
            Color = "white";

            // For example, "asc" gives the up arrow, TypeOrder "asc" and label " Ascending", while
            // "desc" gives the down arrow with TypeOrder "none". Any other value leaves Icon and
            // the label as they were.
            if (OrderDirection=="asc")
            {
                Icon = _acs;
                TypeOrder = "asc";
                _labelDirection = " Ascending";
            }else if (OrderDirection=="desc")
            {
                Icon = _decs;
                TypeOrder = "none";
                _labelDirection = " Descending";
            }
            
            // For example, Title "Due Date" with "desc" gives "Due_Date_desc". Only spaces are
            // replaced, and Title must already be set here or Replace throws.
            _id = $"{Title.Replace(' ', '_')}_{OrderDirection}";
            // Every circle in the same Section gets the same rel value, for example
            // "sort-btn-circle_myTasks".
            _rel = $"sort-btn-circle_{Section}";

            base.OnInitialized();
        }

        private void OnOrder()
        {
            // The toggle must run first so that Order sends the new state rather than the previous
            // one.
            ChangeOrder();
            Order();
        }

        protected override void OnParametersSet()
        {
            // When the parent reports a different selected column from the one this circle last
            // sent, TypeOrder and Direction drop back to "none". Color and Icon are not changed
            // here.
            if (Ordering.Column != ColOrderSelected)
            {
                TypeOrder = "none";
                Direction = "none";
            }
        }

        private void Order()
        {
            // The column is identified by Title, not by the displayed Label.
            Ordering.Column = Title;
            Ordering.Direction = TypeOrder;
            OnSort();
            // Wrapped by SortItem, this call reaches the parent's callback and then re-renders
            // SortItem, since SortItem is the callback's receiver.
            SetOrder.InvokeAsync(Ordering);
        }
        private void ChangeOrder()
        {
            // For example, an inactive "desc" circle from SortItem turns Color to "#8dc63f" and
            // TypeOrder to "desc". A second click returns it to "white" and "none".
            if (TypeOrder=="none")
            {
                Color = ColorBackground;
                TypeOrder = OrderDirection;
            }
            else
            {
                Color = "white";
                TypeOrder = "none";
            }
        }

        private void OnSort()
        {
            try
            {
               // Only "asc" gives "Ascending". "desc" and "none" both give "Descending", and this
               // string has no leading space, unlike the one set in OnInitialized.
               _labelDirection = TypeOrder  == "asc" ? "Ascending" : "Descending";
                // The script receives the element id, the active colour, the group rel and a
                // spoken label such as "Due Date Ascending".
                JsRuntime?.InvokeVoidAsync("generics.onSortCircle", _id, ColorBackground, _rel, $"{Label} {_labelDirection}");
               
            }
            catch (Exception err)
            {
                Console.Error.WriteLine(err.Message);
            }
        }
        public void Enter(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs e)
        {
            // Both the main Enter key and the keypad Enter run the same toggle as a click, which
            // lets keyboard users operate the div, marked as a button with tabindex 0.
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                OnOrder();
            }
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "id", 
_id
);
            __builder.AddAttribute(2, "rel", 
_rel
);
            __builder.AddAttribute(3, "lbl", 
Label
);
            // Rendered as the string "false" while Color is "white", and "true" otherwise.
            __builder.AddAttribute(4, "is-active", 
Color == "white"?"false":"true"
);
            __builder.AddAttribute(5, "role", "button");
            __builder.AddAttribute(6, "tabindex", "0");
            __builder.AddAttribute(7, "style", "top: 4px; width: 40px; height: 40px; border-radius: 50%; line-height: 40px; font-size:14px; text-align: center; cursor: pointer; z-index: 999; font-weight:bold; min-height: 40px; min-width: 40px; border: 2px solid;");
            __builder.AddAttribute(8, "onkeypress", 
Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, 
Enter
)
);
            __builder.AddAttribute(9, "onclick", 
Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
OnOrder
)
);
            // Combines the localized "SortBy" text, the Label and the current direction label,
            // each separated by a space.
            __builder.AddAttribute(10, "aria-label", 
Localizer["SortBy"]
 + 
" "
 + 
Label
 + 
" "
 + 
_labelDirection
);
            __builder.AddAttribute(11, "b-qoxrp0p1gz");
            __builder.OpenElement(12, "i");
            __builder.AddAttribute(13, "class", "fa-solid " + 
Icon
 + " ");
            __builder.AddAttribute(14, "b-qoxrp0p1gz");
            __builder.CloseElement();
            __builder.AddMarkupContent(15, "\r\n    ");
            __builder.OpenElement(16, "span");
            __builder.AddAttribute(17, "aria-label", 
Color == "white"? " no active ":" active "
);
            __builder.AddAttribute(18, "b-qoxrp0p1gz");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}


namespace SharedUI.Shared.Common.Sort
{
    /// <summary>
    /// Pairs a label with an ascending and a descending SortCircle for the same column. Both
    /// circles use Section "myTasks" and background "#8dc63f".
    /// </summary>
    public class SortItem : ComponentBase
    {
        [Parameter]
        public string Title { get; set; }
        [Parameter]
        public string Label { get; set; }
        [Parameter]
        public EventCallback<OrderBy> SetOrder { get; set; }
        [Parameter]
        public string ColOrderSelected { get; set; }
        [Parameter]
        public string View { get; set; }
        protected override void OnInitialized()
        {

            base.OnInitialized();
        }
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "sort-items");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "mytasks-tool-item");
            __builder.AddContent(4, 
Label
);
            __builder.CloseElement();
            __builder.AddMarkupContent(5, "\r\n\r\n    ");
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "style", "float: left; display: flex; justify-content: center;");
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "mytasks-tool-item");
            // Both circles get the same Title, so their ids differ only by the _asc or _desc
            // suffix, and both share one rel value.
            __builder.OpenComponent<
SortCircle
>(10);
            // Both circles forward to the same parent SetOrder, so the parent receives the OrderBy
            // from whichever circle was used.
            __builder.AddAttribute(11, "SetOrder", 
Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(
Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Metis.WebUI.Shared.Common.OrderBy>(this, 
SetOrder
)
)
);
            __builder.AddAttribute(12, "ColorBackground", "#8dc63f");
            __builder.AddAttribute(13, "OrderDirection", 
Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck("asc"
)
);
            // Passing the parent's selected column lets each circle reset itself in
            // OnParametersSet when another column becomes the selected one.
            __builder.AddAttribute(14, "ColOrderSelected", ColOrderSelected);
            __builder.AddAttribute(15, "Title", 
Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(
Title
)
);
            __builder.AddAttribute(16, "Section", "myTasks");
            __builder.AddAttribute(17, "Label", 
Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(
Label
)
);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(18, "\r\n\r\n        ");
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", "mytasks-tool-item");
            __builder.OpenComponent<
SortCircle
>(21);
            __builder.AddAttribute(22, "SetOrder", 
Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(
Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Metis.WebUI.Shared.Common.OrderBy>(this, 
SetOrder
)
)
);
            __builder.AddAttribute(23, "ColOrderSelected", ColOrderSelected);
            __builder.AddAttribute(24, "ColorBackground", "#8dc63f");
            __builder.AddAttribute(25, "OrderDirection", 
Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck("desc"
)
);
            __builder.AddAttribute(26, "Title", 
Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(
Title
)
);
            __builder.AddAttribute(27, "Section", "myTasks");
            __builder.AddAttribute(28, "Label", 
Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(
Label
)
);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
