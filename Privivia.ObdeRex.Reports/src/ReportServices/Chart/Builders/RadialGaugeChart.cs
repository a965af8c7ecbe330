/*
 * Draws the X axis values (a joint's minimum and maximum angle) as radial gauges.
 */
using System;
using System.Linq;
using ScottPlot;

namespace Privivia.ObdeRex.Reports.ReportServices.Chart.Builders;

public class RadialGaugeChart : ChartBuilderBase
{
    protected override void AddSeries(Plot plot, Model.Chart.Chart chart)
    {
        // A missing X axis or an empty list adds no gauge, though Create still styles the axes and
        // legend.
        var values = chart.XAxis?.Values ?? Array.Empty<double>();
        if (values.Length == 0)
        {
            return;
        }

        // Gauge sizes use absolute values while labels keep the sign: -12.34 draws as 12.34 and is
        // labelled -12.3.
        var gauges = plot.Add.RadialGaugePlot(values.Select(Math.Abs).ToArray());
        gauges.Labels = values.Select(v => v.ToString("0.#")).ToArray();
        gauges.MaximumAngle = 360;
        gauges.GaugeMode = RadialGaugeMode.SingleGauge;
        plot.Axes.Frameless();
        plot.HideGrid();
    }
}
