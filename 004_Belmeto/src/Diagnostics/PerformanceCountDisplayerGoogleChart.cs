/*
 * Shows up to seven counters as a grouped bar chart, with a time series in microseconds and a
 * count series, titled with their summed elapsed time. The image opens only if OpenImageInViewer
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belmeto.Data.Charts;

namespace Belmeto.Diagnostics
{
    public class PerformanceCountDisplayerGoogleChart : IPerformanceCountDisplayer
    {
        public PerformanceCountDisplayerGoogleChart(bool openImageInViewer)
        {
            OpenImageInViewer = openImageInViewer;
        }

        public bool OpenImageInViewer { get; set; }

        public void Show(Dictionary<string, PerformanceCounter> items)
        {
            // Reassigning items limits both the bars and the title's total to the first seven
            // entries in enumeration order.
            items =
                items.Take(7).ToDictionary(p => p.Key, p => p.Value);

            var data =
                new ChartSeriesData<long>(items.Keys) { items.Values.Select(v => Convert.ToInt64(v.Microseconds)), items.Values.Select(v => v.Count) };
            data.SeriesLegend = new[] { "Time [μs]", "Count" };

            var chart = new GoogleBarCharts(data);
            chart.BarType = GoogleBarChartType.Grouped;
            chart.Params.Add("chtt",
                $"Total (PC): {TimeSpan.FromTicks(items.Values.Sum(pc => pc.Elapsed.Ticks)):c}");
            chart.Setup();
            if (OpenImageInViewer)
            {
                chart.OpenInImageViewer();
            }
        }
    }
}
