/*
 * Narrows a set of test results before display, using the template of the first result for the
 * whole set. For single sprint tests it keeps every ordinary result. It also keeps analysis
 * results, but when not skating only those with a contact time of at least 70. Results from other
 * test types pass through unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;

namespace Privivia.ObdeRex.Domain.Services.Filters;

public static class ResultsFilter
{
    public static IEnumerable<ITestResult> FilterResults(this IEnumerable<ITestResult> results)
    {
        // Null gives an empty list, so callers always get a non-null sequence back.
        if (results == null)
        {
            return new List<ITestResult>();
        }

        if (!results.Any())
        {
            return results;
        }

        // Only the first result is read, so every result is taken to share its test type and
        // Skating setting.
        ITestResult firstResult = results.First();
        _ = firstResult.Test.ProtocolStep.Template.Condition.TestConditionId;
        TypeOfTest testType = firstResult.Test.ProtocolStep.Template.TestType.TestTypeId;
        // A missing or unparsable Skating value leaves isSkating false, so the contact-time cut
        // applies.
        bool.TryParse(firstResult.Test.ProtocolStep.Template.GetProperty("Skating"), out bool isSkating);

        if (testType == TypeOfTest.SingleSprintTest)
        {
            // Cast requires every result to be a SpeedTestResult. Any other type throws when the
            // list is built.
            List<SpeedTestResult> filteredResults = results.Cast<SpeedTestResult>().Where(r => !r.AnalysisResult).ToList();
            List<SpeedTestResult> analysisResults = results.Cast<SpeedTestResult>().Where(r => r.AnalysisResult).ToList();

            if (analysisResults.Any())
            {
                if (!isSkating)
                {
                    // The bound is inclusive: a contact time of 70 is kept, 69.9 is dropped.
                    filteredResults.AddRange(analysisResults.Where(r => r.ContactTime >= 70f));
                }
                else
                {
                    filteredResults.AddRange(analysisResults);
                }
            }

            // The order changes: ordinary results come first, followed by the kept analysis
            // results.
            results = filteredResults;
        }

        return results;
    }
}
