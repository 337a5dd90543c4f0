namespace Metis.WebUI.Shared.MyMetrics
{
    /// <summary>
    /// The user's task metrics (api/MyMetrics): counts and the average task age per month.
    /// </summary>
    public class MyMetricsVm
    {
        public int MyTasksCount { get; set; }
        public double AgeOfMyTasksAverage { get; set; }
        public int OldestMyTaskDays { get; set; }
        public List<MetricMonthDto> MonthsList { get; set; } = new List<MetricMonthDto>();
    }

    public class MetricMonthDto
    {
        public int Year { get; set; }
        public string Month { get; set; }
        public string ShortMonthName { get; set; }
        public int Days { get; set; }
    }
}
