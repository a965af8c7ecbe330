/*
 * Keys for the setup values a test can carry, from side and load settings to velocity and incline;
 * members are numbered 0 to 12 in declared order, so inserting one shifts the value of every later
 * member.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum TestSetupParameters
    {
        Side,
        MaxVelocity,
        StartLoad,
        MaxVelLoad,
        Biofeedback,
        HeavyLoadUseRejected,
        TotalDistance,
        ConcentricForce,
        EccentricForce,
        CanChangeDynaLoad,
        MinContactTime,
        Velocity,
        Incline,
        FirstStep
    }
}
