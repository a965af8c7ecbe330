/*
 * Pulse level, with High as 0 and Low as 1.
 */
namespace Privivia.ObdeRex.Domain.Entities.Sensors
{
    public enum PulseLevel
    {
        High, Low
    }
}
