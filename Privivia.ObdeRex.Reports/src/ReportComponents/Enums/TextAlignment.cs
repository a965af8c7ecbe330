/*
 * Alignment for report text, adding justified text to left, centre and right.
 */
namespace Privivia.ObdeRex.Reports.ReportComponents.Enums;

public enum TextAlignment
{
    Left,
    Center,
    Right,
    Justify
}
