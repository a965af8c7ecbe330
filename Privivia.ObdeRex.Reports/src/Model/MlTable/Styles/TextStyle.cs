/*
 * Text overrides for a column's content, read through TableColumn.TextStyle. The colours are
 * System.Drawing colours, and all three values are nullable and start null.
 */
using System.Drawing;
using Privivia.ObdeRex.Reports.Model.MlTable.Enums;

namespace Privivia.ObdeRex.Reports.Model.MlTable.Styles;

/// <summary>
/// Defines the visual styling for table content, including text formatting such as color,
/// font weight, and font size. This class allows for customization of the appearance of text
/// within table components, ensuring flexibility in the formatting and presentation of table data.
/// </summary>
public class TextStyle
{
    public Color?      FontColor  { get; set; }
    public FontWeight? FontWeight { get; set; }
    public float?      FontSize   { get; set; }
}
