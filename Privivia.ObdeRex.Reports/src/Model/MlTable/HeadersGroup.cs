/*
 * A group of table columns under one super header, as the composers hand it to TableFactory.
 */
using Privivia.ObdeRex.Reports.Model.MlTable.TableComponents;

namespace Privivia.ObdeRex.Reports.Model.MlTable;

public class HeadersGroup
{
    public int Order { get; set; }
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public TableColumn[] Columns { get; set; }
}
