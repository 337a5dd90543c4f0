/*
 * Lays out a node-browsing card for one TypeKey: a debug panel, the MMToolBarNodes toolbar, a
 * NodesByTypeList and an MMPaginator. The toolbar, the list and the paginator all receive the same
 * State.NodesCriteria instance. Changes the toolbar writes into that object are therefore seen by
 * the list and the paginator on their next render. The debug panel shows the same object's fields
 * and is always rendered, but it is hidden unless State.IsDebugMode is set. Re-rendering follows
 * MMAppState's ChangeState event, which is subscribed at initialization and removed in Dispose.
 */
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using SharedUI.Helpers;
using SharedUI.Localization;
using SharedUI.Shared.Common;
using SharedUI.Shared.Common.Utilities;
using System;
using System.Threading.Tasks;

namespace SharedUI.Shared.ExploreDatabase
{
    public class NodesByTypeDetail : ComponentBase, IDisposable
    {
        [Inject]
        IStringLocalizer<Resources> Localizer { get; set; } = null;

        [Inject]
        MMAppState State { get; set; }

        [Parameter]
        public string TypeKey { get; set; }

        public string CurrentTypeKey { get; set; }

        [Parameter]
        public bool ShowChildren { get; set; } = false;
        NodesCriteriaDto NodesCriteria { get; set; } = new();


        protected override Task OnInitializedAsync()
        {
            // Each State.StateChanged re-renders this page, so the debug panel and the children
            // pick up changes made to the shared criteria.
            State.ChangeState += StateHasChanged;
            return base.OnInitializedAsync();
        }
        protected override void OnParametersSet()
        {

        }

        private void SetCriteriaHandler(NodesCriteriaDto criteriaInfo)
        {

        }

        private void PagerHandler(PagerDto pagerInfo)
        {

        }

        public void Dispose()
        {
            // Removes the handler added in OnInitializedAsync; without this the state would keep
            // calling StateHasChanged on a disposed component.
            State.ChangeState -= StateHasChanged;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container-fluid");

            builder.OpenElement(2, "div");
            // When IsDebugMode is false the class becomes "mm-debug mm-debug-Paginator d-none", so
            // the panel stays in the markup but is hidden; when it is true the class ends in a
            // trailing space instead.
            builder.AddAttribute(3, "class", "mm-debug mm-debug-Paginator " + (State.IsDebugMode ? "" : "d-none"));
            builder.AddMarkupContent(4, "\r\n        TODO: Add authorization role view.\r\n        ");
            builder.OpenComponent<MMCardGeneric>(5);
            builder.AddAttribute(6, "CardContainerCssClass", "col-md-12");
            // The card body is a RenderFragment, so the criteria values are read when the card
            // renders its body, not when this method builds the outer tree.
            builder.AddAttribute(7, "CardBody", (RenderFragment)(body =>
            {
                // Reads the shared criteria object itself, so the panel shows exactly what the
                // toolbar and paginator are working on. criteria.OrderBy must be non-null for the
                // two order rows below.
                var criteria = State.NodesCriteria;
                body.OpenElement(8, "div");
                body.AddAttribute(9, "class", "comment-text");
                body.OpenElement(10, "ul");
                body.AddAttribute(11, "class", "list-group list-group-flush list-group-horizontal");

                body.OpenElement(12, "li");
                body.AddAttribute(13, "class", "list-group-item");
                body.AddContent(14, "Filter by: ");
                body.OpenElement(15, "strong");
                body.AddContent(16, criteria.FilterBy);
                body.CloseElement();
                body.CloseElement();
                body.AddMarkupContent(17, "\r\n                        ");

                body.OpenElement(18, "li");
                body.AddAttribute(19, "class", "list-group-item");
                body.AddContent(20, "Search Token: ");
                body.OpenElement(21, "strong");
                body.AddContent(22, criteria.SearchToken);
                body.CloseElement();
                body.CloseElement();
                body.AddMarkupContent(23, "\r\n                        ");

                body.OpenElement(24, "li");
                body.AddAttribute(25, "class", "list-group-item");
                body.AddContent(26, "Column order: ");
                body.OpenElement(27, "strong");
                body.AddContent(28, criteria.OrderBy.Column);
                body.CloseElement();
                body.CloseElement();
                body.AddMarkupContent(29, "\r\n                        ");

                body.OpenElement(30, "li");
                body.AddAttribute(31, "class", "list-group-item");
                body.AddContent(32, "Order by direction: ");
                body.OpenElement(33, "strong");
                body.AddContent(34, criteria.OrderBy.Direction);
                body.CloseElement();
                body.CloseElement();
                body.AddMarkupContent(35, "\r\n                        ");

                body.OpenElement(36, "li");
                body.AddAttribute(37, "class", "list-group-item");
                body.AddContent(38, "Page: ");
                body.OpenElement(39, "strong");
                // The cast picks AddContent's object overload, which renders the value's text
                // form; the same holds for the three numeric rows that follow.
                body.AddContent(40, (object)criteria.Page);
                body.CloseElement();
                body.CloseElement();
                body.AddMarkupContent(41, "\r\n                        ");

                body.OpenElement(42, "li");
                body.AddAttribute(43, "class", "list-group-item");
                body.AddContent(44, "Page Size: ");
                body.OpenElement(45, "strong");
                body.AddContent(46, (object)criteria.PageSize);
                body.CloseElement();
                body.CloseElement();
                body.AddMarkupContent(47, "\r\n                        ");

                body.OpenElement(48, "li");
                body.AddAttribute(49, "class", "list-group-item");
                body.AddContent(50, "CurrentPageItems: ");
                body.OpenElement(51, "strong");
                body.AddContent(52, (object)criteria.CurrentPageItems);
                body.CloseElement();
                body.CloseElement();
                body.AddMarkupContent(53, "\r\n                        ");

                body.OpenElement(54, "li");
                body.AddAttribute(55, "class", "list-group-item");
                body.AddContent(56, "TotalItems: ");
                body.OpenElement(57, "strong");
                body.AddContent(58, (object)criteria.TotalItems);
                body.CloseElement();
                body.CloseElement();

                body.CloseElement();
                body.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(59, "\r\n    ");

            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "card");
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "card-header p-0");
            // The toolbar receives State.NodesCriteria as CriteriaDto and changes it in place, so
            // ordering and filtering reach the list through that shared object.
            builder.OpenComponent<MMToolBarNodes>(64);
            builder.AddAttribute(65, "SetSearchCriteria", EventCallback.Factory.Create<NodesCriteriaDto>(this, SetCriteriaHandler));
            // Passing the shared instance rather than a copy is what links the toolbar's edits to
            // the list and paginator below.
            builder.AddAttribute(66, "CriteriaDto", State.NodesCriteria);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(67, "\r\n\r\n        ");

            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "card-body table-responsive p-3");
            builder.OpenComponent<NodesByTypeList>(70);
            // The list receives the same criteria object plus the TypeKey and ShowChildren
            // parameters given to this page.
            builder.AddAttribute(71, "NodesCriteria", State.NodesCriteria);
            builder.AddAttribute(72, "TypeKey", TypeKey);
            builder.AddAttribute(73, "ShowChildren", ShowChildren);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(74, "\r\n\r\n    ");

            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "card-footer clearfix p-0");
            builder.OpenComponent<MMPaginator>(77);
            builder.AddAttribute(78, "SelectPage", EventCallback.Factory.Create<PagerDto>(this, PagerHandler));
            // The paginator is bound to the same shared criteria instance as the toolbar and the
            // list.
            builder.AddAttribute(79, "CriteriaDto", State.NodesCriteria);
            builder.AddAttribute(80, "ItemsCount", 6);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
