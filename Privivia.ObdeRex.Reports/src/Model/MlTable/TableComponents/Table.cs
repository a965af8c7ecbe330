/*
 * Data for one table: a name, the template that gives its structure and layout, an overall style,
 * and its rows in list order. Template and Style start null, while Rows starts as an empty list.
 */
using System.Collections.Generic;
using Privivia.ObdeRex.Reports.Model.MlTable.Enums;
using Privivia.ObdeRex.Reports.Model.MlTable.Styles;
using Privivia.ObdeRex.Reports.Model.MlTable.TableTemplates;

namespace Privivia.ObdeRex.Reports.Model.MlTable.TableComponents
{
    public class Table
    {
        public string              Name     {get; set;}
        public TableTemplate       Template {get; set;}
        public TableStyle          Style    {get; set;}
        public List<TableRow>      Rows     {get; set;} = new List<TableRow>();
    }
}
