/*
 * Builds line-chart configuration objects as anonymous types whose property names (type, options,
 * data.datasets, data.labels) follow the Chart.js config layout once serialized to JSON. The
 * constructor fills one dataset from caller data, and the static Config property returns a new
 * object with fixed sample data on each read.
 */
using System.Collections.Generic;

namespace SharedUI.Shared.ChartsConfig;

public class AreaChart
{
    public object Config2 { get; set; }

    /// <summary>
    /// dataList supplies the y values and myList the x labels. Each inner list is one label, which
    /// Chart.js draws over several lines when it has more than one entry. For example, [4, 7] with
    /// [["Jan"], ["Feb", "late"]] gives two points, and the second is labelled on two lines.
    /// </summary>
    public AreaChart(List<int> dataList, List<List<string>> myList, string title)
    {
        Config2 = new
        {
            type = "line",
            options = new
            {
                responsive = false
            },
            data = new
            {
                datasets = new[]
                {
                    new
                    {
                        label = title,
                        backgroundColor = "rgba(141, 198, 63, 0.9)",
                        borderColor = "rgba(141, 198, 63, 0.8)",
                        data = dataList
                    }
                },
                labels = myList
            }
        };
    }

    public static object Config
    {
        get
        {
            return new
            {
                type = "line",
                options = new { responsive = false },
                data = new
                {
                    datasets = new[]
                    {
                        new
                        {
                            label = "Average Duration in Days of Tasks in My Tasks",
                            backgroundColor = "rgba(141, 198, 63, 0.9)",
                            borderColor = "rgba(141, 198, 63, 0.8)",
                            data = new[]
                            {
                                0, 10, 25, 12, 20, 30, 45
                            }
                        }
                    },
                    labels = new[]
                    {
                        "January",
                        "February",
                        "March",
                        "April",
                        "May",
                        "June"
                    }
                }
            };
        }
    }
}
