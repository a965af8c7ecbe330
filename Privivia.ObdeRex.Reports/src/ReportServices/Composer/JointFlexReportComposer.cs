/*
 * For joint-flexibility tests, places one titled chart per joint result in a grid and follows it
 * with a summary table of all results. Titles share one row and charts the row below, with each
 * joint taking the next column, and the table comes after both. Nothing is added for other
 * conditions or for an empty data list.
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
using Privivia.ObdeRex.Reports.ReportServices.Chart;

namespace Privivia.ObdeRex.Reports.ReportServices.Composer;

public class JointFlexReportComposer : ReportComposerBase
{
    protected override Task AddContentData(TestBase item, AnalysisReport report)
    {
        var template = item.ProtocolStep.Template;
        var testCondition = template.Condition.TestConditionId;
        var order = 0;

        switch (testCondition)
        {
            case TestConditionCode.JointFlex:
                var dataList = ReportData.GetJointFlexData(item);
                // order1 never changes, so all titles share order 1, while order2 and order3 give
                // titles and charts matching columns.
                var order1 = 1;
                var order2 = 1;
                var order3 = 1;
                // Set to 2 before the loop so every chart shares order 2 below the titles, and the
                // table then takes order 3.
                order += 2;
                if (dataList.Any())
                {
                    foreach (var dataItem in dataList)
                    {
                        // Items that are not JointFlexibilityTestResult get no title or chart and
                        // do not advance the column counters, yet they are still passed to the
                        // table below.
                        if (dataItem is JointFlexibilityTestResult jointFlexiblityResult)
                        {
                            // For attachment points "Left Knee" and "Right Knee", this yields
                            // LeftKneeTitle and RightKneeTitle in columns 1 and 2, with
                            // LeftKneeGraph and RightKneeGraph beneath them in the same columns.
                            report.ContentElements.Add(new TextElement
                            {
                                Order = order1,
                                Column = order2++,
                                Name = jointFlexiblityResult.AttachmentPoint.Replace(" ", "") + "Title",
                                Content = jointFlexiblityResult.AttachmentPoint,
                                Style = new TextStyle
                                {
                                    FontSize = 8,
                                    FontWeight = QuestPDF.Infrastructure.FontWeight.Bold,
                                    Alignment = TextAlignment.Center,
                                    IsItalic = true,
                                }
                            });
                            var graphElement = new GraphElement
                            {
                                Order = order,
                                Name = jointFlexiblityResult.AttachmentPoint.Replace(" ", "") + "Graph",
                                Column = order3++,
                                Chart = ChartFactory.CreateJointFlexChart(jointFlexiblityResult),
                                AspectRatio = 1
                            };
                            report.ContentElements.Add(graphElement);
                        }
                    }

                    var table1 = new TableElement { Order = ++order, Name = "Joint Flex Table" };

                    var table1Prop = GetMlProperties(dataList, template, ReportPropertiesFilterType.JointFlex);
                    var reportTable1 = CreateTable(table1Prop, testCondition, ReportPropertiesFilterType.JointFlex);

                    // CreateTable can return null, in which case the section ends with the charts.
                    if (reportTable1 != null)
                    {
                        table1.Table = reportTable1;
                        report.ContentElements.Add(table1);
                    }
                }

                break;
        }

        return Task.CompletedTask;
    }
}
