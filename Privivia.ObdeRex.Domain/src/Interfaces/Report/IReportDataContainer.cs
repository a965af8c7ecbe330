/*
 * Marks an object that feeds a report table or chart: a test, a test result or one of the report
 * data containers. The composers read its properties by reflection.
 */
namespace Privivia.ObdeRex.Domain.Interfaces.Report
{
    public interface IReportDataContainer
    {
    }
}
