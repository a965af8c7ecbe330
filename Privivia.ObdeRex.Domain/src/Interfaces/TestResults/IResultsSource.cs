/*
 * Marks an object whose results a view can show: a whole test or one of its results.
 * ResultInfoContainer holds either and tells them apart by casting to ITestBase or ITestResult.
 */
namespace Privivia.ObdeRex.Domain.Interfaces.TestResults
{
    public interface IResultsSource
    {
    }
}
