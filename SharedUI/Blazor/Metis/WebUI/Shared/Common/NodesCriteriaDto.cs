namespace Metis.WebUI.Shared.Common
{
    /// <summary>
    /// The search, filter, order and page of a node list, kept in the app state per list.
    /// </summary>
    public class NodesCriteriaDto
    {
        public string SearchToken { get; set; } = string.Empty;
        public string FilterBy { get; set; }
        public OrderBy OrderBy { get; set; } = new OrderBy();
        public bool NewFilter { get; set; }
        public bool NewOrder { get; set; }
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 10;
        public int TotalItems { get; set; }
        public int CurrentPageItems { get; set; }
        public bool LoadingFlag { get; set; }
        public bool Processing { get; set; }
        public bool isLoadingSearch { get; set; }
        public bool isSearchButtonDisabled { get; set; }
        /// <summary>List the children of the node Oid rather than the nodes of a type.</summary>
        public bool ShowChildren { get; set; }
        public int Oid { get; set; }

        /// <summary>
        /// Pages needed for TotalItems at PageSize (at least one).
        /// </summary>
        public int GetTotalPages()
        {
            return PageSize <= 0 || TotalItems <= PageSize ? 1 : (TotalItems + PageSize - 1) / PageSize;
        }
    }

    /// <summary>
    /// A column and its direction ("asc", "desc" or "none").
    /// </summary>
    public class OrderBy
    {
        public string Column { get; set; }
        public string Direction { get; set; }
    }

    /// <summary>
    /// The page a paginator asks for.
    /// </summary>
    public class PagerDto
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
    }
}
