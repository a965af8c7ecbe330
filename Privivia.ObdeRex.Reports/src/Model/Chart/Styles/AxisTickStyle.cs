namespace Privivia.ObdeRex.Reports.Model.Chart.Styles;

/// <summary> Axis tick definition</summary>
public class AxisTickStyle : AxisTextStyle
{
    /// <summary> Tick step</summary>
    public double? TickStep { get; set; }
    /// <summary> Tick length</summary>
    public double? Length { get; set; }
    /// <summary> Force min value </summary>
    public double? Min    { get; set; }
    /// <summary> Force max value </summary>
    public double? Max    { get; set; }
}
