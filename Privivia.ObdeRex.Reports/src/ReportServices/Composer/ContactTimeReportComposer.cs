/*
 * Adds the page content for contact-time test reports, and only when the template's condition is
 * CmvcContratimeTest; any other condition leaves the report's content list untouched. A wide graph
 * comes first. After it comes one row per summary property, each made of an italic label and a
 * blue value that share the same Order.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Reports.Model;
using Privivia.ObdeRex.Reports.ReportComponents.Enums;
using Privivia.ObdeRex.Reports.ReportComponents.Models;
using Privivia.ObdeRex.Reports.ReportComponents.Styles;
using Privivia.ObdeRex.Reports.ReportServices.Chart;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace Privivia.ObdeRex.Reports.ReportServices.Composer;

public class ContactTimeReportComposer : ReportComposerBase
{
    protected override Task AddContentData(TestBase item, AnalysisReport report)
    {
        var template = item.ProtocolStep.Template;
        var id = template.Condition.TestConditionId;
        // Running counter for element Order. The graph takes 1 even when its chart is null and it
        // is dropped, so the first text row always gets 2.
        var orders = 0;
        if (id == TestConditionCode.CmvcContratimeTest)
        {
            var graph = new GraphElement
            {
                Order = ++orders,Name = "CContactTimeGraphElement", AspectRatio = 3f
            };

            var chart = ChartFactory.CreateContactTimeGraph(item);

            // The graph is added only when the factory returns a chart, so a report without one
            // shows just the property rows.
            if (chart != null)
            {
                graph.Chart = chart;
                report.ContentElements.Add(graph);
            }

            // The single summary container is wrapped in a list because GetMlProperties takes
            // several containers; First() then takes the property list for that one container.
            var props = GetMlProperties(new List<IReportDataContainer> { ReportData.GetSummaryForContactTimeTest(item)}, template, ReportPropertiesFilterType.Items);
            foreach (var entry in props.First())
            {
                var element = new TextElement
                {
                    Order = ++orders,
                    Name = entry.PropName,
                    Content = entry.Description+":",
                    ColumnSpan = 1,
                    Style = new TextStyle
                    {
                        FontSize = (int)ReportFonts.FontSizeSmall,
                        FontWeight = FontWeight.Normal,
                        Alignment = TextAlignment.Left,
                        IsItalic = true
                    }
                };

                report.ContentElements.Add(element);
                
                // Reuses Order without incrementing, so the value shares its label's Order, placed
                // in column 2 and spanning three columns.
                element = new TextElement
                {
                    Order = orders,
                    Column = 2,
                    ColumnSpan = 3,
                    Name = entry.PropName+"Value",
                    Content = entry.ValueStr + " " + entry.Unit,
                    Style = new TextStyle
                    {
                        FontSize = (int)ReportFonts.FontSizeSmall,
                        FontWeight = FontWeight.Normal,
                        Alignment = TextAlignment.Left,
                        FontColor = Colors.Blue.Medium,
                    }
                };
                report.ContentElements.Add(element);

            }
        }
        return Task.CompletedTask;
    }
}
