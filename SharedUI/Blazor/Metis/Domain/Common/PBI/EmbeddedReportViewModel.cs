namespace Metis.Domain.Common.PBI
{
    /// <summary>
    /// What the Power BI embedding needs (api/powerbi/report): the report, its embed address and
    /// token, or the error that kept the server from getting them.
    /// </summary>
    public class EmbeddedReportViewModel
    {
        public int Oid { get; set; }
        public Guid ReportId { get; set; }
        public string EmbedUrl { get; set; }
        public string AccessToken { get; set; }
        public string Error { get; set; }
    }
}
