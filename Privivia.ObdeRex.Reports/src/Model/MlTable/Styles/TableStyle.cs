/*
 * Table-wide border and background. BorderWidth is not nullable and starts at 1, while both
 * colours start null.
 */
using QuestPDF.Infrastructure;

namespace Privivia.ObdeRex.Reports.Model.MlTable.Styles;

public class TableStyle
{ 
    public Color?                 BorderColor     { get; set; }
    public float                  BorderWidth     { get; set; }    = 1;
    public Color?                 BackgroundColor { get; set; }
}
