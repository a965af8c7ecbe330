/*
 * Content of one cell: the raw Value, an optional FormattedValue that starts null, a column type
 * and a style. Both spans default to 1, so a cell covers one row and one column unless widened.
 */
using Privivia.ObdeRex.Reports.Model.MlTable.Enums;
using Privivia.ObdeRex.Reports.Model.MlTable.Styles;

namespace Privivia.ObdeRex.Reports.Model.MlTable.TableComponents;

public class TableCell
{
    public string          Value           {get; set;} 
    public string          FormattedValue  {get; set; }  = default;
    public ColumnType 	   Type            {get; set;}
    public CellStyle       Style           {get; set;}
    public int             ColSpan         {get; set; } = 1;
    public int             RowSpan         {get; set; } = 1;
}
