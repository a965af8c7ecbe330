/*
 * Navigation menu buttons for import/export, graphs and spreadsheet export, numbered 0 to 2.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum NavMenuControlButtons
    {
        ImportExport,
        Graphs,
        SpreadsheetExport,
        GraphsButton,
        SpreadsheetButton,
        ExportButton
    }
}
