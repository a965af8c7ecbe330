/*
 * Collects valid force–velocity results into groups of the same person, collection and side,
 * keeping only groups with two or more results. PrepareFvData splits the tests by template and
 * pairs each template with its qualifying groups, dropping templates that have none.
 * CanForceVelocity applies the same filter and grouping to say whether at least one such group
 * exists.
 */
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using System.Collections.Generic;
using System.Linq;

namespace Privivia.ObdeRex.Domain.Services;
public static class FvDataCompositionService
{
    /// <summary>
    /// An empty list returns an empty result at once.
    /// </summary>
    public static List<KeyValuePair<ITemplate, List<List<ITestResult>>>> PrepareFvData(List<ITestBase> tests)
    {
        var result = new List<KeyValuePair<ITemplate, List<List<ITestResult>>>>();

        if (!tests.Any())
        {
            return result;
        }

        foreach (var templateGroup in tests.GroupBy(t => t.ProtocolStep.Template))
        {
            var parsed = ParseTests(templateGroup);

            // A template whose tests yield no qualifying group is left out of the result.
            if (parsed.Any())
            {
                var group = new KeyValuePair<ITemplate, List<List<ITestResult>>>(templateGroup.Key, parsed);
                result.Add(group);
            }
        }

        return result;
    }

    private static List<List<ITestResult>> ParseTests(IGrouping<ITemplate, ITestBase> templateGroup)
    {
        var result = new List<List<ITestResult>>();

        // Every test flagged IsForceVelocity must be a DynamicStrengthTest whose results are
        // DynamicStrengthTestResult, or the casts throw; invalid results are dropped before
        // grouping.
        var groups = templateGroup.Where(t => t.IsForceVelocity)
                        .ToList()
                        .Cast<DynamicStrengthTest>()
                        .SelectMany(t => t.Results.Cast<DynamicStrengthTestResult>())
                        .Where(r => r.Valid)
                        .ToList()
                        .GroupBy(r => new { r.Test.Person, r.Test.CollectionId, r.Side })
                        .Select(grs => grs);

        foreach (var grs in groups)
        {
            // Example: person A, collection 7, left side with three valid results gives one group
            // of three; a right side with only one result is dropped.
            if (grs.Count() >= 2)
            {
                result.Add(grs.Cast<ITestResult>().ToList());
            }
        }

        return result;
    }

    public static bool CanForceVelocity(IEnumerable<ITestBase> items)
    {
        bool ret = false;
        var tests = items.Where(t => t.IsForceVelocity).ToList();

        // Do we have FV tests?
        if (tests.Any())
        {
            // Do we have at least 2 sets of data?
            var dsTestResults = tests.Cast<DynamicStrengthTest>().SelectMany(t => t.Results.Cast<DynamicStrengthTestResult>()).Where(r => r.Valid).ToList();

            // Fewer than two valid results overall can form no group of two, so grouping is
            // skipped.
            if (dsTestResults.Any() && dsTestResults.Count >= 2)
            {

                var groups = dsTestResults
                        .GroupBy(r => new { r.Test.Person, r.Test.CollectionId, r.Side })
                        .Select(grs => grs);

                foreach (var grs in groups)
                {
                    if (grs.Count() >= 2)
                    {
                        // The first group of two or more settles the answer.
                        ret = true;
                        break;
                    }
                }
            }
        }
        return ret;
    }
}
