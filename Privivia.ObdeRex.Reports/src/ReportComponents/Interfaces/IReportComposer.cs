/*
 * Contract that builds one analysis report asynchronously from a single test.
 */
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Reports.Model;

namespace Privivia.ObdeRex.Reports.ReportComponents.Interfaces;

public interface IReportComposer
{
    Task<AnalysisReport> CreateReport(ITestBase data);
}
