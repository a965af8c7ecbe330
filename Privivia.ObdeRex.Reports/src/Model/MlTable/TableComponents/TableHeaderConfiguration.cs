/*
 * Header shape for a table: which kinds of header exist and how many header rows and header
 * columns there are. Column headers and one header row are on by default, and header columns start
 * at 0.
 */
namespace Privivia.ObdeRex.Reports.Model.MlTable.TableComponents;

public class TableHeaderConfiguration
{
    public bool HasColumnHeaders   { get; set; }  = true;
    public bool HasRowHeaders      { get; set; }
    public bool HasSuperHeaders    { get; set; }
    public int  HeaderRowCount     { get; set; } = 1;
    public int  HeaderColumnCount  { get; set; }
}
