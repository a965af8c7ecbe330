/*
 * Gathers table columns under one optional super header with its own header style, and reports how
 * many grid columns the group covers.
 */
using Privivia.ObdeRex.Reports.Model.MlTable.Styles;

namespace Privivia.ObdeRex.Reports.Model.MlTable.TableComponents;

public class ColumnGroup
{
    public string                  Name            { get; set; }
    public string                  DisplayName     { get; set; }
    public List<TableColumn>       Columns         { get; set; } = new List<TableColumn>();
    public bool                    HasSuperHeader  { get; set; }
    public ColumnGroupStyle        Style           { get; set; }
    
    /// <summary>
    /// Adds up the Span of every column, so spans 1, 2 and 1 give 4. An empty group gives 0, and a
    /// null Columns list makes Sum throw.
    /// </summary>
    public int Span => Columns.Sum(c => c.Span);
}
