/*
 * Whether a trigger is fired manually or automatically; Manual is 0 and so the default.
 */
namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    public enum TriggerType
    {
        Manual,
        Automatic,
        Timestamp,
        Rft
    }
}
