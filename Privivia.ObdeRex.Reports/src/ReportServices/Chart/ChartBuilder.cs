/*
 * Draws a report element's chart as an SVG inside a light grey bordered box whose shape follows
 * the element's aspect ratio. Anything other than a GraphElement is skipped, and a builder shared
 * by all calls is chosen by chart type.
 */
using System.Collections.Generic;
using Privivia.ObdeRex.Reports.Enums;
using Privivia.ObdeRex.Reports.ReportComponents.Interfaces;
using Privivia.ObdeRex.Reports.ReportComponents.Models;
using Privivia.ObdeRex.Reports.ReportServices.Chart.Builders;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace Privivia.ObdeRex.Reports.ReportServices.Chart;

public class ChartBuilder : IElementBuilder
{
    /// <summary>
    /// A chart type missing from this map makes the lookup below throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<ChartType, IChartBuilder> ChartBuilders = new()
    {
        { ChartType.Line, new LineChart() },
        { ChartType.Bars, new BarChart() },
        { ChartType.Scatter, new ScatterChart() },
        { ChartType.RadialGauge, new RadialGaugeChart() },
        { ChartType.FloatingXY, new FloatingXYChart() }
    };

    public void BuildContainer(IContainer container, IReportElement element)
    {
        if (element is not GraphElement graphElement) 
            return;

        var source = graphElement.Chart;

        container.Column(column =>
        {
            column.Item().Border(1).BorderColor(Colors.Grey.Lighten2).AspectRatio(graphElement.AspectRatio, AspectRatioOption.FitArea)
                .Svg(size =>
                {
                    var chartBuilder = ChartBuilders[source.Type];
                    // The size is truncated to whole units, so a width of 250.7 is drawn at 250.
                    return chartBuilder.Create(source).GetSvgXml((int)size.Width, (int)size.Height);
                });
        });
    }
}
