/*
 * Drawing options for one series: marker, line and fill colours from System.Drawing, sizes and
 * widths, smoothing, label settings, legend text and custom labels. Every colour and size is
 * nullable and starts null. Smooth is a nullable bool, so it can stay unset as well as true or
 * false, while LabelIsVisible is a plain bool that starts false.
 */
using System.Drawing;
using Privivia.ObdeRex.Reports.Enums;

namespace Privivia.ObdeRex.Reports.Model.Chart.Styles;

public class LineStyle
{
    public MarkerShape?         MarkerShape       { get; set;}
    public Color?               MarkerColor       { get; set;}
    public Color?               LineColor         { get; set;}
    public Color?               FillColor         { get; set;}
    public bool?                Smooth            { get; set; }
    public bool                 LabelIsVisible    { get; set; }
    public float?               LabelFontSize     { get; set; }
    public float?               LineWidth         { get; set;}
    public float?               MarkerSize        { get; set;}
    public float?               LabelOffset       { get; set;}
    public string               LabelFormat       { get; set; }
    public string               LegendText        { get; set; }
    public string[]             CustomLabels      { get; set; }
}
