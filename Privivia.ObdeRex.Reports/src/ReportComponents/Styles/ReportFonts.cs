/*
 * Font sizes shared by the report composers.
 */
namespace Privivia.ObdeRex.Reports.ReportComponents.Styles;

public static class ReportFonts
{
    public const float FontSizeSmall = 8;
}
