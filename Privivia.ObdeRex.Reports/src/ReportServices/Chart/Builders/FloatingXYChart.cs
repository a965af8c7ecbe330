/*
 * Draws each Y axis against the X axis values (a centre-of-pressure path) in equal units, with the
 * zero lines crossing the middle in place of a frame.
 */
using ScottPlot;

namespace Privivia.ObdeRex.Reports.ReportServices.Chart.Builders;

public class FloatingXYChart : ChartBuilderBase
{
    protected override void AddSeries(Plot plot, Model.Chart.Chart chart)
    {
        foreach (var series in chart.YAxles)
        {
            var (xs, ys) = Points(chart, series);
            var path = plot.Add.ScatterLine(xs, ys);
            if (SeriesColor(series.LineStyle.LineColor, series) is { } color) path.Color = color;
            path.LineWidth = series.LineStyle.LineWidth ?? 1;
        }

        if (chart.FloatingX || chart.FloatingY)
        {
            plot.Add.HorizontalLine(0, 1, Colors.Gray);
            plot.Add.VerticalLine(0, 1, Colors.Gray);
        }

        plot.Axes.SquareUnits();
    }
}
