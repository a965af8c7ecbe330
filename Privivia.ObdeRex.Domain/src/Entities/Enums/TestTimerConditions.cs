/*
 * Whether a test timer has no extra condition or skips when the timer completes.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum TestTimerConditions
    {
        None,
        SkipOnTimerCompletion
    }
}
