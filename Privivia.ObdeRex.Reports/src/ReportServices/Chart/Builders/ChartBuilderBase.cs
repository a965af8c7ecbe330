/*
 * What the chart builders share: a ScottPlot plot with the chart's title, its series drawn by the
 * builder, the X axis and Y axis labels and tick settings, the legend and the annotations. Series
 * without their own X values pair with the chart's X axis values by index.
 */
using System;
using System.Linq;
using Privivia.ObdeRex.Reports.Enums;
using Privivia.ObdeRex.Reports.Model.Chart.Styles;
using Privivia.ObdeRex.Reports.ReportComponents.Interfaces;
using ScottPlot;
using ScottPlot.TickGenerators;
using Axis = Privivia.ObdeRex.Reports.Model.Chart.Axis;
using Color = ScottPlot.Color;

namespace Privivia.ObdeRex.Reports.ReportServices.Chart.Builders;

public abstract class ChartBuilderBase : IChartBuilder
{
    /// <summary>
    /// Series are added first, so the current limits that SetAxes reads come from the plotted data;
    /// axes, legend, annotations and frame follow in that order.
    /// </summary>
    public Plot Create(Model.Chart.Chart element)
    {
        var plot = new Plot();
        if (!string.IsNullOrEmpty(element.Title))
        {
            // Titles are always drawn at font size 12.
            plot.Title(element.Title, 12);
        }

        AddSeries(plot, element);
        SetAxes(plot, element);
        SetLegend(plot, element);

        // Each annotation setting is applied only when it is set, otherwise ScottPlot's default
        // stays.
        foreach (var annotation in element.Annotations)
        {
            var added = plot.Add.Annotation(annotation.Text, annotation.Alignment);
            if (annotation.FontSize.HasValue) added.LabelFontSize = annotation.FontSize.Value;
            if (annotation.FontName != null) added.LabelFontName = annotation.FontName;
            if (annotation.FontColor.HasValue) added.LabelFontColor = annotation.FontColor.Value;
            if (annotation.BackGroundColor.HasValue) added.LabelBackgroundColor = annotation.BackGroundColor.Value;
            if (annotation.BorderColor.HasValue) added.LabelBorderColor = annotation.BorderColor.Value;
            if (annotation.BorderWidth.HasValue) added.LabelBorderWidth = annotation.BorderWidth.Value;
            if (annotation.ShadowColor.HasValue) added.LabelShadowColor = annotation.ShadowColor.Value;
            if (annotation.OffsetX.HasValue) added.OffsetX = annotation.OffsetX.Value;
            if (annotation.OffsetY.HasValue) added.OffsetY = annotation.OffsetY.Value;
        }

        if (element.IsFrameless)
        {
            plot.Layout.Frameless();
        }

        return plot;
    }

    protected abstract void AddSeries(Plot plot, Model.Chart.Chart chart);

    /// <summary>The axis on which the series are drawn: right when the chart says so.</summary>
    protected static IYAxis ValueAxis(Plot plot, Model.Chart.Chart chart) =>
        chart.YAxisAlignment == AxisAlignment.Right ? plot.Axes.Right : plot.Axes.Left;

    /// <summary>X and Y values of a series, cut to the shorter of the two.</summary>
    protected static (double[] Xs, double[] Ys) Points(Model.Chart.Chart chart, Axis series)
    {
        // X values come from the series, else the chart's X axis, else 1, 2, 3 and so on; a series
        // of 5 values on an X axis of 3 values gives 3 points.
        var xs = series.XValues ?? chart.XAxis?.Values ?? Enumerable.Range(1, series.Values.Length).Select(i => (double)i).ToArray();
        var count = Math.Min(xs.Length, series.Values.Length);
        return (xs.Take(count).ToArray(), series.Values.Take(count).ToArray());
    }

    /// <summary>
    /// Copies all four channels, alpha included.
    /// </summary>
    protected static Color ToColor(System.Drawing.Color color) => new(color.R, color.G, color.B, color.A);

    /// <summary>The series colour: the line style's, else the axis colour, else ScottPlot's next.</summary>
    protected static Color? SeriesColor(System.Drawing.Color? styleColor, Axis series) =>
        styleColor.HasValue ? ToColor(styleColor.Value) : series.Color.IsEmpty ? null : ToColor(series.Color);

    /// <summary>
    /// Any shape without a case here maps to None, which draws no marker.
    /// </summary>
    protected static ScottPlot.MarkerShape ToMarker(Enums.MarkerShape shape) => shape switch
    {
        Enums.MarkerShape.FilledCircle => ScottPlot.MarkerShape.FilledCircle,
        Enums.MarkerShape.FilledSquare => ScottPlot.MarkerShape.FilledSquare,
        Enums.MarkerShape.FilledTriangleUp => ScottPlot.MarkerShape.FilledTriangleUp,
        Enums.MarkerShape.FilledTriangleDown => ScottPlot.MarkerShape.FilledTriangleDown,
        Enums.MarkerShape.FilledDiamond => ScottPlot.MarkerShape.FilledDiamond,
        Enums.MarkerShape.OpenCircle => ScottPlot.MarkerShape.OpenCircle,
        Enums.MarkerShape.OpenSquare => ScottPlot.MarkerShape.OpenSquare,
        Enums.MarkerShape.OpenTriangleUp => ScottPlot.MarkerShape.OpenTriangleUp,
        Enums.MarkerShape.OpenTriangleDown => ScottPlot.MarkerShape.OpenTriangleDown,
        Enums.MarkerShape.OpenDiamond => ScottPlot.MarkerShape.OpenDiamond,
        Enums.MarkerShape.Eks => ScottPlot.MarkerShape.Eks,
        Enums.MarkerShape.Cross => ScottPlot.MarkerShape.Cross,
        Enums.MarkerShape.VerticalBar => ScottPlot.MarkerShape.VerticalBar,
        Enums.MarkerShape.HorizontalBar => ScottPlot.MarkerShape.HorizontalBar,
        Enums.MarkerShape.TriUp => ScottPlot.MarkerShape.TriUp,
        Enums.MarkerShape.TriDown => ScottPlot.MarkerShape.TriDown,
        Enums.MarkerShape.Asterisk => ScottPlot.MarkerShape.Asterisk,
        Enums.MarkerShape.HashTag => ScottPlot.MarkerShape.HashTag,
        _ => ScottPlot.MarkerShape.None
    };

    private static void SetAxes(Plot plot, Model.Chart.Chart chart)
    {
        if (chart.XAxis != null)
        {
            StyleAxis(plot.Axes.Bottom, chart.XAxis.Name, chart.XAxis.TextStyle, chart.XAxis.TickStyle);
            // A missing Min or Max keeps the current limit on that side, so one bound can be fixed
            // alone.
            if (chart.XAxis.TickStyle.Min.HasValue || chart.XAxis.TickStyle.Max.HasValue)
            {
                var limits = plot.Axes.GetLimits();
                plot.Axes.SetLimitsX(chart.XAxis.TickStyle.Min ?? limits.Left, chart.XAxis.TickStyle.Max ?? limits.Right);
            }
        }

        // Only the first Y axis is styled and limited, on the side ValueAxis picks; any further Y
        // axes only supply series.
        var first = chart.YAxles.FirstOrDefault();
        var valueAxis = ValueAxis(plot, chart);
        if (first != null)
        {
            StyleAxis(valueAxis, first.Name, first.TextStyle, first.TickStyle);
            if (first.TickStyle.Min.HasValue || first.TickStyle.Max.HasValue)
            {
                // Limits are read for the bottom axis paired with the value axis, so a right-hand
                // value axis keeps its own range.
                var limits = plot.Axes.GetLimits(plot.Axes.Bottom, valueAxis);
                plot.Axes.SetLimitsY(first.TickStyle.Min ?? limits.Bottom, first.TickStyle.Max ?? limits.Top, valueAxis);
            }
        }

        if (chart.Ticks != null)
        {
            // Manual ticks are set last, so they replace any fixed-interval generator that
            // StyleAxis gave the X axis.
            plot.Axes.Bottom.TickGenerator = new NumericManual(chart.Ticks);
        }
    }

    private static void StyleAxis(IAxis axis, string name, AxisTextStyle text, AxisTickStyle ticks)
    {
        // The name shows only when both the text and its label are visible, and a null name gives
        // an empty label.
        axis.Label.Text = text.IsVisible && text.LabelIsVisible ? name ?? "" : "";
        axis.Label.FontSize = text.FontSize;
        axis.Label.Bold = text.Bold;
        axis.Label.Italic = text.Italic;
        axis.Label.ForeColor = ToColor(text.Color);
        axis.TickLabelStyle.FontSize = ticks.FontSize;
        axis.TickLabelStyle.IsVisible = ticks.IsVisible && ticks.LabelIsVisible;
        // The pattern is false for null and for steps of 0 or less, which keep the automatic
        // ticks.
        if (ticks.TickStep is > 0)
        {
            axis.TickGenerator = new NumericFixedInterval(ticks.TickStep.Value);
        }

        if (ticks.Length.HasValue)
        {
            axis.MajorTickStyle.Length = (float)ticks.Length.Value;
        }
    }

    private static void SetLegend(Plot plot, Model.Chart.Chart chart)
    {
        var style = chart.LegendStyle;
        // Manual items are added before the visibility check, so they are placed on the plot
        // whether or not the legend is shown.
        foreach (var item in chart.ManualLegendItems)
        {
            plot.Legend.ManualItems.Add(item);
        }

        if (!style.ShowLegend)
        {
            plot.HideLegend();
            return;
        }

        // Position and orientation are always set when shown; the settings below override
        // ScottPlot's only when given.
        plot.ShowLegend(style.LegendPosition, style.Orientation);
        if (style.FontSize.HasValue) plot.Legend.FontSize = style.FontSize.Value;
        if (style.Padding.HasValue) plot.Legend.Padding = style.Padding.Value;
        if (style.OutlineWidth.HasValue) plot.Legend.OutlineWidth = style.OutlineWidth.Value;
        if (style.SymbolWidth.HasValue) plot.Legend.SymbolWidth = style.SymbolWidth.Value;
        if (style.ShadowColor.HasValue) plot.Legend.ShadowColor = style.ShadowColor.Value;
        if (style.BackGroundColor.HasValue) plot.Legend.BackgroundColor = style.BackGroundColor.Value;
    }
}
