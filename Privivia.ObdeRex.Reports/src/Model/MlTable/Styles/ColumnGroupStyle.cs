/*
 * Optional colours and font weight for a column group's super header; each stays null until set.
 */
using QuestPDF.Infrastructure;

namespace Privivia.ObdeRex.Reports.Model.MlTable.Styles;

public class ColumnGroupStyle
{
    public Color?                 HeaderBackgroundColor { get; set; }
    public Color?                 HeaderTextColor       { get; set; }
    public FontWeight?            HeaderFontWeight      { get; set; }
}
