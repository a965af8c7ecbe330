/*
 * Holds one report table column's header text, visibility and cell style, defaulting to empty,
 * visible and a new style.
 */
namespace Privivia.ObdeRex.Domain.Entities.Reports
{
    /// <summary>
    /// Stores useful info about the ReportTable column. 
    /// </summary>
    public class ReportColumnHeader
    {
        public string Text { get; set; } = string.Empty;    

        public bool IsVisible { get; set; } = true;

        public Styles.TableCellStyle Style { get; set; } = new Styles.TableCellStyle();
    }
}
