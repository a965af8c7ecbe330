/*
 * Pulse level choices, High = 0 and Low = 1, passed with pulse modes.
 */
namespace Privivia.ObdeRex.Sensors
{
    /// <summary>
    /// Enumeration of pulse level modes
    /// </summary>
    public enum PulseLevel
    {
        High,
        Low
    }
}
