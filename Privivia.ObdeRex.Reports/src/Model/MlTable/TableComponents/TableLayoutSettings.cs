/*
 * Sizing and drawing options for a table: a size mode, an optional maximum width and height, and a
 * per-column width list that starts empty. Borders are on by default and alternating row colours
 * are off. SizeMode holds its enum's zero value until it is set.
 */
using Privivia.ObdeRex.Reports.Model.MlTable.Enums;
using Privivia.ObdeRex.Reports.Model.MlTable.Styles;

namespace Privivia.ObdeRex.Reports.Model.MlTable.TableComponents;

public class TableLayoutSettings
{
    public TableSizeMode       SizeMode           { get; set; }
    public float?              MaxWidth           { get; set; }
    public float?              MaxHeight          { get; set; }
    public List<ColumnWidth>   ColumnWidths       { get; set; } = new List<ColumnWidth>();
    public bool                ShowBorders        { get; set; } = true;
    public bool                AlternateRowColors { get; set; }
}
