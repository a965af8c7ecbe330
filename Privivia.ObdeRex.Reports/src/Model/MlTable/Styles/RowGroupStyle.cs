/*
 * Optional colours and font weight for a row group's header row; each stays null until set.
 */
using QuestPDF.Infrastructure;

namespace Privivia.ObdeRex.Reports.Model.MlTable.Styles;

public class RowGroupStyle
{
    public Color?            HeaderBackgroundColor { get; set; }
    public Color?            HeaderTextColor       { get; set; }
    public FontWeight?       HeaderFontWeight      { get; set; }
}
