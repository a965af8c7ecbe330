/*
 * Builds report table rows for isometric strength tests from a test's stored results. The side
 * setting is matched without regard to case, and it picks one of two modes. The "both" mode takes
 * the strongest Both result plus the strongest Left and Right results that share its test number.
 * The "leftright" mode takes the strongest result per side, drawn only from test numbers that have
 * no Both result. Missing Taken stamps are filled in on the result entities, and a log-ratio
 * difference row may be added after the side rows.
 */
using AutoMapper;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports;
using Privivia.ObdeRex.Domain.Entities.Reports.DataEntities;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Dew.Math;
using System.Numerics;
using System.Reflection.Emit;
using Dew.Signal;

namespace Privivia.ObdeRex.Domain.Services.Report
{
    /// <summary>
    /// Service for generating reports
    /// </summary>
    public partial class ReportsDataProviderService
    {
        /// <summary>
        /// Provides data about isometric strength tests of given test side
        /// for use in report tables.
        /// </summary>
        /// <param name="test">Test of which to provide data.</param>
        /// <param name="testSide">Test side to report.</param>
        /// <returns>List of data containers with isometric strength test data.</returns>
        public List<IReportDataContainer> GetIsometricTableData(TestBase test, string testSide)
        {
            // Stays empty and is returned as is when the test is not an IsometricStrengthTest or
            // the required sides are missing.
            List<IReportDataContainer> data = new List<IReportDataContainer>();
            if (test is IsometricStrengthTest isokinetic)
            {
                // Lowering the case lets "Both" or "LeftRight" match. Any other value selects no
                // results, so the method returns an empty list.
                string testSideTmp = testSide.ToLower();
                List<IsometricStrengthTestResult> results = new List<IsometricStrengthTestResult>();

                // Returning early here means MaxBy in the "both" case always has at least one Both
                // result to pick from.
                if (testSideTmp.Equals("both"))
                {
                    //check if contains at least one both result
                    if (!isokinetic.Results.Any(r => r.Side == TestSide.Both))
                    {
                        return data;
                    }
                }

                // Returns only when neither a Left nor a Right result exists; a single side is
                // enough to continue.
                if (testSideTmp.Equals("leftright"))
                {
                    //check if contains at least one left or one right result
                    if (!isokinetic.Results.Any(r => r.Side == TestSide.Left))
                    {
                        if (!isokinetic.Results.Any(r => r.Side == TestSide.Right))
                        {
                            return data;
                        }
                    }
                }

                switch (testSideTmp)
                {
                    case "both":
                        //select and add strongest measurement of both results
                        results.Add(isokinetic.Results.Where(t => t.Side == TestSide.Both).Cast<IsometricStrengthTestResult>().MaxBy(r => r.MaximumForce));

                        //take test number of the both result
                        if (results.Any())
                        {
                            // Restricting Left and Right to this test number keeps the side rows
                            // from the same trial as the chosen Both row.
                            int number = results.First().TestNumber;
                            //take max left and max right
                            var left = isokinetic.Results.Cast<IsometricStrengthTestResult>().Where(t => t.Side == TestSide.Left &&
                            t.TestNumber == number).MaxBy(r => r.MaximumForce);

                            // MaxBy yields null when no result matches the side and number, so a
                            // missing side is simply left out.
                            if (left is not null)
                                results.Add(left);

                            var right = isokinetic.Results.Cast<IsometricStrengthTestResult>().Where(t => t.Side == TestSide.Right &&
                            t.TestNumber == number).MaxBy(r => r.MaximumForce);

                            if (right is not null)
                                results.Add(right);
                        }

                        break;
                    // Example: test 1 has Both, Left and Right, and test 2 has Left and Right.
                    // Test 1 is dropped as a whole, so only test 2's Left and Right compete.
                    // Within each side the highest MaximumForce wins.
                    case "leftright":
                        // Add strongest repetition for each side from tests without a both result
                        IEnumerable<IGrouping<TestSide, IsometricStrengthTestResult>> repSides = isokinetic.Results.Cast<IsometricStrengthTestResult>().GroupBy(t => t.TestNumber).Where(g => g.All(e => e.Side != TestSide.Both)).SelectMany(t => t).GroupBy(r => r.Side);
                        results.AddRange(repSides.Select(rGroup => rGroup.ToList().MaxBy(r => r.MaximumForce)));

                        //sort the output
                        results = results.OrderBy(r => r.Side).ToList();
                        break;
                }

                // The earliest Start across all results of the test, not only the selected ones,
                // serves as the time origin.
                int minStart = isokinetic.Results.Cast<IsometricStrengthTestResult>().Select(t => t.Start).DefaultIfEmpty().Min();

                //adjust time offsets
                foreach (var result in results)
                {
                    // DateTime.MinValue marks a missing stamp. It is replaced by the test's Taken
                    // plus the result's offset in milliseconds. Example: minStart 1200 and Start
                    // 4700 give Taken plus 3500 ms. This changes the result entity itself.
                    if (result.Taken == DateTime.MinValue)
                        result.Taken = isokinetic.Taken.AddMilliseconds(result.Start - minStart);
                }

                // One row per selected result, in the order of the results list.
                foreach (var result in results)
                    data.Add(new IsometricResultDataContainer(result));

                // Calculate and Add side to side container as third
                if (testSideTmp.Equals("both") && results.Count() == 3 || testSideTmp.Equals("leftright") && data.Count == 2)
                {
                    var resultLeft = results.FirstOrDefault(r => r.Side == TestSide.Left);
                    var resultRight = results.FirstOrDefault(r => r.Side == TestSide.Right);

                    // In "both" mode the three results may lack one side, for example when more
                    // than one Both result exists, so both sides are checked again here.
                    if (resultLeft is not null && resultRight is not null)
                    {
                        IsometricResultDataContainer container = new IsometricResultDataContainer();
                        // Each field is the natural log of Left over Right, times 100. Example:
                        // 220 over 200 gives ln(1.1)·100 ≈ 9.53. The value is positive when Left
                        // is larger, and swapping the sides only flips the sign.
                        container.MaxForce = (float)Math.Log(resultLeft.MaximumForce / resultRight.MaximumForce) * 100;
                        container.TimeToMax = (float)Math.Log(resultLeft.TimeToMaximumForce / resultRight.TimeToMaximumForce) * 100;
                        container.TotalTime = (float)Math.Log(resultLeft.TimeToFailure / resultRight.TimeToFailure) * 100;
                        container.Rfd = (float)Math.Log(resultLeft.Rfd / resultRight.Rfd) * 100;

                        // Only the label differs between modes; the values are computed the same
                        // way.
                        if (testSideTmp.Equals("both"))
                        {
                            container.Side = "L/R Difference [%]";
                        }
                        else
                        {
                            container.Side = "Difference [%]";
                        }
                        // Appended after all result rows, so the difference row is always last.
                        data.Add(container);
                    }
                }
            }

            return data;
        }
    }
}
