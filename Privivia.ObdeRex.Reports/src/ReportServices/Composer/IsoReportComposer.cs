/*
 * Lays out an isometric strength report as a bilateral section, a unilateral section, or both
 * separated by a page break. Each section holds a centred title, a force chart and a table of
 * trial data. GetIsoReportActiveParts decides which sections appear, and it also numbers and
 * persists trials when every result still has test number zero. Its rules depend on the sensor
 * setup read from the template's unit types. Load-cell tests look at the distinct sides, while
 * force-time and real-time tests group trials by test number.
 */
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services.Report;
using Privivia.ObdeRex.Reports.Enums;
using Privivia.ObdeRex.Reports.Model;
using Privivia.ObdeRex.Reports.ReportComponents.Enums;
using Privivia.ObdeRex.Reports.ReportComponents.Models;
using Privivia.ObdeRex.Reports.ReportComponents.Styles;
using Privivia.ObdeRex.Reports.ReportServices.Chart;
using TestSide = Privivia.ObdeRex.Domain.Entities.Enums.TestSide;

namespace Privivia.ObdeRex.Reports.ReportServices.Composer;

public class IsoReportComposer : ReportComposerBase
{
    protected override Task AddContentData(TestBase item, AnalysisReport report)
    {
        var template = item.ProtocolStep.Template;
        var testCondition = template.Condition.TestConditionId;
        var order = 0;
        // Called before any element is built, so renumbering and persisting trials happens as a
        // side effect of composing; if both flags come back false, nothing is added.
        var (hasBothSide, hasLeftRight) = GetIsoReportActiveParts(item);

        // Orders follow creation: with both sections present, the bilateral elements take 1 to 3,
        // the page break 4 and the unilateral elements 5 to 7; a unilateral-only report starts at
        // 1.
        if (hasBothSide)
        {
            report.ContentElements.Add(new TextElement{
                Order = ++order,
                Name = "BilateralTitle",
                Content = "Bilateral",
                Style = new TextStyle
                {
                    FontSize = 16,
                    FontWeight = QuestPDF.Infrastructure.FontWeight.Bold,
                    Alignment = TextAlignment.Center,
                }
            });
            // The chart gets its series through the GetIsoTestGraphData delegate; Dual is used
            // here and Single in the unilateral section.
            var tempChart = new GraphElement
            {
                Order = ++order,
                Name = "BothSideGraph",
                Chart = ChartFactory.CreateForceChart(ReportsDataProviderService.GetIsoTestGraphData, item, JumpGraphType.Dual),
            };
            report.ContentElements.Add(tempChart);
            var table1 = new TableElement { Order = ++order, Name = "BilateralTable", Row = 1 };

            // The side key "Both" selects bilateral trials, matching "LeftRight" in the unilateral
            // section.
            var reportData1 = ReportData.GetIsometricTableData(item, "Both");
            var table1Prop = GetMlProperties(reportData1, template, ReportPropertiesFilterType.IsometricStrength);
            var reportTable1 = CreateTable(table1Prop, testCondition, ReportPropertiesFilterType.IsometricStrength);
            table1.Table = reportTable1;
            report.ContentElements.Add(table1);
        }

        if (hasBothSide && hasLeftRight)
        {
            report.ContentElements.Add(new PageBreakElement
            {
                Order = ++order,
                Name = "PageBreak",
            });
        }

        if (hasLeftRight)
        {
            report.ContentElements.Add(new TextElement{
                Order = ++order,
                Name = "UnilateralTitle",
                Content = "Unilateral",
                Style = new TextStyle
                {
                    FontSize = 16,
                    FontWeight = QuestPDF.Infrastructure.FontWeight.Bold,
                    Alignment = TextAlignment.Center,
                }
            });
            var tempChart = new GraphElement
            {
                Order = ++order,
                Name = "SingleSideGraph",
                Chart = ChartFactory.CreateForceChart(ReportsDataProviderService.GetIsoTestGraphData, item, JumpGraphType.Single),
            };
            report.ContentElements.Add(tempChart);
            var table1 = new TableElement { Order = ++order, Name = "UnilateralTable", Row = 1 };
            
            var reportData1 = ReportData.GetIsometricTableData(item, "LeftRight");
            var table1Prop = GetMlProperties(reportData1, template, ReportPropertiesFilterType.IsometricStrength);
            var reportTable1 = CreateTable(table1Prop, testCondition, ReportPropertiesFilterType.IsometricStrength);
            table1.Table = reportTable1;
            report.ContentElements.Add(table1);
        }


        return Task.CompletedTask;
    }

        private (bool hasBothSide, bool hasLeftRight) GetIsoReportActiveParts(ITestBase item)
    {
        // Load cell is the fallback; a primary combined unit type takes precedence over a primary
        // unit type with id 16.
        var repType = SensorVariant.Loadcell;
        var hasLeftRight = false;
        var hasBothSide = false;

        if (item?.ProtocolStep.Template.CombinedUnitTypes != null && item.ProtocolStep.Template.CombinedUnitTypes.Any(t => t.IsPrimary))
        {
            repType = SensorVariant.ForceTimeCurve;
        }
        else if (item.ProtocolStep.Template.UnitTypes.Any(ut => ut.IsPrimary && ut.UnitTypeMseId == 16))
        {
            repType = SensorVariant.RealTimeReport;
        }

        switch (repType)
        {   
            case SensorVariant.Loadcell:
            {
                // Sides are collected before renumbering, which changes only test numbers.
                var sides = item.Results.Select(t => t.Side).Distinct().ToList();
                // Renumbering runs only when no trial has a number yet, so a partly numbered set
                // is left as it is; an empty result list passes but has nothing to number.
                if (item.Results.Cast<IsometricStrengthTestResult>().All(r => r.TestNumber == 0))
                {
                    var order = 0;
                    // Trials are numbered from 1 in Taken order and each is persisted, so later
                    // reports find them numbered and skip this step.
                    foreach (var result in item.Results.Cast<IsometricStrengthTestResult>().OrderBy(r => r.Taken))
                    {
                        result.TestNumber = ++order;
                        IoC.Get<IAppDataManager>().Persist(result);
                    }
                }

                // Each continue moves on to the next side; sides other than Both, Left and Right
                // set neither flag.
                foreach (var side in sides)
                {
                    switch (side)
                    {
                        case Privivia.ObdeRex.Domain.Entities.Enums.TestSide.Both:
                            hasBothSide = true;
                            continue;
                        case Privivia.ObdeRex.Domain.Entities.Enums.TestSide.Left:
                        case Privivia.ObdeRex.Domain.Entities.Enums.TestSide.Right:
                            hasLeftRight = true;
                            continue;
                    }
                }
                break;
            }
            case SensorVariant.RealTimeReport:
            case SensorVariant.ForceTimeCurve:
            {
                var testResults = item.Results.Cast<IsometricStrengthTestResult>().ToList();
                // Here, trials sharing a Taken value get the same number: Taken values t1, t1, t2
                // give numbers 1, 1, 2.
                if (testResults.All(r => r.TestNumber == 0))
                {
                    var order = 1;
                    // GroupBy keeps the order in which each Taken value first appears rather than
                    // sorting by it.
                    var groups = testResults.GroupBy(r => r.Taken);
                    foreach (var resultGroup in groups)
                    {
                        foreach (var result in resultGroup)
                        {
                            result.TestNumber = order;
                            IoC.Get<IAppDataManager>().Persist(result);
                        }

                        order++;
                    }
                }
                // Sections are decided per test number: a group with any Both result marks the
                // bilateral section, and a group with no Both result marks the unilateral one, so
                // groups {Both} and {Left, Right} set both flags.
                var testGroups = item.Results.Cast<IsometricStrengthTestResult>().GroupBy(r => r.TestNumber);
                foreach (var testGroup in testGroups)
                {
                    if (testGroup.Any(r => r.Side == TestSide.Both))
                    {
                        hasBothSide = true;
                    }
                    if (testGroup.All(r => r.Side != TestSide.Both))
                    {
                        hasLeftRight = true;
                    }
                    // Once both flags are set, no later group can change the outcome.
                    if (hasBothSide && hasLeftRight) { break; }
                }
                break;
            }
        }

        return (hasBothSide, hasLeftRight);
    }


}
