/*
 * Sequence states from TakingPosition at 0 to DummyState at 8; Idle is 7, not the default.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum DynaSpeedStates
    {
        TakingPosition,
        Ready,
        Started,
        Sprinting,
        Finished,
        Restart,
        Calculating,
        Idle,
        DummyState
    }
}
