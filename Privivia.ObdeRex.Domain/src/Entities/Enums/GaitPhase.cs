/*
 * Four gait phases numbered 0 to 3 in declared order, starting at FlatFoot.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum GaitPhase
    {
        FlatFoot,
        PreSwing,
        Swing,
        LoadResponse
    }
}
