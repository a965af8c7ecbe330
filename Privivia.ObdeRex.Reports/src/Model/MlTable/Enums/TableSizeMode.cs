/*
 * Chooses whether a table sizes from its content, from set dimensions, or from content within
 * limits.
 */
namespace Privivia.ObdeRex.Reports.Model.MlTable.Enums;

public enum TableSizeMode
{
    Auto,           // Size based on content, no fixed dimensions
    Fixed,          // Use specified width/height, may scale content
    FitToContent    // Fit to content while respecting max dimensions
}
