/*
 * Builds report table rows from a jump test's results. FilterResultsByMaxValue first reduces the
 * results to the highest jump for each side, AddTimestampToResults fills in missing times, and
 * each result then becomes a row. Depending on the requested side, per-side rows and an imbalance
 * row are added. The selected result objects are changed in place when their Taken values are
 * written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports.DataEntities;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;

namespace Privivia.ObdeRex.Domain.Services.Report;

public partial class ReportsDataProviderService
{
    public List<IReportDataContainer> GetJumpTableData(TestBase test, string testSide)
    {
        List<IReportDataContainer> reportDataContainers = [];
        // An empty result set returns an empty list, which also keeps AddTimestampToResults from
        // calling First on no results.
        if (!test.Results.Any())
        {
            return reportDataContainers;
        }

        // Lowercasing lets "Both" or "LeftRight" match the lowercase comparisons here and in
        // FilterResultsByMaxValue; any other side yields no rows.
        var side = testSide.ToLower();
        if (test is JumpTest jumpTest)
        {
            var results = FilterResultsByMaxValue(side, jumpTest.Results.ToList());
            AddTimestampToResults(jumpTest, results);

            foreach (var result in results)
            {
                reportDataContainers.Add(new JumpResultDataContainer(result));
            }

            // A single two-footed result with positive left and right peak force per kg is split
            // into a left row and a right row, followed by an imbalance row computed from that one
            // result.
            if (side.Equals("both") && results.Count == 1 && results.First().PeakForceLeftPerKgBw > 0 && results.First().PeakForceRightPerKgBw > 0)
            {
                var bothResult = results.First();
                var leftContainer = new JumpResultDataContainer(bothResult, TestSide.Left);
                reportDataContainers.Add(leftContainer);

                var rightContainer = new JumpResultDataContainer(bothResult, TestSide.Right);
                reportDataContainers.Add(rightContainer);

                var differenceContainer = new JumpResultDataContainer
                {
                    Side = "Imb.[%]"
                };
                differenceContainer.CalculateDifferences(bothResult, null);
                reportDataContainers.Add(differenceContainer);
            }

            // Two rows here means one best jump was found per side; the lookups below confirm they
            // are left and right.
            if (side.Equals("leftright") && reportDataContainers.Count == 2)
            {
                // Calculate imbalance if both left and right sides are tested
                var left = results.FirstOrDefault(r => r.Side == TestSide.Left);
                var right = results.FirstOrDefault(r => r.Side == TestSide.Right);

                if (left != null && right != null)
                {
                    var differenceContainer = new JumpResultDataContainer
                    {
                        Side = "Imb.[%]"
                    };
                    differenceContainer.CalculateDifferences(left, right);
                    reportDataContainers.Add(differenceContainer);
                }
            }
        }

        return reportDataContainers;
    }

    private static void AddTimestampToResults(JumpTest jumpTest, List<JumpTestResult> results)
    {
        // The earliest Start across all of the test's results, not just the filtered ones, is the
        // zero point.
        var first = jumpTest.Results.Cast<JumpTestResult>().OrderBy(t => t.Start).First().Start;

        foreach (var result in results)
        {
            // Only results without a time are filled, so existing times are kept.
            if (result.Taken == DateTime.MinValue)
            {
                // For example, with a first Start of 1000 and this Start of 3500, Taken becomes
                // the test's Taken plus 2500 ms.
                result.Taken = jumpTest.Taken.AddMilliseconds(result.Start - first);
            }
        }
    }

    private List<JumpTestResult> FilterResultsByMaxValue(string side, List<ITestResult> testResults)
    {
        List<JumpTestResult> filteredResults = [];
        // Every result must be a JumpTestResult; any other type makes the cast throw.
        List<JumpTestResult> jumpResults = testResults.Cast<JumpTestResult>().ToList();
        if (side == "both")
        {
            // Only two-footed results compete, and the highest Height wins; MaxBy keeps the first
            // of equal heights.
            var max = jumpResults
                .Where(t => t.Side == TestSide.Both)
                .Cast<JumpTestResult>()
                .MaxBy(r => r.Height);
            filteredResults.AddSafely(max);
        }
        else if (side == "leftright")
        {
            // One-sided results are grouped by side and ordered by the side's enum value, so each
            // side contributes its highest jump in a fixed order.
            var nonBothResults = jumpResults
                .Where(t => t.Side != TestSide.Both)
                .Cast<JumpTestResult>()
                .GroupBy(r => r.Side)
                .OrderBy(g => g.Key);

            foreach (var group in nonBothResults)
            {
                var max = group.MaxBy(r => r.Height);
                filteredResults.Add(max);
            }
        }

        return filteredResults;
    }
}
