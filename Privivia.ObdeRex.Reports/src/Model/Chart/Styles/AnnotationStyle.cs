/*
 * Text and look of a chart annotation, using ScottPlot colours and alignment. Text and every
 * optional value start null, and Alignment starts at MiddleRight.
 */
using ScottPlot;

namespace Privivia.ObdeRex.Reports.Model.Chart.Styles;

public class AnnotationStyle
{
    public string    Text            { get; set; }
    public float?    FontSize        { get; set; }
    public string?   FontName        { get; set; }
    public Color?    FontColor       { get; set; }
    public Color?    BackGroundColor { get; set; }
    public Color?    BorderColor     { get; set; }
    public float?    BorderWidth     { get; set; }
    public Color?    ShadowColor     { get; set; }
    public float?    OffsetX         { get; set; }
    public float?    OffsetY         { get; set; }
    public Alignment Alignment       { get; set; } = Alignment.MiddleRight;
}
