/*
 * Pulse modes numbered 0 to 4 in declared order, with Stop as 0 and so the default.
 */
namespace Privivia.ObdeRex.Domain.Entities.Sensors
{
    public enum PulseMode
    {
        Stop, SinglePulse, ContinuousPulse, ConstantOn, ConstantOff,
        No
    }
}
