/*
 * Fills an analysis report's content for the two 30-second quiet-standing conditions using a table
 * layout. The test's sway data is read once and passed through three property filters. This
 * produces 2D, 1D and frequency-domain tables under their titles in rows 2 to 6, with a
 * centre-of-pressure chart in Column 2 spanning those rows. Every element shares Order 1, so
 * placement comes only from Row, Column and RowSpan.
 */
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Reports.Enums;
using Privivia.ObdeRex.Reports.Model;
using Privivia.ObdeRex.Reports.ReportComponents.Models;
using Privivia.ObdeRex.Reports.ReportComponents.Styles;
using Privivia.ObdeRex.Reports.ReportServices.Chart;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Reports.ReportComponents.Enums;
using QuestPDF.Infrastructure;

namespace Privivia.ObdeRex.Reports.ReportServices.Composer
{
    public class PosturalSwayReportComposer : ReportComposerBase
    {
        /// <summary>
        /// Runs synchronously and returns a completed task; any condition other than the two
        /// quiet-standing ones adds nothing.
        /// </summary>
        protected override Task AddContentData(TestBase item, AnalysisReport report)
        {
            ITemplate template = item.ProtocolStep.Template;
            TestConditionCode condition = template.Condition.TestConditionId;
            int order = 0;

            switch (condition)
            {
                case TestConditionCode.QuietStandingEyesOpen30S:
                case TestConditionCode.QuietStandingEyesClosed30S:
                {
                    // The layout type is set before the data check. A test with no sway data
                    // therefore still leaves the report in table layout, but with no content
                    // elements.
                    report.ContentLayoutType = ContentLayoutType.Table;
                    var data = ReportData.GetSwayData(item);

                    if (data is null)
                        return Task.CompletedTask;

                    // This is the only ++order in the method: this title gets Order 1, and every
                    // later element reuses it. It sets no Row, while the other titles and the
                    // tables use rows 2 to 6.
                    report.ContentElements.Add(new TextElement
                    {
                        Order = ++order,
                        Name = "2D",
                        Content = "2-Dimensional parameters",
                        Style = new TextStyle
                        {
                            FontSize = 8,
                            FontWeight = FontWeight.Bold,
                            IsItalic = true,
                            Alignment = TextAlignment.Left
                        }
                    });

                    // The table element is prepared first but added only if CreateTable returns a
                    // table. The titles are added either way, so a missing table leaves its title
                    // with nothing in its row.
                    TableElement twoDTable = new()
                    {
                        Order = order,
                        Name = "2D Sway Table",
                        Row = 2
                    };
                    
                    // The sway data is wrapped in a one-item collection, and the same Sway2D flag
                    // goes to both GetMlProperties and CreateTable. The 1D and frequency tables
                    // below follow the same pattern with their own flags.
                    var twoD = CreateTable(GetMlProperties([data], template, ReportPropertiesFilterType.Sway2D), condition, ReportPropertiesFilterType.Sway2D);
                    if (twoD is not null)
                    {
                        twoDTable.Table = twoD;

                        report.ContentElements.Add(twoDTable);
                    }
                    
                    report.ContentElements.Add(new TextElement
                    {
                        Order = order,
                        Name = "1D",
                        Content = "1-Dimensional parameters",
                        Row = 3,
                        Style = new TextStyle
                        {
                            FontSize = 8,
                            FontWeight = FontWeight.Bold,
                            IsItalic = true,
                            Alignment = TextAlignment.Left
                        }
                    });
                    
                    TableElement oneDTable = new()
                    {
                        Order = order,
                        Name = "1D Sway Table",
                        Row = 4
                    };
                    
                    var oneD = CreateTable(GetMlProperties([data], template, ReportPropertiesFilterType.Sway1D), condition, ReportPropertiesFilterType.Sway1D);
                    if (oneD is not null)
                    {
                        oneDTable.Table = oneD;
                        report.ContentElements.Add(oneDTable);
                    }
                    
                    report.ContentElements.Add(new TextElement
                    {
                        Order = order,
                        Name = "Freq",
                        Content = "Frequency domain parameters",
                        Row = 5,
                        Style = new TextStyle
                        {
                            FontSize = 8,
                            FontWeight = FontWeight.Bold,
                            IsItalic = true,
                            Alignment = TextAlignment.Left
                        }
                    });
                    
                    TableElement sFTable = new()
                    {
                        Order = order,
                        Name = "Sway Frequency Table",
                        Row = 6
                    };
                    
                    var sF = CreateTable(GetMlProperties([data], template, ReportPropertiesFilterType.SwayFreq), condition, ReportPropertiesFilterType.SwayFreq);
                    if (sF is not null)
                    {
                        sFTable.Table = sF;
                        report.ContentElements.Add(sFTable);
                    }
                    
                    // Row 2 with RowSpan 5 covers rows 2 to 6, so the chart sits in Column 2
                    // beside all three titled tables, with AspectRatio 1.
                    GraphElement copGraph = new GraphElement()
                    {
                        Order = order,
                        Name = "COPGraph",
                        Row = 2,
                        Column = 2,
                        RowSpan = 5,
                        Chart = ChartFactory.CreateSwayCopChart(item),
                        AspectRatio = 1
                    };
                    
                    report.ContentElements.Add(copGraph);

                    break;
                }
            }
            
            return Task.CompletedTask;
        }
    }
}
