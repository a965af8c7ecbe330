/*
 * Export contract that writes a test into a ComponentOne Excel workbook, from either a TestBase or
 * an ITestResult, and holds a TestBase in Test.
 */
using C1.WPF.Excel;
namespace Privivia.ObdeRex.Domain.Entities.TestExport
{
    using Privivia.ObdeRex.Domain.Entities.Tests;
    using Privivia.ObdeRex.Domain.Interfaces.TestResults;

    public interface ITestExport
    {
        TestBase Test { get; set; }
        /// <summary>
        /// Both overloads return void, so any sheet they make reaches the caller only through the
        /// book passed in.
        /// </summary>
        void GetExcelSheet(TestBase test, C1XLBook book);
        
        void GetExcelSheet(ITestResult test, C1XLBook book);
    }
}
