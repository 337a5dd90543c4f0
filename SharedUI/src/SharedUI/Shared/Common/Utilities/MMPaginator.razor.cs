/*
 * Previous/next paging control. A click or Enter key changes CriteriaDto.Page in place, records
 * the direction in action, and raises SelectPage with the Paginator field so the parent can
 * reload. The component rerenders whenever the shared MMAppState raises ChangeState: it subscribes
 * in OnInitialized and unsubscribes in Dispose. GetItemsPerPage turns the current page's item
 * count into a running total of items shown so far.
 */
using Metis.WebUI.Shared.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using SharedUI.Helpers;
using SharedUI.Localization;
using System;
using DtoU = Metis.WebUI.Shared.Common;

namespace SharedUI.Shared.Common.Utilities
{    public partial class MMPaginator : ComponentBase, IDisposable
    {
        [Inject]
        IStringLocalizer<Resources> Localizer { get; set; }

        [Parameter]
        public EventCallback<PagerDto> SelectPage { get; set; }

        [Parameter]
        public NodesCriteriaDto CriteriaDto { get; set; }

        [Parameter]
        public int ItemsCount { get; set; }
        private DtoU.PagerDto Paginator { get; set; } = new DtoU.PagerDto();
        public string action = "";
        public int ItemsPerPageCount = 0;

        [Inject]
        MMAppState State { get; set; }

        protected override void OnInitialized()
        {
            State.ChangeState += StateHasChanged;
            // CriteriaDto must already be set by the parent here, or this line throws. The running
            // count starts at one page's size.
            ItemsPerPageCount = CriteriaDto.PageSize;
        }
        protected override void OnParametersSet()
        {
        }
        private void SetkbPreviousPage(KeyboardEventArgs e)
        {
            // Both the main Enter key and the numeric keypad Enter key act like a click.
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                SetPreviousPage();
            }
        }
        private void SetkbNextPage(KeyboardEventArgs e)
        {
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                SetNextPage();
            }
        }
        private void SetPreviousPage()
        {
            // Page never drops below 1, but action is still set and SelectPage still fires when
            // already on page 1.
            if (CriteriaDto.Page > 1)
            {
                CriteriaDto.Page = CriteriaDto.Page - 1;
            }
            action = "previous";
            SelectPage.InvokeAsync(Paginator);
        }
        private int GetItemsPerPage(int currentItems, int pageSize, int page)
        {
             
            // With pageSize 10: page 1 with 4 items returns 4, and page 3 with 10 items returns
            // 30. Moving next to page 3 with 4 items returns 24, and moving previous to page 2
            // with fewer items returns 20. Past page 1, a short page with an empty action returns
            // the stored total unchanged.
            if (currentItems < pageSize && page == 1)
                return currentItems;

            else
            {
                
                if (currentItems < pageSize)
                {
                    if (action == "previous")
                    {
                        ItemsPerPageCount = pageSize * page;
                    }
                    else if (action == "next")
                    {
                        int auxPage = page - 1;
                        ItemsPerPageCount = (pageSize * auxPage) + currentItems;
                    }
                }
                else
                {
                    ItemsPerPageCount = (pageSize * page);
                }
                
                return ItemsPerPageCount;
            }
        }
        private void SetNextPage()
        {
            // Unlike SetPreviousPage, this step checks no limit before changing the page.
            CriteriaDto.Page = CriteriaDto.Page + 1;
            action = "next";
            SelectPage.InvokeAsync(Paginator);
        }
        /// <summary>
        /// Removes the handler added in OnInitialized so the shared state stops calling
        /// StateHasChanged on this component.
        /// </summary>
        public void Dispose()
        {
            State.ChangeState -= StateHasChanged;
        }
    }
}
