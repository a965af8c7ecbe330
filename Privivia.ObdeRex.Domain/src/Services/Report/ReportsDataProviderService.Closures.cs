/*
 * Helper types for ReportsDataProviderService: two predicate holders that check int-keyed entries
 * against a test's TimestampOffset, and a struct that pairs a parameter list with a template.
 * TimeRangeClosure reaches the test through its TestClosure, so both testClosure and its test must
 * be set before its predicate runs.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Privivia.ObdeRex.Domain.Entities;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Services.Filters;

namespace Privivia.ObdeRex.Domain.Services.Report;

public partial class ReportsDataProviderService
{
    private sealed class TestClosure
    {
        public TestBase test;

        /// <summary>
        /// An entry passes when its key is at or after the offset. With an offset of 100, key 100
        /// passes and key 99 fails.
        /// </summary>
        internal bool IsAfterTestStart(KeyValuePair<int, object[]> t)
        {
            return t.Key >= test.TimestampOffset;
        }
    }

    private sealed class TimeRangeClosure
    {
        public int endTime;

        public TestClosure testClosure;

        /// <summary>
        /// Both bounds are inclusive. With an offset of 100 and an endTime of 250, keys 100 through
        /// 250 pass, and keys 99 and 251 fail.
        /// </summary>
        internal bool IsWithinTestRange(KeyValuePair<int, object[]> t)
        {
            if (t.Key >= testClosure.test.TimestampOffset)
            {
                return t.Key <= endTime;
            }

            return false;
        }
    }

    /// <summary>
    /// Carries a template together with its parameter list as one value.
    /// </summary>
    private struct TemplateParameters
    {
        public List<TestParameterObj> tempList;

        public ITemplate template;
    }
}
