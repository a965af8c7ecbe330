/*
 * Names a set of rows by their keys, with an optional group header and a header style. RowKeys
 * starts as an empty list.
 */
using Privivia.ObdeRex.Reports.Model.MlTable.Styles;

namespace Privivia.ObdeRex.Reports.Model.MlTable.TableComponents;

public class RowGroup
{
    public string          Name              { get; set; }
    public string          DisplayName       { get; set; }
    public List<string>    RowKeys           { get; set; } = new List<string>();
    public bool            HasGroupHeader    { get; set; }
    public RowGroupStyle   Style             { get; set; }
}
