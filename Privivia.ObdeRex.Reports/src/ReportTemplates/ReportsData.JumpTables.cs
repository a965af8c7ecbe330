/*
 * Turns a jump test's results into the data sources that printed reports bind to: DataTables for
 * the hopping graph and hopping summary, and lists of jump results for the jump tables. The
 * summary method recalculates the test's aggregate values before it reads them. Both jump-table
 * methods fill in a missing Taken timestamp on each selected result, using the test's own Taken
 * time plus the result's offset from the earliest Start. That fill-in is written back into the
 * shared result objects, so it changes the test itself. The string-side overload keeps only the
 * highest jumps per side and can add per-side rows and imbalance rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Reports.ReportTemplates.ReportObjects;
using MoreLinq.Extensions;

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    public partial class ReportsData
    {
        /// <summary>
        /// Adds one row per valid jump in Start order and numbers the rows from 1. Invalid jumps
        /// are dropped and use up no number, so three jumps with the second invalid give
        /// repetitions 1 and 2. If there are no valid results, the table keeps its columns but has
        /// no rows.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetHoppingGraphData(TestBase test)
        {
            var table = new DataTable();
            table.Columns.Add("Repetition", typeof(int));
            table.Columns.Add("JumpHeight", typeof(Double));
            table.Columns.Add("ContactTime", typeof(Double));
            table.Columns.Add("AveragePower", typeof(Double));
            var i = 1;
            foreach (var t in test.Results.Cast<JumpTestResult>().Where(t => t.Valid).OrderBy(t => t.Start))
            {
                table.Rows.Add(i, t.Height, t.ContactTime, t.PowerPerKgBw);
                i++;
            }
            return  table;
        }

        /// <summary>
        /// Adds a single row only when the test is a JumpTest; any other test gives a table with
        /// columns and no rows. CalculateResults runs first, on any test, so the aggregate
        /// properties read below are up to date.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetHoppingSummaryData(TestBase test)
        {
            var table = new DataTable();
            table.Columns.Add("NumberOfJumps", typeof(Int32));
            table.Columns.Add("TotalTime", typeof(Double));
            table.Columns.Add("JumpRatio", typeof(Double));
            table.Columns.Add("Frequency", typeof(Double));
            table.Columns.Add("FatigueTc", typeof(Double));
            table.Columns.Add("FatigueHcg", typeof(Double));
            table.Columns.Add("Stiffness", typeof(Double));
            table.Columns.Add("Rsi", typeof(Double));
            test.CalculateResults();
            if(test is JumpTest jT)
            {
                    // The mean stiffness of the valid jumps, as CalculateResults takes it; 0
                    // without any.
                    var avgStiffness = jT.AverageStiff;
                    table.Rows.Add(jT.NumberOfJumps,
                    Math.Round(jT.TotalTime, 2), 
                    Math.Round(jT.JumpCoefficient, 2),
                    Math.Round(jT.Frequency, 2), 
                    Math.Round(jT.FatigueContactTimePs, 2), 
                    Math.Round(jT.FatigueJumpHeightPs, 2),
                    Math.Round(avgStiffness, 2),
                    Math.Round(jT.AverageTop5Rsi,0));
            }
            return table;
        }

        /// <summary>
        /// Converts the int to a TestSide by cast. The object cast throws InvalidCastException if
        /// the test is not a JumpTest. Results are sorted by Taken as stored, before missing
        /// timestamps are filled in.
        /// </summary>
        [DataObjectMethod( DataObjectMethodType.Select)]
        public List<JumpTestResult> GetJumpTableData(int testSide, object test)
        {
            TestSide side = (TestSide) testSide;
            JumpTest jTest = (JumpTest)test;
            var results = jTest.Results.Where(t => t.Side == side ).Cast<JumpTestResult>().OrderBy(t => t.Taken).ToList();
            // The earliest Start is taken across results of every side, so offsets count from the
            // test's first jump. Without results there is nothing to time.
            var minStart = jTest.Results.Cast<JumpTestResult>().OrderBy(t => t.Start).FirstOrDefault()?.Start ?? 0;
            foreach (var jumpResult in results)
            { 
                var utcTimeStamp = jumpResult.Taken;
                // A result with a MinValue timestamp gets the test time plus its offset. For
                // example, a test Taken at 10:00:00 with minStart 1000 and a jump Start of 3500
                // becomes 10:00:02.5.
                if (utcTimeStamp == DateTime.MinValue)
                {
                    // For old tests.
                    jumpResult.Taken = jTest.Taken.AddMilliseconds(jumpResult.Start - minStart);
                }
            }

            // The returned list is new, but it holds the same result objects.
            return new List<JumpTestResult>(results);
        }

        /// <summary>
        /// Returns an empty list when the object is not a JumpTest or has no results. The side text
        /// is compared in lower case, and an unrecognised side selects nothing.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<JumpTestResultDataContainer> GetJumpTableData(object test, string testSide)
        {
            var resultToBePrinted = new List<JumpTestResultDataContainer>();

            var jTest = test as JumpTest;
            if (jTest == null)
            {
                return resultToBePrinted;
            }

            if (!jTest.Results.Any())
            {
                return resultToBePrinted;
            }

            var side = testSide.ToLower();
            var results = new List<JumpTestResult>();
            switch (side)
            {
                case "both":
                    // MoreLinq's MaxBy returns every element that ties for the greatest height, so
                    // tied centre jumps add several rows. With no centre jumps it adds nothing.
                    results.AddRange(jTest.Results.Where(t => t.Side == TestSide.Center)
                                      .Cast<JumpTestResult>().Maxima(r => r.Height)
                                      .ToList());
                    break;
                case "leftright":
                    // Groups the non-centre results by side, in enum order. Of jumps in one side
                    // that tie for the highest height the first is taken.
                    foreach (var grouping in from t in jTest.Results.Where(t => t.Side != TestSide.Center).Cast<JumpTestResult>()
                        group t by t.Side into g
                        orderby g.Key
                        select g)
                    {
                        var best = grouping.Maxima(r => r.Height).First();
                        results.Add(best);
                    }
                    break;
                case "all":
                    // Adds the best centre, left and right jumps in that order, and a tie in any
                    // side adds all the tied jumps.
                    results.AddRange(jTest.Results.Where(t => t.Side == TestSide.Center)
                                      .Cast<JumpTestResult>().Maxima(r => r.Height)
                                      .ToList());

                    results.AddRange(jTest.Results.Where(t => t.Side == TestSide.Left)
                                          .Cast<JumpTestResult>().Maxima(r => r.Height)
                                          .ToList());

                    results.AddRange(jTest.Results.Where(t => t.Side == TestSide.Right)
                                          .Cast<JumpTestResult>().Maxima(r => r.Height)
                                          .ToList());
                    break;
            }
            
            // Same timestamp fill-in as the int overload, here applied only to the selected best
            // jumps.
            var minStart = jTest.Results.Cast<JumpTestResult>().OrderBy(t => t.Start).First().Start;
            foreach (var jumpResult in results)
            {
                var utcTimeStamp = jumpResult.Taken;
                if (utcTimeStamp == DateTime.MinValue)
                {
                    // For old tests.
                    jumpResult.Taken = jTest.Taken.AddMilliseconds(jumpResult.Start - minStart);
                }
            }

            foreach (var jumpTestResult in results)
            {
                resultToBePrinted.Add(new JumpTestResultDataContainer(jumpTestResult));
            }

            // Applies only when exactly one centre jump was chosen and it has positive left and
            // right peak force. It then adds a left row, a right row and an imbalance row, each
            // showing only the flagged columns.
            if (side.Equals("both") && results.Count == 1 && results.First().PeakForceLeftPerKgBw > 0 && results.First().PeakForceRightPerKgBw > 0)
            {
                var jumpTestResult = results.First();
                var r = new JumpTestResultDataContainer(jumpTestResult, TestSide.Left, "");
                r.FieldsStates.ClearFlags();
                r.FieldsStates.SetFlag(JumpTableFieldsStates.Side);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.PeakForceWkg);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.Stiffness);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.ForceAtOnsetCon);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.NiCon);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.NiEcc);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.Rfd);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.PeakLandingForcePerBw);
                resultToBePrinted.Add(r);

                r = new JumpTestResultDataContainer(jumpTestResult, TestSide.Right, "");
                r.FieldsStates.ClearFlags();
                r.FieldsStates.SetFlag(JumpTableFieldsStates.Side);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.PeakForceWkg);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.Stiffness);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.ForceAtOnsetCon);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.NiCon);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.NiEcc);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.Rfd);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.PeakLandingForcePerBw);
                resultToBePrinted.Add(r);

                // The imbalance row has no source result and carries the label text. Its values
                // come from CalculateDifferences on the single jump, with null as the second
                // argument.
                r = new JumpTestResultDataContainer(null, TestSide.UNDEFINED, "Imb.[%]");
                r.CalculateDifferences(jumpTestResult, null);
                r.FieldsStates.ClearFlags();
                r.FieldsStates.SetFlag(JumpTableFieldsStates.Side);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.PeakForceWkg);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.Stiffness);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.ForceAtOnsetCon);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.NiCon);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.NiEcc);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.Rfd);
                r.FieldsStates.SetFlag(JumpTableFieldsStates.PeakLandingForcePerBw);
                resultToBePrinted.Add(r);
            }

            // A count of two rows means one best jump per side was found. Both sides must still be
            // Left and Right before a difference row is added, and that row keeps its default
            // field flags and an empty label.
            if (side.Equals("leftright") && resultToBePrinted.Count == 2 )
            {
                var leftResult = results.FirstOrDefault(r => r.Side == TestSide.Left);
                var rightResult = results.FirstOrDefault(r => r.Side == TestSide.Right);
                if (leftResult != null && rightResult != null)
                {
                    var r = new JumpTestResultDataContainer(null, TestSide.UNDEFINED, "");
                    r.CalculateDifferences(leftResult, rightResult);
                    resultToBePrinted.Add(r);
                }
            }
            return resultToBePrinted;
        }


    }

}
