/*
 * One data series and its axis settings for a chart: values with optional X values, a group that
 * ties series to a shared axis, a colour, floating options, a line style, and text and tick
 * styles. The three style properties start as new instances, so they can be changed in place
 * without a null check.
 */
using System.Drawing;
using Privivia.ObdeRex.Reports.Enums;
using Privivia.ObdeRex.Reports.Model.Chart.Styles;

namespace Privivia.ObdeRex.Reports.Model.Chart;

/// <summary> Axis definition</summary>
public class Axis
{
    /// <summary> Axis name</summary>
    public string              Name               { get; set; }
    /// <summary> Axis group (usually allocated to left or right Y axis. (Default = "Default")</summary>
    public string              Group              { get; set; } = "Default";
    /// <summary>
    /// A System.Drawing.Color struct, so if it is never assigned it holds the default value,
    /// Color.Empty.
    /// </summary>
    public Color               Color              { get; set; }
    /// <summary>
    /// XValues starts null, while Values starts as an empty array, so Values.Length reads 0 on a
    /// fresh Axis.
    /// </summary>
    public double[]            XValues            { get; set; }
    public double[]            Values             { get; set; } = Array.Empty<double>();
    /// <summary> true, the axis is floating on the X axis. Default =false</summary>
    public bool                FloatingX          { get; set; }
    public bool                FloatingY          { get; set; }
    public bool                FloatingYAdjustable{ get; set; }
    /// <summary>
    /// Defaults to Right, whereas the chart-level YAxisAlignment starts at Left.
    /// </summary>
    public AxisAlignment       FloatingYAlignment { get; set; } = AxisAlignment.Right;
    public AxisType            Type               { get; set; } = AxisType.None;
    public LineStyle           LineStyle          { get; set; } = new();
    public AxisTextStyle       TextStyle          { get; set; } = new AxisTextStyle();
    public AxisTickStyle       TickStyle          { get; set; } = new AxisTickStyle();
}
