/*
 * Fills a report with a velocity chart followed by a table of averaged measurements, but only when
 * the test's template condition is one of the two run-economy incrementation codes. Any other
 * condition leaves the report's content unchanged. The table is added only when property lookup
 * and table creation both yield something.
 */
using System.Linq;
using System.Threading.Tasks;
using Privivia.ObdeRex.Reports.ReportComponents.Models;
using Privivia.ObdeRex.Reports.ReportServices.Chart;

namespace Privivia.ObdeRex.Reports.ReportServices.Composer
{
    public class RunEcoReportComposer: ReportComposerBase
    {
        /// <summary>
        /// Works synchronously and returns a completed task, so awaiting it adds no delay.
        /// </summary>
        protected override Task AddContentData(Privivia.ObdeRex.Domain.Entities.Tests.TestBase item, Privivia.ObdeRex.Reports.Model.AnalysisReport report)
        {
            var template = item.ProtocolStep.Template;
            var conditionId = template.Condition.TestConditionId;
            // The counter is pre-incremented, so the graph gets Order 1 and the table gets Order
            // 2. Order 2 is used up even when the table is not added.
            int orderNum = 0;

            // The chart and the table are built only inside this branch, so a new run-economy
            // condition must be listed here to get content.
            if (conditionId == Privivia.ObdeRex.Domain.Entities.Common.TestConditionCode.RunEcoManualIncrementation ||
                conditionId == Privivia.ObdeRex.Domain.Entities.Common.TestConditionCode.RunEcoTimeIncrementation)
            {
                // Velocity graph
                var velocityGraph = new GraphElement
                {
                    Order = ++orderNum,
                    Name = "VelocityGraph",
                    Row = 1,
                    Chart = ChartFactory.CreateRunEcoVelocityChart(item),
                    AspectRatio = 2f
                };
                // The chart is added before the table data is read, so the report gets the chart
                // even when the table is dropped.
                report.ContentElements.Add(velocityGraph);

                // Average data table
                var dataTable = new TableElement
                {
                    Order = ++orderNum,
                    Name = "Average data table",
                    Row = 1
                };

                var mlTableData = ReportData.GetRunEcoTableData(item);
                var mlProps = GetMlProperties(mlTableData, template, Privivia.ObdeRex.Domain.Entities.Enums.ReportPropertiesFilterType.RunEco);
                // An empty property list skips table creation, and the report then carries the
                // chart alone.
                if (mlProps.Any())
                {
                    var table = CreateTable(mlProps, conditionId, Privivia.ObdeRex.Domain.Entities.Enums.ReportPropertiesFilterType.RunEco);
                    // A null table means the table element is never added, rather than added
                    // empty.
                    if (table != null)
                    {
                        dataTable.Table = table;
                        report.ContentElements.Add(dataTable);
                    }
                }
            }

            return Task.CompletedTask;
        }
    }
}
