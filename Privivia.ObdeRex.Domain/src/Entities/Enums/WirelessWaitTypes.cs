/*
 * Whether a wireless wait is driven by a counter or by a trigger.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum WirelessWaitTypes
    {
        Counter,
        Trigger,
        Delay
    }
}
