/*
 * Legend settings built on ScottPlot types. The legend stays off until ShowLegend is set, and
 * position and orientation start at MiddleRight and Vertical through the two aliases. The nullable
 * font size, padding, widths and colours stay null until set.
 */
using ScottPlot;
using EdgeOrientation = ScottPlot.Orientation;
using EdgeAlignment   = ScottPlot.Alignment;

namespace Privivia.ObdeRex.Reports.Model.Chart.Styles;

public class LegendStyle
{
    public bool                 ShowLegend      { get; set; }
    public Edge?                Edge            { get; set; }
    public float?               FontSize        { get; set; }
    public EdgeAlignment        LegendPosition  { get; set; } = EdgeAlignment.MiddleRight;
    public EdgeOrientation      Orientation     { get; set; } = EdgeOrientation.Vertical;
    public PixelPadding?        Padding         { get; set; }
    public float?               OutlineWidth    { get; set; }
    public float?               SymbolWidth     { get; set; }
    public Color?               ShadowColor     { get; set; }
    public Color?               BackGroundColor { get; set; }
}
