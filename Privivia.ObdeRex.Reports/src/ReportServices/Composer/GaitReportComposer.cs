/*
 * Turns a gait test into an ordered list of report elements: three italic headings, each followed
 * by a table when there is data for it. The timing table and the symmetry table both come from one
 * gait-phases result, fetched once and filtered to different property groups. The phase table is
 * built from a list of per-phase records. Each table goes through GetMlProperties and then
 * CreateTable with the same filter, and is added only when that chain yields a table. Nothing is
 * added for any other test condition.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Reports.Model;
using Privivia.ObdeRex.Reports.ReportComponents.Enums;
using Privivia.ObdeRex.Reports.ReportComponents.Models;
using Privivia.ObdeRex.Reports.ReportComponents.Styles;

namespace Privivia.ObdeRex.Reports.ReportServices.Composer;

public class GaitReportComposer : ReportComposerBase
{
    protected override Task AddContentData(TestBase item, AnalysisReport report)
    {
        var template = item.ProtocolStep.Template;
        var testCondition = template.Condition.TestConditionId;
        // Incremented for every element created, even one that is later dropped, so a missing
        // table leaves a gap: headings always get 1, 3 and 5 and tables 2, 4 and 6, whichever
        // tables appear.
        var order = 0;

        if (testCondition == TestConditionCode.Gait)
        {
            report.ContentElements.Add(new TextElement{
                Order = ++order,
                Name = "TemporalGaitMeasures",
                Content = "Temporal Gait Measures",
                Style = new TextStyle
                {
                    FontSize = 8,
                    FontWeight = QuestPDF.Infrastructure.FontWeight.Bold,
                    Alignment = TextAlignment.Left,
                    IsItalic = true,
                }
            });
            var table1 = new TableElement { Order = ++order, Name = "Gait Temporal Table", Row = 1 };
            
            // Fetched once and reused for the symmetry table; when it is null, both the timing and
            // symmetry tables are skipped, though their headings are still added.
            var gpData =  ReportData.GetGaitPhasesResult(item);
            if (gpData != null)
            {
                // The combined left and right flags select the per-side timing properties from the
                // single result, which is wrapped in a one-item collection.
                var table1Prop = GetMlProperties([gpData], template, ReportPropertiesFilterType.GaitLeft | ReportPropertiesFilterType.GaitRight);
                var reportTable1 = CreateTable(table1Prop, testCondition, ReportPropertiesFilterType.GaitLeft | ReportPropertiesFilterType.GaitRight);
                // CreateTable can return null, in which case the table element is left out and its
                // order number goes unused.
                if (reportTable1 != null)
                {
                    table1.Table = reportTable1;
                    report.ContentElements.Add(table1);  
                }    
            }
            report.ContentElements.Add(new TextElement{
                Order = ++order,
                Name = "GaitSymmetryMeasures",
                Content = "Gait Symmetry Measures",
                Style = new TextStyle
                {
                    FontSize = 8,
                    FontWeight = QuestPDF.Infrastructure.FontWeight.Bold,
                    Alignment = TextAlignment.Left,
                    IsItalic = true,
                }
            });
            var table2 = new TableElement { Order = ++order, Name = "Gait Symmetry Table", Row = 1 };
            if (gpData != null)
            {
                var table2Prop = GetMlProperties([gpData], template, ReportPropertiesFilterType.GaitSymmetry);
                var reportTable2 = CreateTable(table2Prop, testCondition, ReportPropertiesFilterType.GaitSymmetry);
                if (reportTable2 != null)
                {
                    table2.Table = reportTable2;
                    report.ContentElements.Add(table2);  
                }    
            }
            report.ContentElements.Add(new TextElement{
                Order = ++order,
                Name = "CompleteListOfGaitPhases",
                Content = "Complete List of Gait Phases",
                Style = new TextStyle
                {
                    FontSize = 8,
                    FontWeight = QuestPDF.Infrastructure.FontWeight.Bold,
                    Alignment = TextAlignment.Left,
                    IsItalic = true,
                }
            });
            var table3 = new TableElement { Order = ++order, Name = "Gait Phases Table", Row = 1 };
            var tableData = ReportData.GetGaitPhasesDataList(item);
            // The phase table needs at least one record; an empty list leaves only the heading in
            // the report.
            if (tableData.Any())
            {
                var table3Prop = GetMlProperties(tableData, template, ReportPropertiesFilterType.GaitAll);
                var reportTable3 = CreateTable(table3Prop, testCondition, ReportPropertiesFilterType.GaitAll);
                if (reportTable3 != null)
                {
                    table3.Table = reportTable3;
                    report.ContentElements.Add(table3);  
                }    
            }
            
            }
    
        // All work here is synchronous, so an already completed task is returned.
        return Task.CompletedTask;
    }
}
