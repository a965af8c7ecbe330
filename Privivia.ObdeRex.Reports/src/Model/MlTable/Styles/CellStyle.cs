/*
 * Per-cell overrides using QuestPDF colours. The nullable colour, weight and size stay null until
 * set, while Alignment is not nullable and holds its enum default unless assigned.
 */
using QuestPDF.Infrastructure;

namespace Privivia.ObdeRex.Reports.Model.MlTable.Styles;

public class CellStyle
{
    public Color?                     BackgroundColor { get; set; }
    public Color?                     FontColor       { get; set; }
    public FontWeight?                FontWeight      { get; set; }
    public float?                     FontSize        { get; set; }
    public HorizontalAlignment        Alignment       { get; set; } 
}
