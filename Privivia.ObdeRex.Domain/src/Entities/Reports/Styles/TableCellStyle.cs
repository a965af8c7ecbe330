/*
 * Styling for one report table cell, where BackgroundColor may be null.
 */
using System.Drawing;

namespace Privivia.ObdeRex.Domain.Entities.Reports.Styles;

public class TableCellStyle
{
    public Color? BackgroundColor { get; set; }
}
