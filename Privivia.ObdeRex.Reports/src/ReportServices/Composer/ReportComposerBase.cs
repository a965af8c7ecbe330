/*
 * Assembles an AnalysisReport for a single test and turns lists of described result properties
 * into report tables. CreateReport accepts only TestBase instances. It starts from an empty report
 * and runs the header and footer, test properties, comment and content steps in that order.
 * AddContentData is the per-test-type hook, and the base version only logs. GetMlProperties builds
 * one filtered list of MlPropertyInfo per data container, and CreateTable reshapes those lists for
 * the requested ReportPropertiesFilterType before handing them to TableFactory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.LicenseManager;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services.Report;
using Privivia.ObdeRex.Domain.Services.Tools;
using Privivia.ObdeRex.Reports.Model;
using Privivia.ObdeRex.Reports.Model.MlTable;
using Privivia.ObdeRex.Reports.ReportComponents.Interfaces;
using Privivia.ObdeRex.Reports.ReportServices.Table;
using QuestPDF.Infrastructure;

namespace Privivia.ObdeRex.Reports.ReportServices.Composer;

public partial class ReportComposerBase : IReportComposer, IDisposable {
    /// <summary>
    /// Resolved from the Caliburn.Micro IoC container when the field initializers run, so the
    /// container must be configured before any composer is constructed.
    /// </summary>
    protected readonly ILicenseChecker LicenseChecker = IoC.Get<ILicenseChecker>();
    protected readonly ReportsDataProviderService ReportData = new ReportsDataProviderService();

    /// <summary>
    /// QuestPDF.Settings.License is a static, process-wide setting, so every construction writes
    /// the same value again before any document is generated.
    /// </summary>
    public ReportComposerBase() {
        QuestPDF.Settings.License = LicenseType.Community;
    }

    #region Content

    /// <summary>
    /// Returns null when data is not a TestBase, including when it is null, so callers must check
    /// the result.
    /// </summary>
    public virtual async Task<AnalysisReport> CreateReport(ITestBase data) {
        AnalysisReport report = null;

        if (data is TestBase item) {
            var emptyReport = CreateNewReport();

            report = await CreateAnalysisReport(emptyReport, item);
        }

        return report;
    }

    /// <summary>
    /// Delegates the whole batch to ComposeReportsData and returns its list unchanged.
    /// </summary>
    public async Task<List<AnalysisReport>> CreateReports(List<ITestBase> data) {
        return await ComposeReportsData(data);
    }

    public virtual void Dispose() {
    }

    /// <summary>
    /// A null item skips every step and returns the empty report. Otherwise the steps run in a
    /// fixed order, with content last and awaited. Any exception is logged with the test
    /// description and the exception (with its stack trace), and null is returned instead of a
    /// partly filled report, so a batch (ComposeReportsData) drops that test and goes on.
    /// </summary>
    protected virtual async Task<AnalysisReport> CreateAnalysisReport(AnalysisReport report, TestBase item) {
        if (item != null)
            try {
                AddHeaderAndFooterData(item, report);
                AddTestPropertiesData(item, report);

                AddComment(item, report);

                await AddContentData(item, report);
            }
            catch (Exception ex) {
                IoC.Get<ILogger>().Error($"Error creating analysis report for {item.Description}", ex);
                return null;
            }

        return report;
    }

    /// <summary>
    /// The base version of this list-based overload always returns null; a composer that needs it
    /// must override it.
    /// </summary>
    protected virtual AnalysisReport CreateAnalysisReport(AnalysisReport report, List<ITestResult> items) {
        return null;
    }

    protected AnalysisReport CreateNewReport() {
        return new AnalysisReport();
    }

    /// <summary>
    /// The base hook only logs the concrete test type and never awaits. Composers for each test
    /// type override it to add their tables.
    /// </summary>
    protected virtual async Task AddContentData(TestBase item, AnalysisReport report) {
        IoC.Get<ILogger>().Error("Unsupported test type: " + item.GetType().Name);
    }

    /// <summary>
    /// Returns one list per data container, in input order, so an empty dataObjectsList gives an
    /// empty result. Each described property is wrapped with the fixed arguments 5 and 0, then
    /// narrowed by FilterProps for the given template and table type.
    /// </summary>
    protected virtual List<List<MlPropertyInfo>> GetMlProperties(List<IReportDataContainer> dataObjectsList,
        ITemplate template, ReportPropertiesFilterType tableType) {
        var mlPropsList = new List<List<MlPropertyInfo>>();
        foreach (var dataContainer in dataObjectsList) {
            var mlProps = CommonMethods.GetDescribedProperties(dataContainer).Select(
                    p => new MlPropertyInfo(p, dataContainer, 5, 0)
                )
                .ToList();
            mlProps = FilterProps(mlProps, template, tableType);

            mlPropsList.Add(mlProps);
        }

        return mlPropsList;
    }

    /// <summary>
    /// Column headers come only from mlProps[0], so mlProps must hold at least one list and the
    /// other lists are expected to share its layout.
    /// </summary>
    protected Model.MlTable.TableComponents.Table CreateTable(List<List<MlPropertyInfo>> mlProps, TestConditionCode condition,
        ReportPropertiesFilterType tableType) {
        var columnHeaders = GroupHeaders(mlProps[0], condition, tableType);
        // This default grid is used by the plain cases. Cases that regroup the properties
        // overwrite it before building their table.
        var grid = ConvertTo2DArrayWithPadding(mlProps);
        Model.MlTable.TableComponents.Table testDataTable = null;

        // Most filter types use the generic column-header table. The remaining cases either call a
        // dedicated TableFactory method or reshape the properties first.
        switch (tableType) {
            case ReportPropertiesFilterType.TestResult:
            // The section types the composers ask for take the generic table as well.
            case ReportPropertiesFilterType.GrfData:
            case ReportPropertiesFilterType.JumpHeightFromCg | ReportPropertiesFilterType.JumpTimeFromCg:
            case ReportPropertiesFilterType.IsometricStrength:
            case ReportPropertiesFilterType.MainTableProperties:
            case ReportPropertiesFilterType.IntervalsTableProperties:
            case ReportPropertiesFilterType.AnalysisTableProperties:
            case ReportPropertiesFilterType.AnalysisAveragesTableProperties:
            case ReportPropertiesFilterType.CodAccDecIntervalSummaryTableProperties:
            case ReportPropertiesFilterType.CodAccDecIntervalAveragesTableProperties:
            case ReportPropertiesFilterType.FvCalcData:
            case ReportPropertiesFilterType.FvItems:
            case ReportPropertiesFilterType.Report:
            case ReportPropertiesFilterType.GaitAll:
            case ReportPropertiesFilterType.GaitLeft | ReportPropertiesFilterType.GaitRight:
            case ReportPropertiesFilterType.JointFlex:
            case ReportPropertiesFilterType.Sway1D:
            case ReportPropertiesFilterType.Sway2D:
            case ReportPropertiesFilterType.SwayFreq:
                testDataTable = TableFactory.CreateTableWithColumnHeaders("Test Results",
                    columnHeaders, grid);
                break;
            case ReportPropertiesFilterType.Fv:
                testDataTable = TableFactory.CreateTableWithColumnHeaders("Test Results", columnHeaders,
                    grid);
                break;
            case ReportPropertiesFilterType.LactateTransitionPoint: {
                // Row headers are the distinct ValueStr values of every TestConditionDescription
                // property across all containers, kept in order of first appearance.
                var rowsHeader = mlProps.SelectMany(l => l.Where(
                    p => p.PropertyNameEnum == ResultPropertiesNames.TestConditionDescription)).GroupBy(x => x.ValueStr)
                    .Select(g => g.Key)
                    .ToArray();
                testDataTable =
                    TableFactory.CreateTableWithColumnAndRowHeaders("Test Results", columnHeaders, rowsHeader,
                        grid);
                break;
            }
            case ReportPropertiesFilterType.FpLoadProfile:
                testDataTable = TableFactory.CreateTableWithColumnHeaders("Test Results", columnHeaders, grid);
                break;
            case ReportPropertiesFilterType.FpMaxPower:
                testDataTable = TableFactory.CreateJumpFpTable("Test Results", columnHeaders, grid);
                break;
            case ReportPropertiesFilterType.FpPower:
                testDataTable = TableFactory.CreateTableWithColumnHeaders("Test Results", columnHeaders,
                    grid);
                break;
            case ReportPropertiesFilterType.FpEccMin:
                testDataTable = TableFactory.CreateDstEccTable("DstEcc", columnHeaders, grid);
                break;
            case ReportPropertiesFilterType.FpIsoMax:
                testDataTable = TableFactory.CreateTableWithColumnHeaders("Isometric", columnHeaders,
                    grid);
                break;
            // The nine record headers name the rows that the loop below builds.
            case ReportPropertiesFilterType.RunEco: {
                var recordHeaders = new[]
                {
                    "Contact time [ms]", "Flight time [ms]",
                    "Step length [cm]", "Step frequency [steps/s]", "Leg stiffness [kN/m]", "Vertical stiffness [kN/m]",
                    "Stride angle [deg]", "Vertical oscillation [cm]", "Asymmetry [%]"
                };

                var res = new List<List<MlPropertyInfo>>();
                // Needs at least three containers, each with at least as many entries as
                // mlProps[0], and that count must be even because i + 1 is read. Each step takes a
                // pair of cells from containers 0, 1 and 2, giving six cells per row. For example,
                // 18 properties give i = 0, 2, …, 16, which is 9 rows to match the nine record
                // headers.
                for (var i = 0; i < mlProps[0].Count; i += 2) {
                    var row = new List<MlPropertyInfo>();

                    row.Add(mlProps[0][i]);
                    row.Add(mlProps[0][i + 1]);
                    row.Add(mlProps[1][i]);
                    row.Add(mlProps[1][i + 1]);
                    row.Add(mlProps[2][i]);
                    row.Add(mlProps[2][i + 1]);

                    res.Add(row);
                }

                // Replaces the default grid with the regrouped rows.
                grid = ConvertTo2DArrayWithPadding(res);

                testDataTable = TableFactory.CreateRunEcoTable("Test Results", columnHeaders, recordHeaders,
                    grid);
                break;
            }
            case ReportPropertiesFilterType.GaitTemporal: {
                var mlPropertyInfos = mlProps[0];
                grid =
                    ConvertTo2DArrayWithPadding(mlPropertyInfos, ReportPropertiesFilterType.GaitTemporal);
                var recordHeadersList = new List<string>();
                // The extra increment skips the second entry of each pair after index 0. With 7
                // properties, descriptions are taken from indices 0, 1, 3 and 5, giving 4 headers.
                for (var i = 0; i < mlPropertyInfos.Count; i++) {
                    recordHeadersList.Add(mlPropertyInfos[i].Description);
                    if (i > 0) i++;
                }

                var headers = recordHeadersList.ToArray();
                testDataTable =
                    TableFactory.CreateTemporalGaitTable("Test Results", columnHeaders, headers, grid);
                break;
            }
            case ReportPropertiesFilterType.GaitPhases: {
                var headers = new[] { "Swing", "Stance", "Pre swing", "Flat foot", "Load response" };
                // The first container's properties are grouped by SplitIntoChunks(5) to line up
                // with the five phase headers. For example, 10 properties give 2 chunks.
                var mlPropertyInfos = mlProps[0].SplitIntoChunks(5);

                grid = ConvertTo2DArrayWithPadding(mlPropertyInfos);
                testDataTable = TableFactory.CreateGaitSymmetryTable("Test Results", columnHeaders, headers,
                    grid);
                break;
            }
            case ReportPropertiesFilterType.GaitSymmetryResult:
                // Pads the grid with the flag set to true. This table is built with an empty
                // title.
                grid = ConvertTo2DArrayWithPadding(mlProps, true);
                testDataTable =
                    TableFactory.CreateGaitPhasesTable("", columnHeaders, grid);
                break;
            case ReportPropertiesFilterType.JointMinMax:
                testDataTable = TableFactory.CreateTableWithColumnHeaders("JointMinMax", columnHeaders,
                    grid);
                break;
            case ReportPropertiesFilterType.MaxFvPeak:
                testDataTable =
                    TableFactory.CreateTableWithColumnHeaders("Test Results", columnHeaders, grid);
                break;
            case ReportPropertiesFilterType.FvSingleFv:
                testDataTable = TableFactory.CreateTableWithColumnHeaders("Test Results", columnHeaders,
                    grid);
                break;
            case ReportPropertiesFilterType.FvMultipleFv:
                testDataTable = TableFactory.CreateTableWithColumnHeaders("Test Results", columnHeaders,
                    grid);
                break;

            case ReportPropertiesFilterType.StrengthSpeedResult: {
                string[] recordHeaders =
                {
                    "Max Power", "At external load", "At total load", "Ratio",
                    "1RM at external load", "1RM at total load", "Ratio", "Strength speed factor",
                    "Correlation coefficient"
                };

                // Chunks of one put every property of the first container in its own group. The
                // nine record headers above label these groups.
                var mlPropertyInfos = mlProps[0].SplitIntoChunks(1);

                grid = ConvertTo2DArrayWithPadding(mlPropertyInfos, true, " ");
                testDataTable = TableFactory.CreateFvSummaryTable("FV Summary Results",
                    columnHeaders, recordHeaders, grid);
                break;
            }
            case ReportPropertiesFilterType.CmjDstEccResults:
                testDataTable = TableFactory.CreateDstEccTable("DstEcc", columnHeaders, grid);
                break;

            case ReportPropertiesFilterType.CorrelogramResults:
                testDataTable = TableFactory.CreateTableWithColumnHeaders("Test Results", columnHeaders,
                    grid);
                break;

            case ReportPropertiesFilterType.ComplexTestResults:
                testDataTable = TableFactory.CreateTableWithColumnHeaders("Test Results", columnHeaders,
                    grid);
                break;
            default:
                // Any filter type without a case throws, so a new ReportPropertiesFilterType needs
                // its own branch here.
                throw new ArgumentOutOfRangeException(nameof(tableType), tableType, null);
        }

        return testDataTable;
    }

    #endregion
}
