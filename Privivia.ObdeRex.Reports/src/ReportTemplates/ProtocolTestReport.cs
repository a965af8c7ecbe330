/*
 * The report page of one protocol (FIT) parameter: the parameter names, the one chosen by Index,
 * the table its values are selected from, and which of the four graphs the ReportsData select
 * methods have filled and whether each came out empty.
 */
using System.Collections.Generic;
using System.Data;

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    public class ProtocolTestReport : Telerik.Reporting.Report
    {
        public List<string> ParametersList { get; set; } = new List<string>();
        public int Index { get; set; }
        public DataTable SourceTable { get; set; }
        public Dictionary<int, bool> EmptyGraphsCollection { get; } = new Dictionary<int, bool>();
        public bool Graph1Updated { get; set; }
        public bool Graph2Updated { get; set; }
        public bool Graph3Updated { get; set; }
        public bool Graph4Updated { get; set; }
    }
}
