namespace Metis.WebUI.Shared.Dashboard
{
    /// <summary>
    /// One page of the dashboards and reports the user may open (api/dashboard).
    /// </summary>
    public class DashboardVM
    {
        public List<DashboardDto> Dashboards { get; set; } = new List<DashboardDto>();
        public int TotalItems { get; set; }
    }

    /// <summary>
    /// A Power BI dashboard (Type "dashboard") or a report of the report server (Type "report").
    /// </summary>
    public class DashboardDto
    {
        public int Oid { get; set; }
        public string Key { get; set; }
        public string DisplayKey { get; set; }
        /// <summary>The report's address under dashboards/report/.</summary>
        public string Url { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string ReportId { get; set; }
        /// <summary>The table and column a Power BI report is filtered on, if any.</summary>
        public string Table { get; set; }
        public string Column { get; set; }
        public bool FilterPaneEnabled { get; set; }
    }

    /// <summary>
    /// The kinds of dashboards and reports a list can be filtered by (api/TypeReport).
    /// </summary>
    public class DashboardsReportsVM
    {
        public List<TypeReportDto> TypeReportDtos { get; set; } = new List<TypeReportDto>();
    }

    public class TypeReportDto
    {
        public string Title { get; set; }
    }
}
