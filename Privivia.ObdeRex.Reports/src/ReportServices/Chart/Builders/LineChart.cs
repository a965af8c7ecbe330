/*
 * Draws every Y axis of the chart as a line against its X values, smoothed and marked as its line
 * style says.
 */
using Privivia.ObdeRex.Reports.Enums;
using ScottPlot;

namespace Privivia.ObdeRex.Reports.ReportServices.Chart.Builders;

public class LineChart : ChartBuilderBase
{
    protected override void AddSeries(Plot plot, Model.Chart.Chart chart)
    {
        foreach (var series in chart.YAxles)
        {
            var (xs, ys) = Points(chart, series);
            var line = plot.Add.Scatter(xs, ys);
            line.Axes.YAxis = ValueAxis(plot, chart);
            var style = series.LineStyle;
            if (SeriesColor(style.LineColor, series) is { } color) line.Color = color;
            line.LineWidth = style.LineWidth ?? 1;
            line.Smooth = style.Smooth ?? false;
            line.MarkerShape = ToMarker(style.MarkerShape ?? Enums.MarkerShape.None);
            line.MarkerSize = style.MarkerSize ?? (style.MarkerShape.HasValue ? 5 : 0);
            if (style.MarkerColor.HasValue) line.MarkerColor = ToColor(style.MarkerColor.Value);
            line.LegendText = style.LegendText ?? "";
        }
    }
}
