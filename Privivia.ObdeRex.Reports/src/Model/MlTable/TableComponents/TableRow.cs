/*
 * One row of a table: cells stored by string key, an optional group key, flags for header and
 * sub-header rows, and a row style. Cells is a Dictionary, so each key holds at most one cell, and
 * calling Add with an existing key throws.
 */
using System.Collections.Generic;
using Privivia.ObdeRex.Reports.Model.MlTable.Enums;
using Privivia.ObdeRex.Reports.Model.MlTable.Styles;

namespace Privivia.ObdeRex.Reports.Model.MlTable.TableComponents;

public class TableRow
{
    public string                       Key        { get; set;} 
    public Dictionary<string, TableCell> Cells      { get; set; } = new Dictionary<string, TableCell>();
    public string                       GroupKey   { get; set; }
    public bool                         IsHeader   { get; set; }
    public bool                         IsSubHeader{ get; set; }
    public RowStyle                     Style      { get; set;}
}
