/*
 * Draws the chart's own ScottPlot bars when it has them; otherwise each Y axis becomes a row of
 * bars at its X positions, the series of one position side by side, labelled with their value in
 * the label format when the line style asks for it, named in the legend by their legend text.
 */
using System.Collections.Generic;
using ScottPlot;

namespace Privivia.ObdeRex.Reports.ReportServices.Chart.Builders;

public class BarChart : ChartBuilderBase
{
    protected override void AddSeries(Plot plot, Model.Chart.Chart chart)
    {
        if (chart.Bars != null)
        {
            plot.Add.Bars(chart.Bars).Axes.YAxis = ValueAxis(plot, chart);
            return;
        }

        var count = chart.YAxles.Count;
        var width = 0.8 / (count == 0 ? 1 : count);
        for (var n = 0; n < count; n++)
        {
            var series = chart.YAxles[n];
            var style = series.LineStyle;
            var (xs, ys) = Points(chart, series);
            var fill = SeriesColor(style.FillColor, series) ?? plot.Add.Palette.GetColor(n);
            var bars = new List<Bar>();
            for (var i = 0; i < xs.Length; i++)
            {
                bars.Add(new Bar
                {
                    Position = xs[i] - 0.4 + width * (n + 0.5),
                    Value = ys[i],
                    Size = width,
                    FillColor = fill,
                    LineColor = style.LineColor.HasValue ? ToColor(style.LineColor.Value) : fill,
                    LineWidth = style.LineWidth ?? 0,
                    Label = style.LabelIsVisible ? ys[i].ToString(style.LabelFormat ?? "0.0") : null
                });
            }

            var barPlot = plot.Add.Bars(bars);
            barPlot.Axes.YAxis = ValueAxis(plot, chart);
            if (style.LabelFontSize.HasValue) barPlot.ValueLabelStyle.FontSize = style.LabelFontSize.Value;
            if (!string.IsNullOrEmpty(style.LegendText))
            {
                plot.Legend.ManualItems.Add(new LegendItem { LabelText = style.LegendText, FillColor = fill });
            }
        }

        plot.Axes.Margins(bottom: 0);
    }
}
