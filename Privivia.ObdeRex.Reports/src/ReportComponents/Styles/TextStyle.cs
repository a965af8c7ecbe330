/*
 * Optional text settings of a text element; MlReportBuilder applies only those that are set.
 */
using Privivia.ObdeRex.Reports.ReportComponents.Enums;
using QuestPDF.Infrastructure;

namespace Privivia.ObdeRex.Reports.ReportComponents.Styles;

public class TextStyle
{
    public float? FontSize { get; set; }
    public FontWeight? FontWeight { get; set; }
    public TextAlignment? Alignment { get; set; }
    public bool? IsItalic { get; set; }
    public Color? FontColor { get; set; }
}
