/*
 * Builds report data for jump and hopping tests from a test's result list, either as ADO.NET
 * DataTables for data-source binding or as lists of container objects. The hopping methods keep
 * only valid jumps, sort them by Start and number them from 1, while the summary reads figures
 * from a JumpTest after CalculateResults has run. The jump-table methods pick results by side,
 * with the string overload keeping only the highest jump per side. Both jump-table methods fill in
 * a missing Taken time from the test's Taken time plus each result's offset from the earliest
 * Start, writing it back onto the result objects. The string overload also appends per-side and
 * difference rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports.DataEntities;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;

namespace Privivia.ObdeRex.Domain.Services.Report
{
    /// <summary>
    /// DataObject and the DataObjectMethod attributes below come from System.ComponentModel and
    /// mark the class and its Select methods for design-time data-source discovery.
    /// </summary>
    public partial class ReportsDataProviderService
    {
        /// <summary>
        /// Cast throws InvalidCastException if any result is not a JumpTestResult, before the Valid
        /// filter runs.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        [Obsolete]
        public DataTable GetHoppingGraphData(TestBase test)
        {
            var dTable = new DataTable();
            dTable.Columns.Add("Repetition", typeof(int));
            dTable.Columns.Add("JumpHeight", typeof(double));
            dTable.Columns.Add("ContactTime", typeof(double));
            dTable.Columns.Add("AveragePower", typeof(double));

            var i = 1;

            // Repetition counts only valid jumps, so if the second of three jumps is invalid the
            // rows are numbered 1 and 2 with no gap.
            foreach (var x in test.Results.Cast<JumpTestResult>().Where(t =>t.Valid).OrderBy(t => t.Start))
            {
                dTable.Rows.Add(new object[]
                {
                    i,
                    x.Height,
                    x.ContactTime,
                    x.PowerPerKgBw,
                });
                i++;
            }

            return dTable;
        }

        /// <summary>
        /// Returns the same per-jump rows as GetHoppingGraphData, but as typed containers.
        /// </summary>
        public List<JumpResultDataContainer> GetHoppingChartData(TestBase test)
        {
            var container = new List<JumpResultDataContainer>();

            // Starts at 0 because the pre-increment below gives the first row Repetition 1.
            var i = 0;

            foreach (var x in test.Results.Cast<JumpTestResult>().Where(t => t.Valid).OrderBy(t => t.Start))
            {
                container.Add(new JumpResultDataContainer
                {
                    Repetition = ++i,
                    Height = x.Height,
                    ContactTime = x.ContactTime,
                    PowerPerKgBw = x.PowerPerKgBw,
                });
            }

            return container;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        [Obsolete]
        public DataTable GetHoppingSummaryData(TestBase test)
        {
            var dTable = new DataTable();
            dTable.Columns.Add("NumberOfJumps", typeof(int));
            dTable.Columns.Add("TotalTime", typeof(double));
            dTable.Columns.Add("JumpRatio", typeof(double));
            dTable.Columns.Add("Frequency", typeof(double));
            dTable.Columns.Add("FatigueTc", typeof(double));
            dTable.Columns.Add("FatigueHcg", typeof(double));
            dTable.Columns.Add("Stiffness", typeof(double));
            dTable.Columns.Add("Rsi", typeof(double));


            var test_ = test;
            // CalculateResults runs before any summary property is read, so the row reflects the
            // current results.
            test_.CalculateResults();

            // For a test that is not a JumpTest, the table keeps its columns but has no row.
            if (test_ is JumpTest jht)
            {
                // The mean stiffness of the valid jumps, as CalculateResults takes it; 0 without
                // any.
                var stiffness = jht.AverageStiff;

                // Math.Round defaults to round-half-to-even, so a Top-5 Rsi of 2.5 is stored as 2.
                dTable.Rows.Add(new object[]
                {
                    jht.NumberOfJumps,
                    Math.Round(jht.TotalTime,2),
                    Math.Round(jht.JumpCoefficient,2),
                    Math.Round(jht.Frequency,2),
                    Math.Round(jht.FatigueContactTimePs,2),
                    Math.Round( jht.FatigueJumpHeightPs,2),
                    Math.Round(stiffness,2),
                    Math.Round(jht.AverageTop5Rsi,0),
                });
            }

            return dTable;
        }


        /// <summary>
        /// Returns every result of one side as report rows, in Taken order, after filling in
        /// missing Taken times.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        [Obsolete]
        public List<IReportDataContainer> GetJumpTableData(int testSide, object test)
        {
            var testSide_ = (TestSide)testSide;
            // A direct cast, so a test that is not a JumpTest throws InvalidCastException instead
            // of giving an empty list.
            var test_ = (JumpTest)test;

            // Sorting by Taken happens after the missing times are filled in, so filled-in results
            // take their place in time order.
            var testResults = test_.Results.Where(t => t.Side == testSide_).Cast<JumpTestResult>().ToList();
            // The earliest Start is taken across all sides, not only the chosen one, so every side
            // shares one time base; without results there is nothing to time.
            var firstTestStart = test_.Results.Cast<JumpTestResult>().OrderBy(t => t.Start).FirstOrDefault()?.Start ?? 0;

            
            foreach (var testResult in testResults)
            {
                var taken = testResult.Taken;
                if (taken == DateTime.MinValue)
                {
                    // Treats the Start difference as milliseconds: with test Taken 10:00:00,
                    // earliest Start 1200 and this Start 3700, Taken becomes 10:00:02.5.
                    testResult.Taken = test_.Taken.AddMilliseconds(testResult.Start - firstTestStart);
                }
            }

            return new List<IReportDataContainer>(testResults.OrderBy(t => t.Taken));
        }

        /// <summary>
        /// Returns the highest jump for the requested side mode, plus extra per-side or difference
        /// rows in some modes.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        [Obsolete]
        public List<JumpTestResultDataContainer> GetJumpTableData(object test, string testSide)
        {
            var container = new List<JumpTestResultDataContainer>();

            var test_ = test as JumpTest;

            if (test_ == null)
                return container;

            // Returning here also keeps the First call below from throwing on an empty result
            // list.
            if (!test_.Results.Any())
                return container;

            


            // Lower-casing makes matching case-insensitive, so "LeftRight" works; any other value
            // leaves testResults empty and the method returns an empty list.
            var testSide_ = testSide.ToLower();

            var testResults = new List<JumpTestResult>();

            switch (testSide_)
            {
                case "both":
                {
                    // MaxBy yields null when no result has TestSide.Both, and that null is added
                    // as it is.
                    testResults.Add(test_.Results.Where(t => t.Side == TestSide.Both).Cast<JumpTestResult>()
                        .MaxBy(r => r.Height));
                    break;
                }
                case "leftright":
                {
                    // Groups every non-Both side and orders the groups by TestSide value, so rows
                    // come out in the enum's order.
                    var testResultGroups = test_.Results.Where(t => t.Side != TestSide.Both).Cast<JumpTestResult>()
                        .GroupBy(r => r.Side).OrderBy(g => g.Key);

                    foreach (var testResultGroup in testResultGroups)
                    {
                        var max = testResultGroup.MaxBy(r => r.Height);
                        testResults.Add(max);
                    }

                    break;
                }
                case "all":
                {
                    // Adds one entry per side in Both, Left, Right order, and any side with no
                    // results contributes a null from MaxBy.
                    testResults.Add(test_.Results.Where(t => t.Side == TestSide.Both).Cast<JumpTestResult>()
                        .MaxBy(r => r.Height));
                    testResults.Add(test_.Results.Where(t => t.Side == TestSide.Left).Cast<JumpTestResult>()
                        .MaxBy(r => r.Height));
                    testResults.Add(test_.Results.Where(t => t.Side == TestSide.Right).Cast<JumpTestResult>()
                        .MaxBy(r => r.Height));
                    break;
                }
            }

            // Sides without results gave null entries above; they produce no rows.
            testResults.RemoveAll(r => r == null);

            // Set the time if not set.
            var firstTestStart = test_.Results.Cast<JumpTestResult>().OrderBy(t => t.Start).First().Start;
            // Only the selected best results get a filled-in time here, unlike the int overload,
            // which fills every result of one side.
            foreach (var testResult in testResults)
            {
                var taken = testResult.Taken;
                if (taken == DateTime.MinValue)
                {
                    testResult.Taken = test_.Taken.AddMilliseconds(testResult.Start - firstTestStart);
                }
            }

            // Each chosen result becomes the first rows of the returned list, before any extra
            // rows.
            foreach (var x in testResults)
            {
                container.Add(new JumpTestResultDataContainer(x));
            }

            // Split a single two-sided result into left, right and imbalance rows.
            if (testSide_.Equals("both") && testResults.Count == 1 && testResults.First().PeakForceLeftPerKgBw > 0 &&
                testResults.First().PeakForceRightPerKgBw > 0)
            {
                // The single Both result needs positive peak force on each leg so that separate
                // left and right rows make sense.
                var firstResult = testResults.First();
                
                // Add the left container
                var jrdc = new JumpTestResultDataContainer(firstResult, TestSide.Left, "");
                // Clearing then setting limits the per-side row to the listed fields in
                // FieldsStates; the right row below uses the same set.
                jrdc.FieldsStates.ClearFlags();
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.Side);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.PeakForceWkg);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.Stiffness);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.ForceAtOnsetCon);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.NiCon);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.NiEcc);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.Rfd);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.PeakLandingForcePerBw);
                container.Add(jrdc);
                
                // Add the right container
                jrdc = new JumpTestResultDataContainer(firstResult, TestSide.Right, "");
                jrdc.FieldsStates.ClearFlags();
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.Side);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.PeakForceWkg);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.Stiffness);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.ForceAtOnsetCon);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.NiCon);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.NiEcc);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.Rfd);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.PeakLandingForcePerBw);
                container.Add(jrdc);
                
                // Add the imbalance container
                jrdc = new JumpTestResultDataContainer(null, TestSide.All, "Imb.[%]");
                jrdc.CalculateDifferences(firstResult, null);
                jrdc.FieldsStates.ClearFlags();
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.Side);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.PeakForceWkg);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.Stiffness);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.ForceAtOnsetCon);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.NiCon);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.NiEcc);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.Rfd);
                jrdc.FieldsStates.SetFlag(JumpTableFieldsStates.PeakLandingForcePerBw);
                container.Add(jrdc);
            }
            
            // Add a difference row after the left and right results.
            if (testSide_.Equals("leftright") && container.Count == 2)
            {
                var l = testResults.FirstOrDefault(r => r.Side == TestSide.Left);
                var r = testResults.FirstOrDefault(r => r.Side == TestSide.Right);

                // A count of two alone does not prove both sides were present, since the groups
                // may include sides other than Left and Right.
                if (l != null && r != null)
                {
                    var jrdc = new JumpTestResultDataContainer(null, TestSide.All, "");
                    jrdc.CalculateDifferences(l, r);
                    container.Add(jrdc);
                }
            }

            return container;
        }
    }
}
