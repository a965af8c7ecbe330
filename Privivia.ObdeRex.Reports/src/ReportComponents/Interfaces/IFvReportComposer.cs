/*
 * Contract for building Fv reports from grouped test results. Each report comes paired with its
 * tests that carry raw data, and one separate async call builds the cover report.
 */
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Reports.Model;

namespace Privivia.ObdeRex.Reports.ReportComponents.Interfaces;

public interface IFvReportComposer
{
    List<(AnalysisReport Report, List<ITestBase> FvTestsWithRawData)> CreateFvReports(List<List<ITestResult>> resultsCollection);
    Task<AnalysisReport> CreateFvCoverReport(List<List<ITestResult>> resultsCollection);
}
