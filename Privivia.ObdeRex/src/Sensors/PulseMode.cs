/*
 * Pulse modes numbered 0 to 4; TriggerUnit uses Stop to halt output.
 */
namespace Privivia.ObdeRex.Sensors
{
    /// <summary>
    /// Enumeration of pulse modes
    /// </summary>
    public enum PulseMode
    {
        Stop,
        SinglePulse,
        ContinuousPulse,
        ConstantOn,
        ConstantOff
    }
}
