/*
 * Fills an analysis report's content list for jump tests, choosing what to add from the template's
 * test condition. Squat-jump and Y-balance conditions get a bilateral section, a unilateral
 * section or both. Which sections appear depends on the sides found in the test results, and each
 * section has a title, a chart and a result table. The primary unit type decides between the FP
 * chart with GrfData tables and the CG chart with jump-height and jump-time tables. Lunge
 * conditions get three charts followed by label/value pairs of calculated results. A running
 * counter numbers the elements, and elements that reuse a number are told apart by Column.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Reports.Enums;
using Privivia.ObdeRex.Reports.Model;
using Privivia.ObdeRex.Reports.ReportComponents.Enums;
using Privivia.ObdeRex.Reports.ReportComponents.Models;
using Privivia.ObdeRex.Reports.ReportComponents.Styles;
using Privivia.ObdeRex.Reports.ReportServices.Chart;
using QuestPDF.Infrastructure;

namespace Privivia.ObdeRex.Reports.ReportServices.Composer
{
    public class JumpReportComposer : ReportComposerBase
    {
        #region Methods

        /// <summary>
        /// Appends elements to report.ContentElements only for the squat-jump, Y-balance and lunge
        /// conditions; any other condition falls through the switch and adds nothing. Only the FP
        /// chart calls are awaited, since the CG and lunge chart calls return their charts
        /// directly.
        /// </summary>
        protected override async Task AddContentData(TestBase item, AnalysisReport report)
        {
            ITemplate template = item.ProtocolStep.Template;
            TestConditionCode condition = template.Condition.TestConditionId;

            // jumpOnFp is true when any primary unit type of the template has UnitTypeMseId 3, and
            // it switches both sections to the FP chart and the GrfData filter.
            bool jumpOnFp = template.UnitTypes.Any(ut => ut is {IsPrimary: true, UnitTypeMseId: 3});
            // Running Order counter that starts at 0, so the first element added through ++order
            // gets 1. An element meant to sit beside the previous one reuses the current value
            // instead of incrementing it.
            int order = 0;

            switch (condition)
            {
                case TestConditionCode.BilateralSquatJump:
                case TestConditionCode.UnilateralLeftSquatJump:
                case TestConditionCode.UnilateralRightSquatJump:
                case TestConditionCode.YBalanceTest:
                {
                    (bool bilateral, bool unilateral) = GetJumpReportActiveParts(item);

                    if (bilateral)
                    {
                        // FP bilateral section: title first, then the awaited dual chart, then a
                        // table of the Both results limited to GrfData properties.
                        if (jumpOnFp)
                        {
                            report.ContentElements.Add(new TextElement
                            {
                                Order = ++order,
                                Name = "BilateralTitle",
                                Content = "Bilateral",
                                Style = new TextStyle
                                {
                                    FontSize = 16,
                                    FontWeight = FontWeight.Bold,
                                    Alignment = TextAlignment.Center
                                }
                            });

                            // The chart call is awaited before the element is added, so the list
                            // order stays title, chart, table.
                            report.ContentElements.Add(new GraphElement
                            {
                                Order = ++order,
                                Name = "BothSideGraph",
                                Chart = await ChartFactory.CreateJumpFpChart(item, JumpGraphType.Dual)
                            });

                            // The same filter flag is given to GetMlProperties and to CreateTable,
                            // and every table in this case is placed at Row 1.
                            report.ContentElements.Add(new TableElement
                            {
                                Order = ++order,
                                Name = "BilateralTable",
                                Row = 1,
                                Table = CreateTable(GetMlProperties(ReportData.GetJumpTableData(item, "Both"), template, ReportPropertiesFilterType.GrfData), condition, ReportPropertiesFilterType.GrfData)
                            });
                        }
                        else
                        {
                            // CG bilateral section: here the chart comes before its title, unlike
                            // the FP path. As the first element of the report it gets Order 1,
                            // which the unilateral CG chart later joins.
                            var bothSideGraph = new GraphElement
                            {
                                Order = ++order,
                                Name = "BothSideGraph",
                                Chart = ChartFactory.CreateJumpCgChart(item, JumpGraphType.Dual)
                            };

                            // With a unilateral section to follow, the unilateral chart will share
                            // this chart's Order, so this chart is given AspectRatio 1.
                            if (bilateral && unilateral)
                            {
                                bothSideGraph.AspectRatio = 1;
                            }

                            report.ContentElements.Add(bothSideGraph);
                            
                            report.ContentElements.Add(new TextElement
                            {
                                Order = ++order,
                                Name = "BilateralTitle",
                                Content = "Bilateral",
                                Style = new TextStyle
                                {
                                    FontSize = 16,
                                    FontWeight = FontWeight.Bold,
                                    Alignment = TextAlignment.Center
                                }
                            });
                            
                            report.ContentElements.Add(new TableElement
                            {
                                Order = ++order,
                                Name = "BilateralTable",
                                Row = 1,
                                Table = CreateTable(GetMlProperties(ReportData.GetJumpTableData(item, "Both"), template, ReportPropertiesFilterType.JumpHeightFromCg | ReportPropertiesFilterType.JumpTimeFromCg), condition, ReportPropertiesFilterType.JumpHeightFromCg | ReportPropertiesFilterType.JumpTimeFromCg)
                            });
                        }
                    }

                    // A page break between the sections is added only on the FP path. On the CG
                    // path the two charts share Order 1 instead, so no break is needed.
                    if (bilateral && unilateral && jumpOnFp)
                    {
                        report.ContentElements.Add(new PageBreakElement
                        {
                            Order = ++order,
                            Name = "PageBreak",
                        });
                    }

                    if (unilateral)
                    {
                        // FP unilateral section, built like the bilateral one but with the
                        // single-side chart and the LeftRight table data.
                        if (jumpOnFp)
                        {
                            report.ContentElements.Add(new TextElement
                            {
                                Order = ++order,
                                Name = "UnilateralTitle",
                                Content = "Unilateral",
                                Style = new TextStyle
                                {
                                    FontSize = 16,
                                    FontWeight = FontWeight.Bold,
                                    Alignment = TextAlignment.Center
                                }
                            });

                            report.ContentElements.Add(new GraphElement()
                            {
                                Order = ++order,
                                Name = "SingleSideGraph",
                                Chart = await ChartFactory.CreateJumpFpChart(item, JumpGraphType.Single)
                            });

                            // LeftRight selects the per-side results for this table, as Both does
                            // for the bilateral table.
                            report.ContentElements.Add(new TableElement
                            {
                                Order = ++order,
                                Name = "UnilateralTable",
                                Row = 1,
                                Table = CreateTable(GetMlProperties(ReportData.GetJumpTableData(item, "LeftRight"), template, ReportPropertiesFilterType.GrfData), condition, ReportPropertiesFilterType.GrfData)
                            });
                        }
                        else
                        {
                            // Unlike the bilateral CG chart, this one sets Row 1 from the start.
                            var graph = new GraphElement
                            {
                                Order = ++order,
                                Row = 1,
                                Name = "LeftRightSideGraph",
                                Chart = ChartFactory.CreateJumpCgChart(item, JumpGraphType.Single)
                            };
                            
                            // With both sections present, this chart moves to Order 1, Column 2,
                            // spanning two columns next to the bilateral chart. Trace: bilateral
                            // chart 1, title 2, table 3. This chart first takes 4 and is then
                            // reset to 1. The unilateral title and table take 5 and 6, so 4 stays
                            // unused.
                            if (bilateral && unilateral)
                            {
                                graph.Order = 1;
                                graph.Column = 2;
                                graph.ColumnSpan = 2;
                            }
                            
                            report.ContentElements.Add(graph);

                            report.ContentElements.Add(new TextElement
                            {
                                Order = ++order,
                                Name = "UnilateralTitle",
                                Content = "Unilateral",
                                Style = new TextStyle
                                {
                                    FontSize = 16,
                                    FontWeight = FontWeight.Bold,
                                    Alignment = TextAlignment.Center
                                }
                            });

                            report.ContentElements.Add(new TableElement
                            {
                                Order = ++order,
                                Name = "UnilateralTable",
                                Row = 1,
                                Table = CreateTable(GetMlProperties(ReportData.GetJumpTableData(item, "LeftRight"), template, ReportPropertiesFilterType.JumpHeightFromCg | ReportPropertiesFilterType.JumpTimeFromCg), condition, ReportPropertiesFilterType.JumpHeightFromCg | ReportPropertiesFilterType.JumpTimeFromCg)
                            });
                        }
                    }

                    break;
                }

                // Lunge tests: three square charts share one Order value, the first with no Column
                // set and the others at Columns 2 and 3. The calculated results follow as text.
                case TestConditionCode.UnilateralForwardLungeTest:
                case TestConditionCode.UnilateralBackwardLungeTest:
                {
                    report.ContentElements.Add(new GraphElement
                    {
                        Order = ++order,
                        Name = "JumpHeightGraph",
                        Chart = ChartFactory.CreateJumpHeightGraph(item),
                        AspectRatio = 1
                    });
                    
                    report.ContentElements.Add(new GraphElement
                    {
                        Order = order,
                        Column = 2,
                        Name = "JumpHeightGraph",
                        Chart = ChartFactory.CreateJumpContactTimeGraph(item),
                        AspectRatio = 1
                    });
                    
                    report.ContentElements.Add(new GraphElement
                    {
                        Order = order,
                        Column = 3,
                        Name = "JumpHeightGraph",
                        Chart = ChartFactory.CreateJumpPowerGraph(item),
                        AspectRatio = 1
                    });

                    // Results are calculated before the properties are read, so the values shown
                    // come from this calculation.
                    item.CalculateResults();

                    // GetMlProperties gets a one-item collection, and First() takes that item's
                    // property group. If no group is returned, First() throws
                    // InvalidOperationException.
                    MlPropertyInfo[] props = GetMlProperties([item], template, ReportPropertiesFilterType.NonGrfData).First().ToArray();

                    // Each property normally gets its own Order: an italic label with ColumnSpan
                    // 1, then a blue value under the same Order at Column 2 spanning 3 columns.
                    for (int i = 0; i < props.Length; i ++)
                    { 
                        MlPropertyInfo entry = props[i];
                        
                        report.ContentElements.Add(new TextElement
                        {
                            Order = ++order,
                            Name = entry.PropName,
                            Content = entry.Description + ":",
                            ColumnSpan = 1,
                            Style = new TextStyle
                            {
                                FontSize = 12,
                                FontWeight = FontWeight.Normal,
                                Alignment = TextAlignment.Left,
                                IsItalic = true
                            }
                        });

                        report.ContentElements.Add(new TextElement
                        {
                            Order = order,
                            Column = 2,
                            ColumnSpan = 3,
                            Name = entry.PropName + "Value",
                            Content = entry.ValueStr + " " + entry.Unit,
                            Style = new TextStyle
                            {
                                FontSize = 12,
                                FontWeight = FontWeight.Normal,
                                Alignment = TextAlignment.Left,
                                FontColor = QuestPDF.Helpers.Colors.Blue.Medium
                            }
                        });
                        
                        // Indexes 2 and 4 each pull the next property into the same Order. The
                        // value just added shrinks to one column, and the next label and value go
                        // in Columns 3 and 4. With 8 properties the groups are 0, 1, 2+3, 4+5, 6,
                        // 7, because the ++i here plus the loop's i++ skips the entry already
                        // used. Pairing happens only when a next property exists, so index 2
                        // pairs with at least 4 properties and index 4 with at least 6.
                        if ((i == 2 || i == 4) && i + 1 < props.Length)
                        {
                            // Last() is the value element just added for props[i].
                            report.ContentElements.Last().ColumnSpan = 1;
                            
                            entry = props[++i];
                            
                            report.ContentElements.Add(new TextElement
                            {
                                Order = order,
                                Name = entry.PropName,
                                Content = entry.Description + ":",
                                Column = 3,
                                Style = new TextStyle
                                {
                                    FontSize = 12,
                                    FontWeight = FontWeight.Normal,
                                    Alignment = TextAlignment.Left,
                                    IsItalic = true
                                }
                            });

                            report.ContentElements.Add(new TextElement
                            {
                                Order = order,
                                Column = 4,
                                Name = entry.PropName + "Value",
                                Content = entry.ValueStr + " " + entry.Unit,
                                Style = new TextStyle
                                {
                                    FontSize = 12,
                                    FontWeight = FontWeight.Normal,
                                    Alignment = TextAlignment.Left,
                                    FontColor = QuestPDF.Helpers.Colors.Blue.Medium
                                }
                            });
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Finds which sections the results need by checking their distinct Side values. Both sets
        /// bilateral, Left or Right sets unilateral, and any other side is ignored. Distinct means
        /// each side value is handled once however many results carry it.
        /// </summary>
        private (bool bilateral, bool unilateral) GetJumpReportActiveParts(ITestBase item)
        {
            List<TestSide> sides = item.Results.Select(t => t.Side).Distinct().ToList();

            bool bilateral = false;
            bool unilateral = false;

            foreach (TestSide side in sides)
            {
                switch (side)
                {
                    case TestSide.Both:
                        bilateral = true;
                        break;

                    case TestSide.Left:
                    case TestSide.Right:
                        unilateral = true;

                        break;
                }
            }

            return (bilateral, unilateral);
        }
        #endregion
    }
}
