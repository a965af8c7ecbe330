/*
 * The kinds of chart a Chart can be; an unset Chart.Type is Line, the first member.
 */
namespace Privivia.ObdeRex.Reports.Enums;

public enum ChartType
{
    Line,
    Bars,
    Scatter,
    Radar,
    RadialGauge,
    FloatingXY
}
