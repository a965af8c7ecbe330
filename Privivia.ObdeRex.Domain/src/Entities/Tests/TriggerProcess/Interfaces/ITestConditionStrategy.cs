/*
 * Strategy contract for one test condition: each implementation reports its condition code and
 * asynchronously processes a trigger context, yielding a bool.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using System.Threading.Tasks;

namespace Privivia.ObdeRex.Domain.Entities.Tests.TriggerProcess.Interfaces
{
    public interface ITestConditionStrategy
    {
        TestConditionCode ConditionCode { get; }
        Task<bool> ProcessAsync(TriggerProcessingContext ctx);
    }
}
