/*
 * Composes dynamic strength test reports of three kinds: single-test reports whose content depends
 * on the template's test condition, per-group force-velocity reports built from lists of results,
 * and one cover report that plots every group together. Group reports take the header, footer,
 * test properties and comment from the first result's test. They then add an FV graph with a
 * summary table beside it and a per-result table after them. The cover report sets its hide flags
 * and carries one graph drawn from all groups. Elements meant to sit side by side share an Order
 * value and differ in Column.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Reports.Model;
using Privivia.ObdeRex.Reports.ReportComponents.Enums;
using Privivia.ObdeRex.Reports.ReportComponents.Interfaces;
using Privivia.ObdeRex.Reports.ReportComponents.Models;
using Privivia.ObdeRex.Reports.ReportComponents.Styles;
using Privivia.ObdeRex.Reports.ReportServices.Chart;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace Privivia.ObdeRex.Reports.ReportServices.Composer;

public class DstReportComposer : ReportComposerBase, IFvReportComposer
{
    private bool _fvCoverMode;
    private List<ITestBase> _fvTests = new List<ITestBase>();

    /// <summary>
    /// The cast means callers must pass a TestBase; any other ITestBase implementation throws
    /// InvalidCastException here.
    /// </summary>
    public override async Task<AnalysisReport?> CreateReport(ITestBase data)
    {
        var report = CreateNewReport();
        report = await CreateAnalysisReport(report, (TestBase)data);
        return report;
    }

    /// <summary>
    /// Builds one report per inner list and pairs it with the distinct tests its results came from,
    /// so a caller can tell which tests each report covers. Each inner list must hold at least one
    /// result, since the list overload of CreateAnalysisReport and AddFvContentData both call
    /// First() on it.
    /// </summary>
    public List<(AnalysisReport, List<ITestBase>)> CreateFvReports(List<List<ITestResult>> resultsCollection)
    {
        var reports = new List<(AnalysisReport, List<ITestBase>)>();
        foreach (var results in resultsCollection)
        {
            var tests = results.Select(r => r.Test).Distinct().ToList();
            
            var report = CreateNewReport();
            // The list overload is synchronous and fills only header, footer, properties and
            // comment, so the FV content is added next by AddFvContentData.
            CreateAnalysisReport(report, results);
            AddFvContentData(results, report);
            reports.Add((report, tests));
        }
        return reports;
    }

    public async Task<AnalysisReport?> CreateFvCoverReport(List<List<ITestResult>> resultsCollection)
    {
        var report = CreateNewReport();
        report.HideMemberInfo = true;
        report.HideTestInfo = true;
        report.HideTestProperties = true;
        // The cover is driven by the first result's test of the first group only; the collection
        // and its first group must be non-empty for First() to succeed.
        var test = resultsCollection.First().First().Test;
        report = await CreateAnalysisReport(report, (TestBase)test);
        if (report == null)
            return null;
        // Added after the single-test pipeline has run, with one graph built from every group at
        // once.
        AddFvCoverContentData(resultsCollection, report);
        return report;
    }
    
    protected override AnalysisReport CreateAnalysisReport(AnalysisReport report, List<ITestResult> items)
    {
        // Only the first result's test is used: its header, footer, properties and comment stand
        // for the whole group, and no content elements are added here.
        var item = (TestBase) items.First().Test;
        AddHeaderAndFooterData(item, report);
        AddTestPropertiesData(item, report);
        AddComment(item, report);
        return report;
    }
    
    /// <summary>
    /// Only the selection, kinetic and fatigue condition codes produce content; any other code adds
    /// nothing to the report.
    /// </summary>
    protected override Task AddContentData(TestBase item, AnalysisReport report)
    {
        var template = item.ProtocolStep.Template;
        var id = template.Condition.TestConditionId;
        var orders = 0;
        switch (id)
        {
            case TestConditionCode.DynamicSelectionTest:
            case TestConditionCode.DynamicKineticTest:
            {
                // The table is built when the template has no dynamic load, or when it has one but
                // the test holds fewer than two results; a dynamic-load test with two or more
                // results gets no content from this case.
                if (!template.DynamicLoad || (template.DynamicLoad && item.Results.Count() < 2))
                {
                    TableElement element = new TableElement
                    {
                        Order = ++orders,
                        Name = "Dst Table",
                        Row = 1,
                    };

                    // GetDstTableData yields the row containers, which GetMlProperties reads with
                    // the Report filter for this template before CreateTable lays them out for the
                    // condition code.
                    var tableData = ReportData.GetDstTableData(item);
                    var details = GetMlProperties(tableData, template, ReportPropertiesFilterType.Report);
                    var table = CreateTable(details, id, ReportPropertiesFilterType.Report);
                    element.Table = table;
                    report.ContentElements.Add(element);
                }

                break;
            }
            case TestConditionCode.DynamicFatigueTest:
            {
                var graph = new GraphElement
                {
                    Order = ++orders,Name = "DisplacementGraph",
                    Chart = ChartFactory.CreateDstDisplacementGraph(item),
                    AspectRatio = 1f,
                };
                report.ContentElements.Add(graph);
                
                // Order 1 equals the displacement graph's Order, so this graph shares it and is
                // placed in column 2.
                graph = new GraphElement
                {
                    Order = 1,Name = "AveragePowerGraph",Column = 2,
                    Chart = ChartFactory.CreateDstPowerGraph(item),
                    AspectRatio = 1f,
                };
                report.ContentElements.Add(graph);
                
                // CalculateResults is called before item itself is passed as the summary container
                // to GetMlProperties.
                item.CalculateResults();
                var props = GetMlProperties(new List<IReportDataContainer> { item}, template, ReportPropertiesFilterType.Summary).First();
                // Lays out the summary as rows that each share one Order. Entries 0 to 2 get a
                // label and a three-column value. Entry 3 gets its label, a one-column value and a
                // Fatigue heading in columns 3 and 4. From entry 4 on, each row shows one label
                // and three values, consuming two further entries. With ten entries, rows start at
                // entries 0, 1, 2, 3, 4 and 7, and entries 5, 6, 8 and 9 appear only as values
                // without their own labels.
                for (int i = 0; i < props.Count; i++)
                {
                    var prop = props[i];
                    var element = new TextElement
                    {
                        Order = ++orders,
                        Name = prop.PropName,
                        Content = prop.Description+":",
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

                    element = new TextElement
                    {
                        Order = orders,
                        Column = 2,
                        ColumnSpan = 3,
                        Name = prop.PropName + "Value",
                        Content = prop.ValueStr + " " + prop.Unit,
                        Style = new TextStyle
                        {
                            FontSize = (int)ReportFonts.FontSizeSmall,
                            FontWeight = FontWeight.Normal,
                            Alignment = TextAlignment.Left,
                            FontColor = Colors.Blue.Medium,
                        }
                    };
                    
                    report.ContentElements.Add(element);

                    // This narrows the value element already added to the list, since element
                    // still refers to it, leaving it in column 2 alone.
                    if (i >= 3)
                    {
                        element.ColumnSpan = 1;
                        if (i == 3)
                        {
                            element = new TextElement
                            {
                                Order = orders,
                                Name = prop.PropName,
                                Content = "Fatigue:",
                                Column = 3,
                                ColumnSpan = 2,
                                Style = new TextStyle
                                {
                                    FontSize = (int)ReportFonts.FontSizeSmall,
                                    FontWeight = FontWeight.Normal,
                                    Alignment = TextAlignment.Left,
                                    IsItalic = true
                                }
                            };
                            
                            report.ContentElements.Add(element);
                        }
                        else if (i + 2 < props.Count)
                        {
                            // Advancing i inside the loop skips the consumed entries, so the next
                            // iteration starts three entries later; two entries beyond i must
                            // exist here.
                            prop = props[++i];
                            element = new TextElement
                            {
                                Order = orders,
                                Name = prop.PropName + "Value",
                                Content = prop.ValueStr + " " + prop.Unit,
                                Column = 3,
                                Style = new TextStyle
                                {
                                    FontSize = (int)ReportFonts.FontSizeSmall,
                                    FontWeight = FontWeight.Normal,
                                    Alignment = TextAlignment.Left,
                                    FontColor = Colors.Blue.Medium,
                                }
                            };
                            
                            report.ContentElements.Add(element);
                            
                            prop = props[++i];
                            element = new TextElement
                            {
                                Order = orders,
                                Column = 4,
                                Name = prop.PropName + "Value",
                                Content = prop.ValueStr + " " + prop.Unit,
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
                }

                break;
            }
        }

        return Task.CompletedTask;
    }

    private void ResetComposer()
    {
        _fvCoverMode = false;
        _fvTests.Clear();
    }

    private void AddFvCoverContentData(List<List<ITestResult>> items, AnalysisReport report)
    {
        // All groups go into this single graph, the cover's only content element added here.
        var graph = new GraphElement
        {
            Order = 1,
            Name = "FvCoverGraph",
            Chart = ChartFactory.CreateFvCoverGraph(items),
            AspectRatio = 1.7f
        };
        
        report.ContentElements.Add(graph);
    }
    
    private void AddFvContentData(List<ITestResult> items, AnalysisReport report)
    {
        // Template and condition code come from the first result's test, so every result in the
        // group is laid out with that template.
        var template = items.First().Test.ProtocolStep.Template;
        var id = template.Condition.TestConditionId;
        var orders = 0;
        var graph = new GraphElement
        {
            Order = ++orders,
            Name = "FVGraph",
            Chart = ChartFactory.CreateFvGraph(items),
            AspectRatio = 1.71f 
        };
        report.ContentElements.Add(graph);
        // Shares Order 1 with the graph and is placed in column 2, so the FV summary table sits
        // beside the graph.
        TableElement element = new TableElement
        {
            Order = orders,
            Name = "FV Summary Table",
            Row = 1,
            Column = 2
        };

        var tableData = ReportData.GetFvSummary(items);
        // The single FV summary container is wrapped in a list for GetMlProperties and laid out
        // with the FvCalcData filter.
        var details = GetMlProperties(new List<IReportDataContainer>{tableData}, template, ReportPropertiesFilterType.FvCalcData);
        var table = CreateTable(details, id, ReportPropertiesFilterType.FvCalcData);
        element.Table = table;
        report.ContentElements.Add(element);
        
        // Takes Order 2 with no column set, so the per-result FV table comes on its own after the
        // graph and summary table.
        element = new TableElement
        {
            Order = ++orders,
            Name = "Dst Table",
            Row = 1,
        };

        var fvTableData = ReportData.GetFvTableData(items);
        var fvdetails = GetMlProperties(fvTableData, template, ReportPropertiesFilterType.FvItems);
        var fvtable = CreateTable(fvdetails, id, ReportPropertiesFilterType.FvItems);
        element.Table = fvtable;
        report.ContentElements.Add(element);
    }
}
