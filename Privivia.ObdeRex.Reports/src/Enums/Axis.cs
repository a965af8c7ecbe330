/*
 * AxisType defaults to None on Axis. AxisAlignment lists four sides, but Chart.YAxisAlignment
 * keeps only Left and Right.
 */
namespace Privivia.ObdeRex.Reports.Enums;

public enum AxisType
{
    None,
    Line,
    Marker
}
public enum AxisAlignment
{
    Left,
    Top,
    Right,
    Bottom
}
