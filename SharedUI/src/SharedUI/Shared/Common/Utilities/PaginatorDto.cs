/*
 * Paging settings holding a total item count; by default the page is 1 and each page holds six
 * items.
 */
namespace SharedUI.Shared.Common.Utilities
{
    public class PaginatorDto
    {
        public int TotalItems { get; set; }
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 6;
    }
}
