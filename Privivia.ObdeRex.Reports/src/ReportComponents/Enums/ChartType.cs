/*
 * Chart kinds a report can include, such as bar, line and pie.
 */
namespace Privivia.ObdeRex.Reports.ReportComponents.Enums;

public enum ChartType
{
    Bar,
    Line,
    Pie,
    Column,
    Area
}
