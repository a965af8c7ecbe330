/*
 * Checks the tables ReportsData builds for the older report templates. It covers protocol progress
 * against a first test, the two-decimal reactive strength index, and the common, jump, hopping and
 * sprint data of tests built in memory. Tests that call ReportsData start the program first; the
 * RSI test only builds the two row containers. The protocol source table is filled by hand with
 * the VariableString and Both columns.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Reports.ReportTemplates;
using Privivia.ObdeRex.Tests.Calc;
using Privivia.ObdeRex.Tests.Net;
using Xunit;

namespace Privivia.ObdeRex.Tests.Reports
{
    /// <summary>
    /// The data the older (Telerik) report templates bind to, as ReportsData selects it in the
    /// started program. No code in the tree fills a protocol report's source table (the protocol
    /// screen that would is not in the first commit): the test hands it in as that screen would.
    /// </summary>
    public class ReportTemplateTests
    {
        [Fact]
        public async Task ProtocolProgressIsEachTestAgainstTheFirstAndOneTestLeavesTheGraphEmpty()
        {
            await new AppBootstrapper().Start();
            var table = new DataTable();
            table.Columns.Add("VariableString", typeof(string));
            table.Columns.Add("Both", typeof(double));
            // There are four Height values, one of them missing (DBNull), and one Power value.
            table.Rows.Add("Height", 50.0);
            table.Rows.Add("Height", 55.0);
            table.Rows.Add("Height", DBNull.Value);
            table.Rows.Add("Height", 45.0);
            table.Rows.Add("Power", 10.0);

            // Index 1 selects the second parameter, "Height*cm", so only Height rows feed the
            // progress.
            var report = new ProtocolTestReport { ParametersList = { "Power*W", "Height*cm" }, Index = 1, SourceTable = table };
            var progress = new ReportsData().GetBothProgressTableData(report);

            // Each value is taken against the first: 50 gives 100, 55 / 50 gives 110 and 45 / 50
            // gives 90. The DBNull row is skipped and the indices stay consecutive. Rounding to 9
            // digits absorbs the double error of values such as 55 / 50 × 100.
            Assert.Equal(new[] { (1, 100.0), (2, 110.0), (3, 90.0) },
                progress.Rows.Cast<DataRow>().Select(r => ((int)r["Index"], Math.Round((double)r["BothProgressValue"], 9))));
            Assert.True(report.Graph2Updated);
            // A filled progress table marks graph 2 as updated and not empty.
            Assert.False(report.EmptyGraphsCollection[2]);

            // With Power as the only parameter, the table holds a single Power row, so there is
            // nothing to compare: no rows come back and graph 2 is flagged empty.
            var single = new ProtocolTestReport { ParametersList = { "Power*W" }, SourceTable = table };
            Assert.Empty(new ReportsData().GetBothProgressTableData(single).Rows);
            Assert.True(single.EmptyGraphsCollection[2]);
        }

        [Fact]
        public async Task ProtocolProgressAgainstAFirstTestOfZeroIsAHundred()
        {
            await new AppBootstrapper().Start();
            var table = new DataTable();
            table.Columns.Add("VariableString", typeof(string));
            table.Columns.Add("Both", typeof(double));
            table.Rows.Add("Height", 0.0);
            table.Rows.Add("Height", 55.0);

            var report = new ProtocolTestReport { ParametersList = { "Height*cm" }, SourceTable = table };
            var progress = new ReportsData().GetBothProgressTableData(report);

            // A first test of 0 would divide by zero; instead every row, including the 55, reads
            // 100.
            Assert.Equal(new[] { 100.0, 100.0 }, progress.Rows.Cast<DataRow>().Select(r => (double)r["BothProgressValue"]));
        }

        [Fact]
        public void JumpTableRowsPrintTheReactiveStrengthIndexWithTwoDecimals()
        {
            // Both row container classes, in their two namespaces, format 1.84f as "1.84".
            Assert.Equal("1.84", new Privivia.ObdeRex.Reports.ReportTemplates.ReportObjects.JumpTestResultDataContainer(
                DateTime.Now, TestSide.Both, 30, 500, 200, 40, 25, 1.84f).Rsi);
            Assert.Equal("1.84", new Privivia.ObdeRex.Domain.Entities.Reports.DataEntities.JumpTestResultDataContainer(
                DateTime.Now, TestSide.Both, 30, 500, 200, 40, 25, 1.84f).Rsi);
        }

        [Fact]
        public async Task CommonDataOfAPolingTestWithoutResultsLeavesThePoleLengthEmpty()
        {
            await new AppBootstrapper().Start();
            var step = Lab.SeededStep(TypeOfTest.PolingTest, TestConditionCode.InclinedSkiing, TriggerType.Manual);
            var test = new PolingTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now };

            // The test has no results, so the pole length has nothing to come from.
            var common = new ReportsData().GetCommonData(test, "Lab");

            // The pole length comes back as an empty string, not 0.
            Assert.Equal("", common.Rows[0]["PoleLength"]);
        }

        [Fact]
        public async Task LeftRightJumpTableWithTwoLeftJumpsOfTheSameHeightPrintsOneRowPerSide()
        {
            await new AppBootstrapper().Start();
            var step = Lab.SeededStep(TypeOfTest.JumpTest, TestConditionCode.Cmj, TriggerType.Manual, (UnitLink.MatMseId, UnitLink.MatMainboard));
            var test = new JumpTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now };
            // There are two left jumps of equal height (20) and one right jump (18).
            foreach (var (side, height) in new[] { (TestSide.Left, 20f), (TestSide.Left, 20f), (TestSide.Right, 18f) })
                test.Results.Add(new JumpTestResult(test) { Side = side, Height = height });

            var rows = new ReportsData().GetJumpTableData(test, "LeftRight");

            // The first two rows carry the left and then the right height, each with one decimal.
            Assert.Equal(new[] { "20.0", "18.0" }, rows.Take(2).Select(r => r.Height));
            // Three rows come back in all, with the two equal left jumps sharing one row.
            Assert.Equal(3, rows.Count);
        }

        [Fact]
        public async Task HoppingSummaryAndSideTableLeaveOutInvalidJumpsAndTakeATestWithoutJumps()
        {
            await new AppBootstrapper().Start();
            var step = Lab.SeededStep(TypeOfTest.JumpTest, TestConditionCode.H, TriggerType.Manual, (UnitLink.MatMseId, UnitLink.MatMainboard));
            var test = new JumpTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now };

            // A test without jumps gives an empty side table and a summary row with stiffness 0.0,
            // rather than failing.
            Assert.Empty(new ReportsData().GetJumpTableData((int)TestSide.Both, test));
            Assert.Equal(0.0, new ReportsData().GetHoppingSummaryData(test).Rows[0]["Stiffness"]);

            test.Results.Add(new JumpTestResult(test) { Start = 1000, End = 1500, ContactTime = 200, FlightTime = 300, Stiffness = 30 });
            // This second jump is invalid; with it left out the stiffness stays 30 instead of the
            // average of 60.
            test.Results.Add(new JumpTestResult(test) { Start = 2000, End = 2500, ContactTime = 200, FlightTime = 300, Stiffness = 90, Valid = false });
            Assert.Equal(30.0, new ReportsData().GetHoppingSummaryData(test).Rows[0]["Stiffness"]);
        }

        [Fact]
        public async Task SprintSummaryOfATestWithOnlyIntervalResultsKeepsItsDefaults()
        {
            await new AppBootstrapper().Start();
            var step = Lab.SeededStep(TypeOfTest.SingleSprintTest, TestConditionCode.SprintTurnaround, TriggerType.Manual);
            var test = new SpeedTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now };
            // The only result is an interval result.
            test.Results.Add(new SpeedTestResult(test) { Start = 0, End = 1900, Distance = 10, IntervalTime = 1.9, RunTime = 1.9, IntervalResult = true });

            var summary = new ReportsData().GetFvTableData(test);

            // With only an interval result, the summary's PeakVelocity keeps its default of 0.
            Assert.Equal(0, summary.PeakVelocity);
        }
    }
}
