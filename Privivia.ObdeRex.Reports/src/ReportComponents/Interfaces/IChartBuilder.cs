/*
 * Contract that turns a report chart model into a ScottPlot Plot.
 */
using Privivia.ObdeRex.Reports.Model.Chart;
using ScottPlot;

namespace Privivia.ObdeRex.Reports.ReportComponents.Interfaces;

public interface IChartBuilder
{
    Plot Create(Chart element);
}
