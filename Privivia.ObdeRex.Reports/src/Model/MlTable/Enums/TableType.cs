/*
 * Layout kinds for report tables, which differ in the header rows and row labels they show.
 */
namespace Privivia.ObdeRex.Reports.Model.MlTable.Enums;

public enum TableType
{
    Simple,             // Single header row only
    WithRowHeaders,     // Headers + row labels
    Grouped,            // Multi-level headers
    Matrix,             // Row labels + column groups + totals
    Financial,          // Optimized for financial data (right-aligned numbers)
    Custom,             // Full custom layout control
    /// <summary>
    /// Declared last, so this member takes the value 6.
    /// </summary>
    WithOnlyRowHeaders    // Only rows headers, no column headers
}
