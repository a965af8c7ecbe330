/*
 * Horizontal placement of an image within its report area.
 */
namespace Privivia.ObdeRex.Reports.ReportComponents.Enums;

public enum ImageAlignment
{
    Left,
    Center,
    Right
}
