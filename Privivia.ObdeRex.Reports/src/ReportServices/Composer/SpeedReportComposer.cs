/*
 * Turns one finished speed or sprint test into the ordered list of graph, image and table elements
 * that make up a report body, and picks the layout from the condition code on the test's template.
 * AddContentData is the only entry point. It switches on the condition, gets charts from
 * ChartFactory and row containers from ReportData, and passes the containers through
 * GetMlProperties to choose and filter columns. The result goes to CreateTable. Every element is
 * appended to report.ContentElements, which is the only state the code changes. GetMlProperties is
 * overridden so that change-of-direction tests build their column lists here, while all other
 * conditions use the inherited logic.
 */
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports;
using Privivia.ObdeRex.Domain.Entities.Reports.DataEntities;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Services.Tools;
using Privivia.ObdeRex.Reports.Model;
using Privivia.ObdeRex.Reports.Model.MlTable.TableComponents;
using Privivia.ObdeRex.Reports.ReportComponents.Models;
using Privivia.ObdeRex.Reports.ReportServices.Chart;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Privivia.ObdeRex.Reports.ReportServices.Composer
{
    /// <summary>
    /// Composer for speed-type tests. It only adds content elements and uses ReportComposerBase for
    /// table creation, property filtering and resource images.
    /// </summary>
    public class SpeedReportComposer : ReportComposerBase
    {
        /// <summary>
        /// Reads the condition code once from item.ProtocolStep.Template and appends elements in
        /// display order. Order groups elements, and two elements that share an Order value are
        /// told apart by Column. A condition code with no case here adds nothing.
        /// </summary>
        protected override Task AddContentData(TestBase item, AnalysisReport report)
        {
            var template = item.ProtocolStep.Template;
            var conditionId = template.Condition.TestConditionId;

            // Shared counter for the cases that number their elements with ++nextElementOrder;
            // starting at 0 makes the first element 1. A pre-increment inside an initializer is
            // used up even when that element is later not added, so an order number can be
            // skipped.
            int nextElementOrder = 0;

            switch (conditionId)
            {
                // The three flying sprint distances share one layout with fixed Order values 1 to
                // 6 instead of the counter.
                case TestConditionCode.SprintFlying30:
                case TestConditionCode.SprintFlying50:
                 case TestConditionCode.SprintFlying10:

                    var velocityGraphElement = new GraphElement
                    {
                        Order = 1,
                        Name = "VelocityGraph",
                        Row = 1,
                        Chart = ChartFactory.CreateSprintVelocityChart(item)
                    };
                    
                    // The velocity chart is always added, so every flying sprint report has at
                    // least this graph and the basic table.
                    report.ContentElements.Add(velocityGraphElement);

                    // CanForceVelocity gates both the force-velocity chart and the power chart;
                    // when it is false, neither chart is built.
                    if (item.CanForceVelocity())
                    {
                        // The force-velocity and power charts both use Order 2 and Row 1, in
                        // Column 1 and Column 2 respectively.
                        var forceVelocityGraphElement = new GraphElement
                        {
                            Order = 2,
                            Name = "ForceVelocityGraph",
                            Row = 1,
                            Column = 1,
                            Chart = ChartFactory.CreateSprintFvChart(item)
                        };

                        // The chart is always built, but the element is only added when its X axis
                        // holds at least one value, so an empty chart never appears as a blank
                        // graph. The power chart below is checked the same way and independently,
                        // so either one can appear without the other.
                        if (forceVelocityGraphElement.Chart.XAxis.Values.Any())
                        {
                            report.ContentElements.Add(forceVelocityGraphElement);
                        }

                        var powerGraphElement = new GraphElement
                        {
                            Order = 2,
                            Name = "PowerGraph",
                            Row = 1,
                            Column = 2,
                            Chart = ChartFactory.CreateSprintPowerChart(item)
                        };

                        if (powerGraphElement.Chart.XAxis.Values.Any())
                        {
                            report.ContentElements.Add(powerGraphElement);
                        }
                    }

                    var basicTableElement = new TableElement
                    {
                        Order = 3,
                        Name = "Basic Table",
                        Row = 1
                    };

                    // GetFvTableData returns a single container, so it is wrapped in a one-item
                    // list to match GetMlProperties, which takes one entry per container and
                    // returns one property list per entry.
                    var fvTableData = ReportData.GetFvTableData(item);
                    var tablePropInfos = GetMlProperties(new List<IReportDataContainer>() { fvTableData }, template, ReportPropertiesFilterType.MainTableProperties);
                    // The basic table is added with no emptiness check, unlike the tables after
                    // it.
                    var table = CreateTable(tablePropInfos, conditionId, ReportPropertiesFilterType.MainTableProperties);
                    basicTableElement.Table = table;
                    report.ContentElements.Add(basicTableElement);

                    
                    // The element is created before the data is known. It is only added when at
                    // least one interval container exists, so a run without intervals gets no
                    // intervals table at all.
                    var intervalsTableElement = new TableElement
                    {
                        Order = 4,
                        Name = "Intervals Table",
                        Row = 1
                    };
                    
                    var intervalsData = ReportData.GetIntervalsDataTableData(item);

                    if (intervalsData.Any())
                    {
                        // tablePropInfos and table from the basic table step are reassigned here.
                        // The new values are only used inside this branch.
                        tablePropInfos = GetMlProperties(intervalsData, template, ReportPropertiesFilterType.IntervalsTableProperties);
                        table = CreateTable(tablePropInfos, conditionId, ReportPropertiesFilterType.IntervalsTableProperties);
                        intervalsTableElement.Table = table;
                        report.ContentElements.Add(intervalsTableElement);
                    }

                    var analysisAvgTableElement = new TableElement
                    {
                        Order = 5,
                        Name = "Analysis Averages Table",
                        Row = 1
                    };

                    // For the averages and analysis tables, the check is on the outer list
                    // returned by GetMlProperties rather than on the raw data, so the table is
                    // dropped when that list is empty.
                    var analysisAvg = ReportData.GetAnalysisAvgData(item);
                    tablePropInfos = GetMlProperties(analysisAvg, template, ReportPropertiesFilterType.AnalysisAveragesTableProperties);
                    if (tablePropInfos.Any())
                    {
                        table = CreateTable(tablePropInfos, conditionId, ReportPropertiesFilterType.AnalysisAveragesTableProperties);
                        analysisAvgTableElement.Table = table;
                        report.ContentElements.Add(analysisAvgTableElement);
                    }

                    var analysisTableElement = new TableElement
                    {
                        Order = 6,
                        Name = "Analysis Table",
                        Row = 1
                    };

                    var analysisData = ReportData.GetAnalysisData(item);
                    tablePropInfos = GetMlProperties(analysisData, template, ReportPropertiesFilterType.AnalysisTableProperties);
                    if (tablePropInfos.Any())
                    {
                        table = CreateTable(tablePropInfos, conditionId, ReportPropertiesFilterType.AnalysisTableProperties);
                        analysisTableElement.Table = table;
                        report.ContentElements.Add(analysisTableElement);
                    }

                    break;

                // The combo layout numbers its elements with the counter and sets no Row. All four
                // elements are always added, with no check for empty data or empty property lists,
                // which gives Orders 1 to 4.
                case TestConditionCode.SprintFlyingCombo:
                    var sprintFlyingVelocityGraph = new GraphElement
                    {
                        Order = ++nextElementOrder,
                        Name = "VelocityGraph",
                        Chart = ChartFactory.CreateSprintVelocityChart(item)
                    };
                    report.ContentElements.Add(sprintFlyingVelocityGraph);

                    var sprintFlyingBasicTable = new TableElement()
                    {
                        Order = ++nextElementOrder,
                        Name = "Basic Table"
                    };
                    var sprintFlyingFvTableData = ReportData.GetFvTableData(item);
                    var sprintFlyingtablePropInfos = GetMlProperties(new List<IReportDataContainer>() { sprintFlyingFvTableData }, template, ReportPropertiesFilterType.MainTableProperties);
                    var sprintFlyingtable = CreateTable(sprintFlyingtablePropInfos, conditionId, ReportPropertiesFilterType.MainTableProperties);
                    sprintFlyingBasicTable.Table = sprintFlyingtable;
                    report.ContentElements.Add(sprintFlyingBasicTable);

                    var sprintFlyingAnalysisAvg = new TableElement
                    {
                        Order = ++nextElementOrder,
                        Name = "Analysis Averages Table"
                    };
                    var sprintFlyingAnalysisAvgData = ReportData.GetAnalysisAvgData(item);
                    var sprintFlyingAnalysisAvgtablePropInfos = GetMlProperties(sprintFlyingAnalysisAvgData, template, ReportPropertiesFilterType.AnalysisAveragesTableProperties);
                    var sprintFlyingAnalysisAvgTable = CreateTable(sprintFlyingAnalysisAvgtablePropInfos, conditionId, ReportPropertiesFilterType.AnalysisAveragesTableProperties);
                    sprintFlyingAnalysisAvg.Table = sprintFlyingAnalysisAvgTable;
                    report.ContentElements.Add(sprintFlyingAnalysisAvg);

                    var sprintFlyingAnalysisIntervalsTable = new TableElement
                    {
                        Order = ++nextElementOrder,
                        Name = "Analysis Table"
                    };
                    var sprintFlyingAnalysisTableData = ReportData.GetAnalysisData(item);
                    var sprintFlyingAnalysisTabletablePropInfos = GetMlProperties(sprintFlyingAnalysisTableData, template, ReportPropertiesFilterType.AnalysisTableProperties);
                    var sprintFlyingAnalysisTableTable = CreateTable(sprintFlyingAnalysisTabletablePropInfos, conditionId, ReportPropertiesFilterType.AnalysisTableProperties);
                    sprintFlyingAnalysisIntervalsTable.Table = sprintFlyingAnalysisTableTable;
                    report.ContentElements.Add(sprintFlyingAnalysisIntervalsTable);
                    break;

                // Turnaround numbering with force-velocity available: time graph 1, velocity graph
                // 1, force-velocity graph 2, power graph 2, basic table 3, intervals 4, averages
                // 5, analysis 6. Without force-velocity: time 1, velocity 1, intervals 2, averages
                // 3, analysis 4.
                case TestConditionCode.SprintTurnaround:
                    var turnaroundTimeGraphElement = new GraphElement
                    {
                        Order = ++nextElementOrder,
                        Name = "TimeGraph",
                        Row = 1,
                        Column = 1,
                        Chart = ChartFactory.CreateTgSprintTimeChart(item)
                    };
                    report.ContentElements.Add(turnaroundTimeGraphElement);

                    // Reads nextElementOrder without incrementing it, so the velocity chart shares
                    // its Order with the time chart and takes Column 2 next to the time chart's
                    // Column 1.
                    var turnaroundVelocityGraphElement = new GraphElement
                    {
                        Order = nextElementOrder,
                        Name = "VelocityGraph",
                        Row = 1,
                        Column = 2,
                        Chart = ChartFactory.CreateSprintTgVelocityChart(item)
                    };
                    report.ContentElements.Add(turnaroundVelocityGraphElement);

                    // In this case the basic table is also inside the force-velocity branch, so
                    // without force-velocity the turnaround report has no basic table. The
                    // force-velocity and power charts are added without the X-axis check used in
                    // the flying case.
                    if (item.CanForceVelocity())
                    {
                        var forceVelocityGraphElement = new GraphElement
                        {
                            Order = ++nextElementOrder,
                            Name = "ForceVelocityGraph",
                            Row = 1,
                            Column = 1,
                            Chart = ChartFactory.CreateSprintFvChart(item)
                        };
                        report.ContentElements.Add(forceVelocityGraphElement);

                        var powerGraphElement = new GraphElement
                        {
                            Order = nextElementOrder,
                            Name = "PowerGraph",
                            Row = 1,
                            Column = 2,
                            Chart = ChartFactory.CreateSprintPowerChart(item)
                        };
                        report.ContentElements.Add(powerGraphElement);

                        var sprintBasicTable = new TableElement
                        {
                            Order = ++nextElementOrder,
                            Name = "Basic Table",
                            Row = 1
                        };

                        var sprintFvTableData = ReportData.GetFvTableData(item);
                        var sprintTablePropInfos = GetMlProperties(new List<IReportDataContainer>() { sprintFvTableData }, template, ReportPropertiesFilterType.MainTableProperties);
                        var sprintTable = CreateTable(sprintTablePropInfos, conditionId, ReportPropertiesFilterType.MainTableProperties);
                        sprintBasicTable.Table = sprintTable;
                        report.ContentElements.Add(sprintBasicTable);
                    }

                    var sprintIntervalsTableElement = new TableElement
                    {
                        Order = ++nextElementOrder,
                        Name = "Intervals Table",
                        Row = 1
                    };

                    // Turnaround intervals come from GetSstTableData rather than
                    // GetIntervalsDataTableData, and CreateTable is called without a filter type
                    // argument.
                    var sprintIntervalsData = ReportData.GetSstTableData(item);
                    var sprintIntervalsTablePropInfos = GetMlProperties(sprintIntervalsData, template, ReportPropertiesFilterType.IntervalsTableProperties);
                    var sprintIntervalsTable = CreateTable(sprintIntervalsTablePropInfos, conditionId, ReportPropertiesFilterType.IntervalsTableProperties);
                    sprintIntervalsTableElement.Table = sprintIntervalsTable;
                    report.ContentElements.Add(sprintIntervalsTableElement);

                    // The Order number is taken even if the averages table is skipped afterwards.
                    // Without force-velocity and with empty averages data, the elements are
                    // numbered 1, 1, 2 and 4, leaving 3 unused.
                    var sprintAnalysisAvgTableElement = new TableElement
                    {
                        Order = ++nextElementOrder,
                        Name = "Analysis Averages Table",
                        Row = 1
                    };
                    var sprintAnalysisAvgData = ReportData.GetAnalysisAvgData(item);

                    // The check here is on the raw containers, unlike the flying case, which
                    // checks the property lists.
                    if (sprintAnalysisAvgData.Any())
                    {
                        var sprintTablePropInfos1 = GetMlProperties(sprintAnalysisAvgData, template, ReportPropertiesFilterType.AnalysisAveragesTableProperties);
                        var sprintAnalysisAvgTable = CreateTable(sprintTablePropInfos1, conditionId, ReportPropertiesFilterType.AnalysisAveragesTableProperties);
                        sprintAnalysisAvgTableElement.Table = sprintAnalysisAvgTable;
                        report.ContentElements.Add(sprintAnalysisAvgTableElement);
                    }

                    var sprintAnalysisTableElement = new TableElement
                    {
                        Order = ++nextElementOrder,
                        Name = "Analysis Table",
                        Row = 1
                    };
                    var sprintAnalysisData = ReportData.GetAnalysisData(item);

                    if (sprintAnalysisData.Any())
                    {
                        var sprintAnalysisTableElementTablePropInfos1 = GetMlProperties(sprintAnalysisData, template, ReportPropertiesFilterType.AnalysisTableProperties);
                        var sprintAnalysisTable = CreateTable(sprintAnalysisTableElementTablePropInfos1, conditionId, ReportPropertiesFilterType.AnalysisTableProperties);
                        sprintAnalysisTableElement.Table = sprintAnalysisTable;
                        report.ContentElements.Add(sprintAnalysisTableElement);
                    }
                    break;

                // Only the intervals table is produced, with a fixed Order of 2 and rows from
                // GetShsTableData.
                case TestConditionCode.ShuttleRun100:
                    var hSprintIntervalsTableElement = new TableElement
                    {
                        Order = 2,
                        Name = "Intervals Table",
                        Row = 1
                    };

                    var hSprintIntervalsData = ReportData.GetShsTableData(item);
                    var hSprintIntervalsTablePropInfos = GetMlProperties(hSprintIntervalsData, template, ReportPropertiesFilterType.IntervalsTableProperties);
                    var hSprintIntervalsTable = CreateTable(hSprintIntervalsTablePropInfos, conditionId, ReportPropertiesFilterType.IntervalsTableProperties);
                    hSprintIntervalsTableElement.Table = hSprintIntervalsTable;
                    report.ContentElements.Add(hSprintIntervalsTableElement);

                    break;

                // Change-of-direction gets the velocity graph as 1 and the analysis table as 2.
                // The GetMlProperties call below goes through the local override because the
                // template's condition is ChangeOfDirection.
                case TestConditionCode.ChangeOfDirection:
                    var rbElement = new GraphElement
                    {
                        Order = ++nextElementOrder,
                        Name = "VelocityGraph",
                        Chart = ChartFactory.CreateCodVelocityChart(item),
                    };
                    report.ContentElements.Add(rbElement);

                    var rbAnalysisTable = new TableElement
                    {
                        Order = ++nextElementOrder,
                        Name = "Analysis Table",
                    };

                    // Uses the same GetCodAccDecData source as the acceleration-deceleration case
                    // but filters with the interval averages property set instead of the summary
                    // set.
                    var rbAnalysisTableData = ReportData.GetCodAccDecData(item);
                    var rbAnalysisTableTablePropInfos = GetMlProperties(rbAnalysisTableData, template, ReportPropertiesFilterType.CodAccDecIntervalAveragesTableProperties);
                    var rbAnalysisTableTable = CreateTable(rbAnalysisTableTablePropInfos, conditionId, ReportPropertiesFilterType.CodAccDecIntervalAveragesTableProperties);
                    rbAnalysisTable.Table = rbAnalysisTableTable;
                    report.ContentElements.Add(rbAnalysisTable);
                    break;

                case TestConditionCode.AccelerationDeceleration:
                    // This chart has ColumnSpan 2 and AspectRatio 2. The power chart below shares
                    // its Order and sits in Column 3 with AspectRatio 1.
                    var codAccDecVelocityGraph = new GraphElement
                    {
                        Order = ++nextElementOrder,
                        Name = "VelocityPowerGraph",
                        AspectRatio = 2,
                        Chart = ChartFactory.CreateAdaPowerVelocityChart(item),
                        ColumnSpan = 2
                    };
                    report.ContentElements.Add(codAccDecVelocityGraph);

                    var codAccDecPowerGraph = new GraphElement
                    {
                        Order = nextElementOrder,
                        Name = "PowerGraph",
                        AspectRatio = 1,
                        Column = 3,
                        Chart = ChartFactory.CreateAdaPowerChart(item)
                    };
                    report.ContentElements.Add(codAccDecPowerGraph);

                    var codAccDecAnalysisTable = new TableElement
                    {
                        Order = ++nextElementOrder,
                        Name = "Analysis Table",
                    };

                    // The data source is the same as in change of direction. This condition is not
                    // ChangeOfDirection, so GetMlProperties uses the base logic, with the interval
                    // summary filter type.
                    var codAccDecAnalysisTableData = ReportData.GetCodAccDecData(item);
                    var codAccDecAnalysisTableTablePropInfos = GetMlProperties(codAccDecAnalysisTableData, template, ReportPropertiesFilterType.CodAccDecIntervalSummaryTableProperties);
                    var codAccDecAnalysisTableTable = CreateTable(codAccDecAnalysisTableTablePropInfos, conditionId, ReportPropertiesFilterType.CodAccDecIntervalSummaryTableProperties);
                    codAccDecAnalysisTable.Table = codAccDecAnalysisTableTable;
                    report.ContentElements.Add(codAccDecAnalysisTable);
                    break;

                case TestConditionCode.ShuttleRun505:
                    // The lap image is only added when SubName, lowercased, equals this exact
                    // text. A null SubName makes the ?. expression null, so the comparison is
                    // false and no image is added. With the image the interval table gets Order 2;
                    // without it, Order 1.
                    if (template.SubName?.ToLower() == "5-10-5 shuttle")
                    {
                        var ss505TimeGraphElement = new ImageElement
                        {
                            Order = ++nextElementOrder,
                            Name = "Laps",
                            ImageData = GetImageFromResources("5-10-5Shuttle.png")
                        };
                        report.ContentElements.Add(ss505TimeGraphElement);
                    }

                    var ss505aAnalysisTable = new TableElement
                    {
                        Order = ++nextElementOrder,
                        Name = "Interval Table",
                    };
                    // Rows come from GetLapsData and are filtered with the laps property set.
                    var ss505aAnalysisTableData = ReportData.GetLapsData(item);
                    var ss505aAnalysisTableTablePropInfos = GetMlProperties(ss505aAnalysisTableData, template, ReportPropertiesFilterType.ShuttleRun505LapsProperties);
                    var ss505aAnalysisTableTable = CreateTable(ss505aAnalysisTableTablePropInfos, conditionId, ReportPropertiesFilterType.CodAccDecIntervalSummaryTableProperties);
                    ss505aAnalysisTable.Table = ss505aAnalysisTableTable;
                    report.ContentElements.Add(ss505aAnalysisTable);
                    break;

                case TestConditionCode.A180_Shuttle_Run:
                    // The && short-circuits, so SubName is only read when template.System is true.
                    // A system template whose SubName contains "a180" in any letter case gets the
                    // static image. Every other template gets a chart built from the test data.
                    if (template.System && template.SubName.ToLower().Contains("a180"))
                    {
                        var ss505aTimeGraphElement = new ImageElement
                        {
                            Order = ++nextElementOrder,
                            Name = "Laps",
                            ImageData = GetImageFromResources("A180Shuttle.png")
                        };
                        report.ContentElements.Add(ss505aTimeGraphElement);
                    }
                    else
                    {
                        var ss505aTimeGraphElement = new GraphElement
                        {
                            Order = ++nextElementOrder,
                            Name = "TimeGraph",
                            Chart = ChartFactory.CreateA180TimeChart(item)
                        };
                        report.ContentElements.Add(ss505aTimeGraphElement);
                    }

                    // Each branch above takes Order 1, so the interval table is always 2.
                    var ss505AnalysisTable = new TableElement
                    {
                        Order = ++nextElementOrder,
                        Name = "Interval Table",
                    };
                    // Intervals come from GetShsTableData, the same source as ShuttleRun100,
                    // filtered with the A180 interval property set.
                    var ss505AnalysisTableData = ReportData.GetShsTableData(item);
                    var ss505AnalysisTableTablePropInfos = GetMlProperties(ss505AnalysisTableData, template, ReportPropertiesFilterType.A180ShuttleRunIntervalProperties);
                    var ss505AnalysisTableTable = CreateTable(ss505AnalysisTableTablePropInfos, conditionId, ReportPropertiesFilterType.CodAccDecIntervalSummaryTableProperties);
                    ss505AnalysisTable.Table = ss505AnalysisTableTable;
                    report.ContentElements.Add(ss505AnalysisTable);
                    break;

                // These conditions are matched explicitly but add nothing, so this method leaves
                // report.ContentElements unchanged for them.
                case TestConditionCode.SpeedTest_40m_Walk:
                case TestConditionCode.SpeedTest_40m_Walk_TG:
                case TestConditionCode.SpeedTest_40m_Jog:
                case TestConditionCode.SpeedTest_40m_Jog_TG:
                case TestConditionCode.AccelerationDeceleration_Combo:
                    break;
            }

            // All work is synchronous; the Task return only satisfies the base signature.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds one inner list of column infos per data container, in input order, and filters
        /// each list against the template and table type. Only change-of-direction templates take
        /// the local path. The choice is made on the template's condition, not on tableType, so
        /// every table of such a test goes through it.
        /// </summary>
        protected override List<List<MlPropertyInfo>> GetMlProperties(List<IReportDataContainer> dataObjectsList, ITemplate template, ReportPropertiesFilterType tableType)
        {
            if (template.Condition.TestConditionId == TestConditionCode.ChangeOfDirection)
            {
                var currentProperties = new List<List<MlPropertyInfo>>();

                foreach (var dataObject in dataObjectsList)
                {
                    // Each object is reflected separately, so containers of different types in one
                    // list each get their own property set.
                    var propList = CommonMethods.GetDescribedProperties(dataObject);

                    var propInfos = new List<MlPropertyInfo>();

                    foreach (var prop in propList)
                    {
                        // Every property gets 5 as the third MlPropertyInfo argument, except
                        // TestNumber and ExternalLoad, which get 3. nameof ties these comparisons
                        // to the interface member names, so renaming those members updates the
                        // strings too.
                        var step = 5;
                        if (prop.Name == nameof(SpeedTestDataContainer.TestNumber) || prop.Name == nameof(SpeedTestDataContainer.ExternalLoad))
                        {
                            step = 3;
                        }

                        var mlPropInfo = new MlPropertyInfo(prop, dataObject, step);
                        propInfos.Add(mlPropInfo);
                    }

                    //Filtering properties list for current condition
                    propInfos = FilterProps(propInfos, template, tableType);
                    // The filtered list is added even when filtering leaves it empty, so the outer
                    // count always equals the number of input containers.
                    currentProperties.Add(propInfos);
                }
                return currentProperties;
            }

            // All other conditions, AccelerationDeceleration included, use the inherited property
            // selection.
            return base.GetMlProperties(dataObjectsList, template, tableType);
        }

    }
}
