/*
 * Looks up the trigger strategy for a test condition code among the strategies given at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Tests.TriggerProcess.Interfaces;

namespace Privivia.ObdeRex.Domain.Entities.Tests.TriggerProcess;

public class TriggerStrategyRegistry
{
    private readonly Dictionary<TestConditionCode, ITestConditionStrategy> _map;

    public TriggerStrategyRegistry(IEnumerable<ITestConditionStrategy> strategies)
    {
        // ToDictionary throws when two strategies share a ConditionCode.
        _map = strategies.ToDictionary(s => s.ConditionCode);
    }

    /// <summary>
    /// An unregistered code throws NotSupportedException instead of returning null.
    /// </summary>
    public ITestConditionStrategy Resolve(TestConditionCode code)
        => _map.TryGetValue(code, out var strategy)
            ? strategy
            : throw new NotSupportedException($"No strategy for condition: {code}");
}
