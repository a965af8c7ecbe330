/*
 * Chooses whether a table column's width is a share of the whole or fixed.
 */
namespace Privivia.ObdeRex.Reports.Model.MlTable.Enums;

public enum ColumnWidthType
{
    Relative,   // Proportional width (e.g., 2:1:0.5)
    Constant    // Fixed width in points
}
