/*
 * Font and visibility settings for axis text, starting as black Arial at size 8, neither bold nor
 * italic. IsVisible and LabelIsVisible are separate flags, both on by default, and AxisTickStyle
 * inherits all of them.
 */
using System.Drawing;

namespace Privivia.ObdeRex.Reports.Model.Chart.Styles;

public class AxisTextStyle
{
    public string FontName       { get; set; } = "Arial";
    public int    FontSize       { get; set; } = 8;
    public Color  Color          { get; set; } = Color.Black;
    public bool   Bold           { get; set; }
    public bool   Italic         { get; set; }
    public bool   IsVisible      { get; set; } = true;
    public bool   LabelIsVisible { get; set; } = true;
}
