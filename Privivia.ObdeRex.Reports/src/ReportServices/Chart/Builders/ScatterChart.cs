/*
 * Draws every Y axis of the chart as points against its X values; a line joins them only when the
 * line style gives a width.
 */
using ScottPlot;

namespace Privivia.ObdeRex.Reports.ReportServices.Chart.Builders;

public class ScatterChart : ChartBuilderBase
{
    protected override void AddSeries(Plot plot, Model.Chart.Chart chart)
    {
        foreach (var series in chart.YAxles)
        {
            var (xs, ys) = Points(chart, series);
            var points = plot.Add.Scatter(xs, ys);
            points.Axes.YAxis = ValueAxis(plot, chart);
            var style = series.LineStyle;
            if (SeriesColor(style.MarkerColor ?? style.LineColor, series) is { } color) points.Color = color;
            points.LineWidth = style.LineWidth ?? 0;
            points.MarkerShape = ToMarker(style.MarkerShape ?? Enums.MarkerShape.FilledCircle);
            points.MarkerSize = style.MarkerSize ?? 5;
            points.LegendText = style.LegendText ?? "";
        }
    }
}
