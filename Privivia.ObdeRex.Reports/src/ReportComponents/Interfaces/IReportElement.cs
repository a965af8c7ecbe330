/*
 * Common shape of report elements: an order and a name, plus a grid row, column and spans.
 */
namespace Privivia.ObdeRex.Reports.ReportComponents.Interfaces;

public interface IReportElement
{
    int Order { get; set; }
    string Name { get; set; }
    int Row { get; set; }
    int Column { get; set; }
    int ColumnSpan { get; set; }
    int RowSpan { get; set; }
}
