using System;
using System.Data;
using System.Linq;
using Privivia.ObdeRex.Reports.ReportTemplates;
using Privivia.ObdeRex.Tests.Calc;
using Xunit;

namespace Privivia.ObdeRex.Tests.Reports
{
    /// <summary>
    /// The data the older (Telerik) report templates bind to, as ReportsData selects it.
    /// </summary>
    public class ReportTemplateTests
    {
        public ReportTemplateTests() => Lab.Services();

        [Fact]
        public void ProtocolProgressIsEachTestAgainstTheFirstAndOneTestLeavesTheGraphEmpty()
        {
            var table = new DataTable();
            table.Columns.Add("VariableString", typeof(string));
            table.Columns.Add("Both", typeof(double));
            table.Rows.Add("Height", 50.0);
            table.Rows.Add("Height", 55.0);
            table.Rows.Add("Height", DBNull.Value);
            table.Rows.Add("Height", 45.0);
            table.Rows.Add("Power", 10.0);

            var report = new ProtocolTestReport { ParametersList = { "Power*W", "Height*cm" }, Index = 1, SourceTable = table };
            var progress = new ReportsData().GetBothProgressTableData(report);

            Assert.Equal(new[] { (1, 100.0), (2, 110.0), (3, 90.0) },
                progress.Rows.Cast<DataRow>().Select(r => ((int)r["Index"], Math.Round((double)r["BothProgressValue"], 9))));
            Assert.True(report.Graph2Updated);
            Assert.False(report.EmptyGraphsCollection[2]);

            var single = new ProtocolTestReport { ParametersList = { "Power*W" }, SourceTable = table };
            Assert.Empty(new ReportsData().GetBothProgressTableData(single).Rows);
            Assert.True(single.EmptyGraphsCollection[2]);
        }
    }
}
