/*
 * Optional background, text colour and font weight for one row; each stays null until set.
 */
using QuestPDF.Infrastructure;

namespace Privivia.ObdeRex.Reports.Model.MlTable.Styles;

public class RowStyle
{
    public Color?             BackgroundColor { get; set; }
    public Color?             TextColor       { get; set; }
    public FontWeight?        FontWeight      { get; set; }
}
