/*
 * Describes one column: its Key, heading text, type, format string, alignment and styles. Span is
 * the number of grid columns it covers; it starts at 1 and ColumnGroup.Span adds these values up.
 * The visibility flag starts true.
 */
using System;
using Privivia.ObdeRex.Reports.Model.MlTable.Enums;
using Privivia.ObdeRex.Reports.Model.MlTable.Styles;

namespace Privivia.ObdeRex.Reports.Model.MlTable.TableComponents;

public class TableColumn
{
    public string              Key            { get; set; }
    /// <summary>
    /// Starts as an empty string rather than null, so the heading can be read without a null check
    /// unless it is set to null.
    /// </summary>
    public string              DisplayName    { get; set; } = string.Empty;
    public ColumnType          Type           { get; set; }
    public string              Format         { get; set; }
    public HorizontalAlignment Alignment      { get; set; }
    public ColumnStyle         Style          { get; set; }
    public TextStyle           TextStyle      { get; set; }
    public int                 Span           { get; set; } = 1;
    public bool                IsVisible      { get; set; } = true;
    
}
