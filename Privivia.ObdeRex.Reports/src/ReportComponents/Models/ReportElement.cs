/*
 * The content elements of an analysis report: text, chart, table, picture and page break, each
 * placed by order, row and column.
 */
using Privivia.ObdeRex.Reports.ReportComponents.Interfaces;
using Privivia.ObdeRex.Reports.ReportComponents.Styles;

namespace Privivia.ObdeRex.Reports.ReportComponents.Models;

public abstract class ReportElement : IReportElement
{
    public int Order { get; set; }
    public string Name { get; set; }
    public int Row { get; set; }
    public int Column { get; set; }
    public int ColumnSpan { get; set; }
    public int RowSpan { get; set; }
}

public class TextElement : ReportElement
{
    public string Content { get; set; }
    public TextStyle Style { get; set; }
}

public class GraphElement : ReportElement
{
    public Model.Chart.Chart Chart { get; set; }
    public float AspectRatio { get; set; }
}

public class TableElement : ReportElement
{
    public Model.MlTable.TableComponents.Table Table { get; set; }
}

public class ImageElement : ReportElement
{
    public byte[] ImageData { get; set; }
    public float AspectRatio { get; set; }
}

public class PageBreakElement : ReportElement
{
}
