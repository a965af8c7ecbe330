/*
 * Width rule for one table column: a width type plus an optional value, which the catalogue's
 * Relative entries leave null.
 */
using Privivia.ObdeRex.Reports.Model.MlTable.Enums;

namespace Privivia.ObdeRex.Reports.Model.MlTable.TableComponents;

public class ColumnWidth
{
    public ColumnWidthType WidthType  { get; set; }
    public float?          WidthValue { get; set; }
}
